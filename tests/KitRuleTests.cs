/*
 * Exercises the kit components one at a time. ProjectileCalculator is checked with g = 9.81, and
 * HitChecker's ray test against tagged boxes. GrenadeController is checked for arming, ignore tags
 * and linear damage falloff, and TargetDamageBehaviour for single destruction. The turret's
 * grenade pool and the tank's driving are also covered. Most tests build objects in a freshly
 * reset engine world, while the pool and tank tests load a scene and drive it with key and axis
 * commands.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class KitRuleTests
{
    static GameObject Box(string name, string tag, Vector3 position) => Scenes.Box(name, tag, position, new Vector3(2, 2, 2));

    [Fact]
    public void ProjectileHeightPositionAndFlightTime()
    {
        var calc = new ProjectileCalculator();
        float angle = 30 * Mathf.Deg2Rad;
        // Launch speed is 20 / 1 = 20, so its vertical part is 20·sin 30° = 10 and the peak height
        // is 10² / (2·9.81) = 100 / 19.62 ≈ 5.097.
        Assert.Equal(100f / 19.62f, calc.fnc_calculateProjectileHeight(angle, 1, 20), 3);
        // The flight time back to launch height is 2·10 / 9.81 ≈ 2.0387 seconds.
        Assert.Equal(2.0387f, calc.fnc_estimateMaxFlightTime(angle, 1, 20), 3);
        // Only the ratio of the last two arguments counts here: 40 / 2 gives the same speed 20 as
        // the overload that takes the speed directly.
        Assert.Equal(calc.fnc_estimateMaxFlightTime(angle, 2, 40), calc.fnc_estimateMaxFlightTime(angle, 20f), 5);
        Vector2 at = calc.fnc_calculateXYAtTime(angle, 1, 20, 1);
        // After one second, x = 20·cos 30° ≈ 17.3205 and y = 10 − 9.81/2 = 5.095.
        Assert.Equal(17.3205f, at.x, 2);
        Assert.Equal(10 - 4.905f, at.y, 3);
        // This overload takes speed, angle, then time, and must match the other form exactly.
        Vector2 same = calc.fnc_calculateXYAtTime(20f, angle, 1);
        Assert.Equal((at.x, at.y), (same.x, same.y));
    }

    [Fact]
    public void HitCheckerKeepsTheNearestTaggedHitAndClearsOnAMiss()
    {
        Engine.Reset();
        // The untagged wall is the first box on the ray (z 2 to 4), yet the hit lands further on.
        // So untagged boxes are passed over, and of the tagged boxes the one at z = 6 wins over z
        // = 9.
        Box("Wall", "Untagged", new Vector3(0, 0, 3));
        Box("Far", "Target", new Vector3(0, 0, 9));
        Box("Near", "Enemy", new Vector3(0, 0, 6));
        var checker = new GameObject("Checker").AddComponent<HitChecker>();
        Assert.True(checker.fnc_checkForValidHitRay(Vector3.zero, new Vector3(0, 0, 20), Vector3.zero));
        Assert.Equal("Near", checker.hitGameObject.name);
        // Boxes are 2 units wide, so the near box's face is at 6 − 1 = 5, which is where the hit
        // is recorded.
        Assert.True(new Vector3(0, 0, 5) == checker.hitPosition);

        // With (0, 90, 0) as the third argument the same ray hits nothing. A miss resets
        // hitGameObject to null and hitPosition to zero.
        Assert.True(checker.fnc_checkForValidHitRay(Vector3.zero, new Vector3(0, 0, 20), new Vector3(0, 90, 0)) == false);
        Assert.Null(checker.hitGameObject);
        Assert.True(Vector3.zero == checker.hitPosition);
        // A ray ending at z = 4 reaches only the untagged wall, so it reports no hit.
        Assert.False(checker.fnc_checkForValidHitRay(Vector3.zero, new Vector3(0, 0, 4), Vector3.zero));
    }

    /// <summary>
    /// Sets a grenade up from a spawn point pitched -90 degrees about x, with a tiny impulse, a 5
    /// unit radius and 100 maximum damage.
    /// </summary>
    static GrenadeController Grenade(Vector3 at, float lifeTime)
    {
        var spawn = new GameObject("Spawn");
        spawn.transform.position = at;
        spawn.transform.rotation = Quaternion.Euler(-90, 0, 0);
        var go = new GameObject("Grenade");
        go.AddComponent<Rigidbody>();
        go.AddComponent<CapsuleCollider>();
        var grenade = go.AddComponent<GrenadeController>();
        grenade.launchImpulseForce = 0.001f;
        grenade.grenadeLifeTime = lifeTime;
        grenade.explosionRadius = 5;
        grenade.maxExplosionDamage = 100;
        grenade.fnc_setupGrenade(false, spawn.transform);
        return grenade;
    }

    [Fact]
    public void GrenadeArmsIgnoresAndDamagesWithFalloff()
    {
        Engine.Reset();
        var target = Box("Target", "Target", new Vector3(2, 50, 0)).AddComponent<TargetDamageBehaviour>();
        // The target box sits 2 units from the grenade, inside the 5 unit explosion radius.
        var grenade = Grenade(new Vector3(0, 50, 0), 10);
        var enter = typeof(GrenadeController).GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic);
        var hit = target.GetComponent<Collider>();
        // OnTriggerEnter is non-public, so it is called by reflection. A contact straight after
        // launch must not set off the grenade.
        enter.Invoke(grenade, new object[] { hit });
        Assert.False(grenade.explosionTriggered);

        // After thirty frames the grenade is armed, so only the ignore-tag list can still hold
        // back the explosion.
        for (int i = 0; i < 30; i++) Engine.Frame();
        grenade.tagsToIgnoreOnCollision = new[] { "Target" };
        enter.Invoke(grenade, new object[] { hit });
        Assert.False(grenade.explosionTriggered);

        grenade.tagsToIgnoreOnCollision = new[] { "Turret" };
        float dist = Vector3.Distance(target.transform.position, grenade.transform.position);
        enter.Invoke(grenade, new object[] { hit });
        Assert.True(grenade.explosionTriggered);
        // Damage falls linearly from 100 at distance 0 to none at the radius, and it is taken from
        // 400 health. At about 2 units this leaves 400 − 100·3/5 = 340.
        Assert.Equal(400 - 100 * (5 - dist) / 5, target.currentHealth, 3);

        var far = Box("Far Target", "Target", new Vector3(0, -50, 0)).AddComponent<TargetDamageBehaviour>();
        // This grenade starts 4 units above the far target with a 0.1 s life, so within ten frames
        // it explodes by itself and is destroyed.
        var timed = Grenade(new Vector3(0, -46, 0), 0.1f);
        for (int i = 0; i < 10; i++) Engine.Frame();
        Assert.True(timed == null);
        // It may drop a little first, so the distance lies between 3.5 and 4 and the damage
        // between 20 and 30, leaving health between 370 and 380.
        Assert.InRange(far.currentHealth, 400 - 100 * (5 - 3.5f) / 5, 400 - 100 * (5 - 4f) / 5);
    }

    [Fact]
    public void TargetIsDestroyedOnce()
    {
        Engine.Reset();
        var effect = new GameObject("Boom");
        effect.SetActive(false);
        var target = new GameObject("Target").AddComponent<TargetDamageBehaviour>();
        // The explosion effect field is filled through the Scenes.Set helper.
        Scenes.Set(target, "explosionEffect", effect);
        int destroyed = 0;
        target.OnDestroyedObject.AddListener(() => destroyed++);
        target.fnc_addDamage(500);
        // The second 500 lands on a target already at 0. Health stays at 0, the destroyed event
        // fires once and only one effect clone is spawned.
        target.fnc_addDamage(500);
        Assert.Equal(0f, target.currentHealth);
        Assert.Equal(1, destroyed);
        Assert.Single(Engine.All().Where(g => g.name == "Boom(Clone)"));
        // The target only compares equal to null after a frame has run.
        Engine.Frame();
        Assert.True(target == null);
    }

    [Fact]
    public void PoolReusesFreeGrenadesAndRollsOverTheOldest()
    {
        Game.Start("TurretScene");
        var turret = Game.Find("Grenade Turret").GetComponent<GrenadeTurretController>();
        // After R, three shots 1.1 s apart fill the three pooled grenades, named with suffixes _0
        // to _2.
        Game.Do("key R", "key Fire1", "wait 1.1", "key Fire1", "wait 1.1", "key Fire1", "wait 1.1");
        var pool = Enumerable.Range(0, 3).Select(i => Game.Find($"Grenade Turret_grenade_{i}").GetComponent<GrenadeController>()).ToArray();
        Assert.All(pool, g => Assert.True(g.currentlyActive));
        // A fourth shot while all three are live takes over the oldest, grenade 0, instead of
        // creating a fourth. Its life restarts, so it now has more left than grenade 2.
        Game.Do("key Fire1");
        Assert.True(pool[0].lifeTimeLeft > pool[2].lifeTimeLeft);
        Assert.Null(Game.Find("Grenade Turret_grenade_3"));

        // With roll-over off, the next shot does not take grenade 1. Its remaining life only keeps
        // counting down.
        turret.allowGrenadePoolRollOver = false;
        float oldest = pool[1].lifeTimeLeft;
        Game.Do("wait 1.1", "key Fire1");
        Assert.True(pool[1].lifeTimeLeft < oldest);
    }

    [Fact]
    public void TankDrivesTurnsAndAimsItsTurret()
    {
        Game.Start("TankScene");
        var tank = Game.Find("Tank");
        var body = tank.GetComponent<Rigidbody>();
        Game.Do("axis Vertical 1", "wait 0.02");
        // One frame of full throttle adds 2 to the velocity, which is then scaled by 0.98, giving
        // 1.96.
        Assert.Equal(2f * 0.98f, body.velocity.z, 3);
        Game.Do("wait 1");
        // After a second the speed settles just under 20.
        Assert.InRange(body.velocity.magnitude, 19.5f, 20.001f);
        Assert.True(tank.transform.position.z > 10);
        Game.Do("axis Vertical -1");
        float before = body.velocity.z;
        Game.Do("wait 0.02");
        // Reversing subtracts 0.5 from the forward speed before the same 0.98 scaling.
        Assert.Equal((before - 0.5f) * 0.98f, body.velocity.z, 2);

        Game.Do("axis Vertical 0", "axis Horizontal 1", "wait 1", "axis Horizontal 0");
        // One second of full turn input turns the tank about 10 degrees, and driving keeps it at y
        // = 0.
        Assert.InRange(tank.transform.eulerAngles.y, 9f, 11f);
        Assert.Equal(0f, tank.transform.position.y);
        // At double speed each frame runs two physics steps: one game second still turns 10 degrees.
        Time.timeScale = 2;
        Game.Do("axis Horizontal 1", "wait 0.5", "axis Horizontal 0");
        Time.timeScale = 1;
        Assert.InRange(tank.transform.eulerAngles.y, 19f, 22f);

        var tower = Game.Find("Tower").transform;
        Game.Do("axis Mouse X 1", "wait 1", "axis Mouse X 0");
        // Mouse X at 1 for a second turns the tower about 30 degrees. Keypad4 brings it back near
        // 0, and Keypad8 tilts the barrel holder to about 340, that is -20 degrees.
        Assert.InRange(tower.localEulerAngles.y, 29f, 32f);
        Game.Do("key Keypad4 1", "wait 1");
        Assert.InRange(tower.localEulerAngles.y, 0f, 2f);
        Game.Do("key Keypad8 1", "wait 1");
        Assert.InRange(Game.Find("Barrel Holder").transform.localEulerAngles.x, 339f, 341f);
        Game.Do("key Fire1");
        Assert.True(Game.Active("Grenade Turret_grenade_0"));
    }
}
