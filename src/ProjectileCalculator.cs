using UnityEngine;

/// <summary>
/// Acts as a helper class to calculate the flight durations, trajectories and hit times of projectiles.
/// </summary>
public class ProjectileCalculator
{
    /// <summary>
    /// Calculates a trajectorie using the passed in values for a starting angle, projectile mass and the impulse force. This works
    /// for projectiles that have been launched at an angle and it is expected that the down force gets lowered throughout the f
    /// light time of the projectile. (Projectiles like grenades for example which follow the lobe flight trajectorie after launch).
    /// </summary>
    /// <param name="inStartAngle">The starting angle of the projectile, where 0 is a horizontal shot.</param>
    /// <param name="inProjectileMass">the mass of the flying object.</param>
    /// <param name="inProjectileImpulse">the impulseforce of the object.</param>
    /// <returns>A float for the highest point of the trajectory.</returns>
    public float fnc_calculateProjectileHeight(float inStartAngle, float inProjectileMass, float inProjectileImpulse)
    {
        // Peak height is (v·sin θ)² / (2g) with v = impulse / mass. For example, impulse 20, mass
        // 1 and θ = 30° gives 100 / 19.62 ≈ 5.1 m.
        float _numerator = Mathf.Pow((inProjectileImpulse / inProjectileMass) * Mathf.Sin(inStartAngle), 2);
        float _denominator = 2 * Mathf.Abs(Physics.gravity.y);
        return _numerator / _denominator;
    }

    /// <summary>
    /// Calculate the x and y position of an object that has been launched with an angle.
    /// </summary>
    /// <param name="inStartAngle">The angle the projectile has been launched from. 0 is parallel with the ground.</param>
    /// <param name="inProjectileMass">The mass of the projectile.</param>
    /// <param name="inProjectileImpulse">The impulseforce of the launch.</param>
    /// <param name="inTime">The amount of time that has passed.</param>
    /// <returns>A Vector2 with the x and y position.</returns>
    public Vector2 fnc_calculateXYAtTime(float inStartAngle, float inProjectileMass, float inProjectileImpulse, float inTime)
    {
        // calculate the start velocity
        float _startVelocity = inProjectileImpulse / inProjectileMass;

        // calculate the xPos and yPos
        float _xPos = _startVelocity * Mathf.Cos(inStartAngle) * inTime;
        // Standard projectile motion with no drag: x = v·cos θ·t and y = v·sin θ·t − ½g·t²,
        // measured from the launch point, with g taken from Physics.gravity.
        float _yPos = (_startVelocity * Mathf.Sin(inStartAngle)) * inTime - (Mathf.Abs(Physics.gravity.y * 0.5f) * Mathf.Pow(inTime, 2));

        // return the result in a Vector2
        return new Vector2(_xPos, _yPos);
    }

    /// <summary>
    /// Calculate the x and y position of an object that has been launched with an angle.
    /// </summary>
    /// <param name="inStartVelocity">The starting velocity of the projectile, this is the result of the impulseforce and mass of the object.</param>
    /// <param name="inStartAngle">The angle the projectile has been launched from. 0 is parallel with the ground.</param>
    /// <param name="inTime">The amount of time that has passed.</param>
    /// <returns>A Vector2 with the x and y position.</returns>
    public Vector2 fnc_calculateXYAtTime(float inStartVelocity, float inStartAngle, float inTime)
    {
        // calculate the xPos and yPos
        float _xPos = inStartVelocity * Mathf.Cos(inStartAngle) * inTime;
        // This is the same formula, with the velocity already divided by mass.
        float _yPos = (inStartVelocity * Mathf.Sin(inStartAngle)) * inTime - (Mathf.Abs(Physics.gravity.y * 0.5f) * Mathf.Pow(inTime, 2));

        // return the result in a Vector2
        return new Vector2(_xPos, _yPos);
    }

    /// <summary>
    /// Estimates the time of a projectile flight based on the launch angle, mass and launch impulse.
    /// </summary>
    /// <param name="inStartAngle">Float for the starting angle of the projectile. 0f means the projectile will be launched horizontal.</param>
    /// <param name="inProjectileMass">The mass of the projectile.</param>
    /// <param name="inProjectileImpulse">The impulse of the launched projectile.</param>
    /// <returns>A float that represents the time in seconds the object is still flying.</returns>
    public float fnc_estimateMaxFlightTime(float inStartAngle, float inProjectileMass, float inProjectileImpulse)
    {
        float _startVelocity = inProjectileImpulse / inProjectileMass;
        // This is the time to come back to launch height, 2v·sin θ / g. For v = 20 and θ = 30°,
        // that is about 2.04 s. A horizontal shot gives 0, and impacts below launch height come
        // later than this.
        return Mathf.Abs(2 * _startVelocity * Mathf.Sin(inStartAngle) / Mathf.Abs(Physics.gravity.y));
    }

    /// <summary>
    /// Estimates the time of a projectile flight based on the launch angle, mass and launch impulse.
    /// </summary>
    /// <param name="inStartAngle">Float for the starting angle of the projectile. 0f means the projectile will be launched horizontal.</param>
    /// <param name="inStartVelocity">The calculated start velocity of the projectile based on 'impulse / mass'.</param>
    /// <returns>A float that represents the time in seconds the object is still flying.</returns>
    public float fnc_estimateMaxFlightTime(float inStartAngle, float inStartVelocity)
    {
        return Mathf.Abs(2 * inStartVelocity * Mathf.Sin(inStartAngle) / Mathf.Abs(Physics.gravity.y));
    }
}
