/*
 * Drives the turret scene with axis and key commands, then checks the tower and barrel angles,
 * ammo text, firing sounds, reloading, recentring, the debug arc markers, the hit prediction, and
 * grenades damaging and then destroying a target. Angles are read as local Euler angles, which
 * wrap into 0–360, so small negative pitches show up near 360.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TurretTests
{
    static GrenadeTurretController Turret => Game.Find("Grenade Turret").GetComponent<GrenadeTurretController>();
    static Transform Tower => Game.Find("Tower").transform;
    static Transform Barrel => Game.Find("Barrel Holder").transform;

    /// <summary>
    /// Angles just below 360 count as zero; for example, 359.5 gives min(359.5, 0.5) = 0.5, which
    /// is under 1.
    /// </summary>
    static bool Centred(float angle) => Math.Min(angle, 360 - angle) < 1f;

    /// <summary>Runs the commands with the game's log captured; returns the log.</summary>
    static string Logged(params string[] commands)
    {
        // Console.Error is swapped for a StringWriter so the game's log lines can be searched, and
        // it is restored in finally so a failing command cannot leave it redirected for later
        // tests.
        var log = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(log);
        try { Game.Do(commands); }
        finally { Console.SetError(stderr); }
        return log.ToString();
    }

    /// <summary>Raises the barrel a little at a time until the predicted arc hits the object named.</summary>
    static void AimAt(string name)
    {
        // Holds the barrel raise until the text names the target, waiting with a limit of 5 passed
        // to Until, then releases the axis so the aim stays fixed; the arc must cross the target
        // while the barrel climbs.
        Game.Do("axis Vertical 1");
        Assert.True(Game.Until(() => Game.Text("Distance Text").EndsWith("will hit target: " + name), 5));
        Game.Do("axis Vertical 0");
    }

    [Fact]
    public void KeysTurnFireReloadRecenterAndToggle()
    {
        Game.Start("TurretScene");
        Assert.Equal("Current Ammo: 4 of 8", Game.Text("Ammo Text"));
        Game.Do("axis Horizontal 1", "wait 3", "axis Horizontal 0");
        // About 45 after 3 s, but about 15 after a further 1 s reversed, means the tower turns at
        // roughly 30 degrees a second and stops at 45.
        Assert.InRange(Tower.localEulerAngles.y, 45f, 46f);
        Game.Do("axis Horizontal -1", "wait 1");
        Assert.InRange(Tower.localEulerAngles.y, 14f, 16f);
        Game.Do("axis Horizontal 0", "axis Vertical 1", "wait 4", "axis Vertical 0");
        // Around 300 is a pitch of about −60, the barrel raised to its limit.
        Assert.InRange(Barrel.localEulerAngles.x, 299.5f, 300.6f);
        Game.Do("axis Vertical -1", "wait 5", "axis Vertical 0");
        Assert.InRange(Barrel.localEulerAngles.x, 0f, 0.5f);

        string log = Logged("key Fire1");
        Assert.Contains("[AUDIO] Grenade Turret plays fire grenade", log);
        Assert.Contains("[ANIMATOR] Barrel Holder trigger fireShot", log);
        Assert.Equal("Current Ammo: 3 of 8", Game.Text("Ammo Text"));
        Assert.True(Game.Active("Grenade Turret_grenade_0"));
        // A second shot with no wait neither spawns grenade_1 nor spends ammo, so a delay is
        // needed between shots.
        Game.Do("key Fire1");
        Assert.False(Game.Active("Grenade Turret_grenade_1"));
        Assert.Equal(3, Turret.remainingGrenades);

        // Three more timed shots take the ammo from 3 to 0.
        Game.Do("wait 1", "key Fire1", "wait 1", "key Fire1", "wait 1", "key Fire1");
        Assert.Equal("Current Ammo: Empty", Game.Text("Ammo Text"));
        Assert.Contains("[AUDIO] Grenade Turret plays empty turret", Logged("wait 1", "key Fire1"));
        // From empty, the first reload shows 5 of 8 and the second stops at 8 of 8.
        Assert.Contains("[AUDIO] Grenade Turret plays reloaded turret", Logged("key R"));
        Assert.Equal("Current Ammo: 5 of 8", Game.Text("Ammo Text"));
        Game.Do("key R");
        Assert.Equal("Current Ammo: 8 of 8", Game.Text("Ammo Text"));

        Game.Do("axis Horizontal 1", "axis Vertical 1", "wait 1", "axis Horizontal 0", "axis Vertical 0", "key Q", "wait 2");
        Assert.True(Centred(Tower.localEulerAngles.y));
        // Q recentres only the tower, so the barrel keeps its raised pitch of about −20.
        Assert.InRange(Barrel.localEulerAngles.x, 339f, 341f);
        Game.Do("key E", "wait 2");
        Assert.True(Centred(Barrel.localEulerAngles.x));
        Game.Do("axis Horizontal 1", "axis Vertical 1", "wait 1", "axis Horizontal 0", "axis Vertical 0", "key Jump", "wait 2");
        Assert.True(Centred(Tower.localEulerAngles.y));
        Assert.True(Centred(Barrel.localEulerAngles.x));

        // The markers are gathered before pressing T so that the same objects can be checked after
        // they are hidden.
        var markers = Engine.All().Where(g => g.name.StartsWith("DebugDisplay_")).ToList();
        Assert.Contains(markers, m => m.activeSelf);
        Game.Do("key T");
        Assert.False(Turret.arcDisplayCalculator.showDebugObjects);
        Assert.All(markers, m => Assert.False(m.activeSelf));
        Game.Do("key T");
        Assert.True(Turret.arcDisplayCalculator.showDebugObjects);
    }

    [Fact]
    public void ArcPredictionShowsTheHitOrNone()
    {
        Game.Start("TurretScene");
        AimAt("Target 1");
        var arc = Turret.arcDisplayCalculator;
        Assert.True(arc.projectileHasHit);
        Assert.InRange(arc.distanceToTarget, 9f, 12f);
        Assert.StartsWith($"Distance To Hit: {arc.distanceToTarget}", Game.Text("Distance Text"));
        Assert.Equal($"Flight Time: {arc.flightTime} seconds", Game.Text("Flight Time Text"));
        Assert.True(Game.Active("Crosshair"));
        // Unity's Vector3 equality is approximate, so this checks that the crosshair sits on the
        // predicted hit point.
        Assert.True(Game.Find("Crosshair").transform.position == arc.projectileHitPosition);

        // Turning and raising for 3 s points the arc away from every target, so both texts give
        // their no-target messages and the crosshair is hidden.
        Game.Do("axis Horizontal 1", "axis Vertical 1", "wait 3", "axis Horizontal 0", "axis Vertical 0");
        Assert.Equal("Distance To Hit: None - No valid target at the impact point.", Game.Text("Distance Text"));
        Assert.Equal("Flight Time: Can't be calculated no valid target at the impact point.", Game.Text("Flight Time Text"));
        Assert.False(Game.Active("Crosshair"));
    }

    [Fact]
    public void ArcStartsAtTheGrenadeSpawnWithTheBarrelDownOrUp()
    {
        Host.Start("TurretScene");
        // Widening the limits to −20..60 lets the barrel tip below level, which the next assert
        // checks as a positive pitch of 5–15.
        Turret.barrelHolderRotationBoundaries = new Vector2(-20, 60);
        Game.Do("axis Vertical -1", "wait 0.5", "axis Vertical 0");
        Assert.InRange(Barrel.localEulerAngles.x, 5f, 15f);
        var start = Game.Find("DebugDisplay_0").transform;
        var spawn = Game.Find("Grenade Spawn").transform;
        // The first debug marker is the arc's start point, and it must match the grenade spawn
        // within 0.01 whether the barrel points down or up.
        Assert.InRange(Vector3.Distance(start.position, spawn.position), 0f, 0.01f);
        Game.Do("axis Vertical 1", "wait 1.5", "axis Vertical 0");
        Assert.InRange(Barrel.localEulerAngles.x, 330f, 350f);
        Assert.InRange(Vector3.Distance(start.position, spawn.position), 0f, 0.01f);
    }

    [Fact]
    public void GrenadesExplodeOnTargetsUntilTheyAreDestroyed()
    {
        Game.Start("TurretScene");
        AimAt("Target 1");
        Game.Do("key Fire1");
        // Waits for the health text to move off 300, which shows the grenade has hit.
        Assert.True(Game.Until(() => Game.Text("Target 1 Health") != "Target 1 has 300 health points left.", 3));
        Assert.NotNull(Game.Find("Explosion(Clone)"));
        // The fired grenade is deactivated rather than destroyed, so the next shot reuses
        // grenade_0.
        Assert.False(Game.Active("Grenade Turret_grenade_0"));
        Game.Do("wait 2");
        Assert.Null(Game.Find("Explosion(Clone)"));
        Assert.Null(Game.Find("Fire Effect(Clone)"));

        var target = Game.Find("Target 1");
        Game.Do("key Fire1");
        Assert.True(Game.Active("Grenade Turret_grenade_0"));
        // Unity's overloaded equality makes the destroyed target compare equal to null.
        Assert.True(Game.Until(() => target == null, 3));
        Assert.NotNull(Game.Find("Target 1 Explosion(Clone)"));
        // Target 2 still has full health, so the explosion has not harmed it.
        Assert.Equal("Target 2 has 300 health points left.", Game.Text("Target 2 Health"));
    }
}
