/*
 * Predicts where a launched projectile will land and optionally marks the arc with pooled display
 * objects. fnc_setupArcDisplayCalculator must run first: it derives launch speed, the barrel pivot
 * to spawn distance and a step count, then creates the markers and a HitChecker child.
 * fnc_calculateFlightPathAndHit then walks the parabola in fixed time steps. At each step it moves
 * the hit checker and tests a segment toward the next point, stopping at the first valid hit.
 * Results are exposed through the read-only properties, and OnUpdatedHitPosition is raised after
 * every completed calculation, hit or not.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class ArcDisplayCalculator : MonoBehaviour
{
    public float flightTime
    {
        get { return _flightTime; }
        private set { _flightTime = value; }
    }
    public float distanceToTarget
    {
        get { return _distanceToTarget; }
        private set { _distanceToTarget = value; }
    }
    public Vector3 projectileHitPosition
    {
        get { return _projectileHitPosition; }
        private set { _projectileHitPosition = value; }
    }
    public GameObject projectileHitGameObject
    {
        get { return _projectileHitGameObject; }
        private set { _projectileHitGameObject = value; }
    }
    public bool projectileHasHit
    {
        get { return _projectileHasHit; }
        private set { _projectileHasHit = value; }
    }
    public bool showDebugObjects
    {
        get { return _showDebugObjects; }
        private set { _showDebugObjects = value; }
    }

    /// <summary>
    /// Each result field below is reset at the start of every calculation, so listeners only read
    /// values from the latest run.
    /// </summary>
    private float _flightTime = 0;
    private float _distanceToTarget = 0;
    private Vector3 _projectileHitPosition = Vector3.zero;
    /// <summary>
    /// Starts true, and fnc_setDisplayStatus only changes it when display objects are in use, so
    /// without them it stays true.
    /// </summary>
    private bool _showDebugObjects = true;
    private GameObject _projectileHitGameObject;
    private bool _projectileHasHit = false;

    [SerializeField, Tooltip("Set the step size for the hit projection")]
    private float hitProjectionStepSize = 0.1f;
    [SerializeField, Tooltip("Set the gameObject for the display prefab")]
    private GameObject displayPrefab;
    [SerializeField, Tooltip("Set the hitChecker prefab here")]
    private GameObject hitCheckerPrefab;
    [SerializeField, Tooltip("Set the estimated maxFlightTime multiplier here.")]
    private float estiamtedMaxFlightTimeMultiplier = 2f;

    public UnityEvent OnUpdatedHitPosition = new UnityEvent();

    private GameObject hitCheckerObject;
    private HitChecker hitCheck;

    private ProjectileCalculator prCalc = new ProjectileCalculator();
    private List<GameObject> debugDisplayObjects = new List<GameObject>();

    private Transform transformGrenade;
    private Transform transformTurretTower;
    private Transform transformBarrelHolder;

    private float grenadeVelocity;

    private float estimatedMaxFlightTime;
    private int nrOfTestSteps;
    /// <summary>
    /// Radius from the barrel pivot to the spawn point, used to work out how barrel pitch moves the
    /// launch point.
    /// </summary>
    private float distanceBarrelToSpwan;

    private Vector2 parabulaPosition = Vector2.zero;
    private Vector2 nextParabulaPosition = Vector2.zero;
    private Vector3 nextHitPointPosition = Vector3.zero;
    private Vector3 lastHitCheckPosition = Vector3.zero;
    private Vector3 currentHitCheckPosition = Vector3.zero;

    private float currentUpperLength;
    private float currentSecondAngle;
    private float currentDifference;
    private float currentHeight;

    private bool useDisplayObjects;
    private bool isSetup;
    /// <summary>
    /// Set while a calculation runs, so a call made from an OnUpdatedHitPosition listener during
    /// Invoke is ignored.
    /// </summary>
    private bool isUpdatingPosition;

    private void Awake()
    {
        // Both checks only log, and setup still runs and instantiates whatever prefab is missing.
        if(displayPrefab == null)
        {
            Debug.Log("ArcDisplayCalculator: No displayPrefab for the arc was set.");
            return;
        }
        if(hitCheckerPrefab == null)
        {
            Debug.LogError("ArcDisplayCalculator: No HitCheckerPrefab was set.");
            return;
        }
    }


    public void fnc_setupArcDisplayCalculator(float inProjectileImpulse, float inProjectileMass, Transform inTransformGrenadeSpawn, Transform inTransformTurretTower, Transform inTransformBarrelHolder, bool inUseDisplayObjects)
    {
        // Runs once, so later calls with other impulse, mass or transforms are ignored.
        if(!isSetup)
        {
            useDisplayObjects = inUseDisplayObjects;

            // Speed from an impulse is impulse divided by mass, for example 100 over 2 gives 50
            // units per second.
            grenadeVelocity = inProjectileImpulse / inProjectileMass;
            transformGrenade = inTransformGrenadeSpawn;
            transformTurretTower = inTransformTurretTower;
            transformBarrelHolder = inTransformBarrelHolder;

            distanceBarrelToSpwan = Vector3.Distance(transformBarrelHolder.position, transformGrenade.position);

            estimatedMaxFlightTime = prCalc.fnc_estimateMaxFlightTime(45f, grenadeVelocity);
            estimatedMaxFlightTime = estimatedMaxFlightTime * estiamtedMaxFlightTimeMultiplier;

            // Example: an estimate of 3 s times the multiplier 2 gives 6 s, and 6 divided by 0.1
            // gives 60 steps and 60 markers.
            nrOfTestSteps = Mathf.RoundToInt(estimatedMaxFlightTime / hitProjectionStepSize);

            if(useDisplayObjects)
            {
                for (int t = 0; t < nrOfTestSteps; t++)
                {
                    GameObject inst = Object.Instantiate(displayPrefab, Vector3.zero, Quaternion.identity);
                    inst.name = "DebugDisplay_" + t;
                    inst.transform.parent = gameObject.transform;
                    debugDisplayObjects.Add(inst);

                    // Markers start hidden; the calculation switches them on.
                    inst.SetActive(false);
                }
            }

            // The checker is parented to this object, so its localPosition in the loop is measured
            // in this object's space.
            hitCheckerObject = Instantiate(hitCheckerPrefab, gameObject.transform.position, Quaternion.identity);
            hitCheckerObject.transform.parent = gameObject.transform;

            hitCheck = hitCheckerObject.GetComponent<HitChecker>();

            isSetup = true;
        }
    }

    public void fnc_setDisplayStatus(bool inDisplayStatus)
    {
        if(useDisplayObjects)
        {
            showDebugObjects = inDisplayStatus;

            // Turning the display off hides every marker at once, while turning it on only takes
            // effect at the next calculation.
            if(!showDebugObjects)
            {
                for (int t = 0; t < debugDisplayObjects.Count; t++)
                {
                    debugDisplayObjects[t].SetActive(false);
                }
            }
        }
    }
    public void fnc_calculateFlightPathAndHit(float inStartAngle)
    {
        if(isSetup && !isUpdatingPosition)
        {
            isUpdatingPosition = true;

            projectileHasHit = false;
            projectileHitGameObject = null;

            flightTime = 0;
            projectileHitPosition = Vector3.zero;
            distanceToTarget = 0;

            if(useDisplayObjects && showDebugObjects)
            {
                for (int t = 0; t < debugDisplayObjects.Count; t++)
                {
                    debugDisplayObjects[t].SetActive(false);
                }
            }

            // Chord between the spawn point at zero pitch and at the current pitch on a circle of
            // radius d: 2·d·sin(θ/2). With d = 2 and θ = 30 this is about 1.035.
            currentUpperLength = 2 * distanceBarrelToSpwan * Mathf.Sin((Mathf.Abs(transformBarrelHolder.localEulerAngles.x)) * Mathf.Deg2Rad * 0.5f);
            // localEulerAngles.x is reported in 0 to 360, so an upward pitch appears as a value
            // such as 330, and the Abs calls leave it unchanged.
            if(Mathf.Abs(transformBarrelHolder.localEulerAngles.x) > 90)
            {
                // Base angle of the isosceles triangle formed by the two radii and the chord. A
                // pitch of 330 gives (180 - 30) / 2 = 75.
                currentSecondAngle = (180 - (360 - Mathf.Abs(transformBarrelHolder.localEulerAngles.x))) / 2;
            }
            else
            {
                currentSecondAngle = (180 - transformBarrelHolder.localEulerAngles.x) / 2;
            }
            
            // Horizontal pull-back of the spawn point, d·(1 - cosθ). With d = 2 and θ = 30: 1.035
            // · cos75 ≈ 0.268.
            currentDifference = currentUpperLength * Mathf.Cos(currentSecondAngle * Mathf.Deg2Rad);
            // This simplifies to d·sinθ, the vertical shift of the spawn point. With d = 2 and θ =
            // 30 it is 1.
            currentHeight = ((currentUpperLength / (2 * distanceBarrelToSpwan)) * Mathf.Sqrt(4 * Mathf.Pow(distanceBarrelToSpwan, 2) - Mathf.Pow(currentUpperLength, 2)));
            // A pitch of 90 or less points the barrel down, which lowers the spawn point.
            if(Mathf.Abs(transformBarrelHolder.localEulerAngles.x) <= 90)
            {
                currentHeight = -currentHeight;
            }


            // flightTime doubles as the loop clock, so after a hit it holds the start time of the
            // step that hit.
            for (int t = 0; t < nrOfTestSteps; t++)
            {
                parabulaPosition = prCalc.fnc_calculateXYAtTime(grenadeVelocity, inStartAngle, flightTime);
                nextParabulaPosition = prCalc.fnc_calculateXYAtTime(grenadeVelocity, inStartAngle, flightTime + hitProjectionStepSize);

                // Places the checker at the current parabola point, with local z forward and y up,
                // corrected by the spawn offset.
                hitCheckerObject.transform.localPosition = new Vector3(0, (parabulaPosition.y + currentHeight), parabulaPosition.x - currentDifference);
                nextHitPointPosition = hitCheckerObject.transform.position;
                // The next point adds the parabola's change over one step to the checker's world y
                // and z.
                nextHitPointPosition.y += nextParabulaPosition.y - parabulaPosition.y;
                nextHitPointPosition.z += nextParabulaPosition.x - parabulaPosition.x;

                if(useDisplayObjects && showDebugObjects && t < debugDisplayObjects.Count)
                {
                    // Marker 0 is positioned but never activated.
                    if(t > 0)
                    {
                        debugDisplayObjects[t].SetActive(true);
                    }
                    debugDisplayObjects[t].transform.position = hitCheckerObject.transform.position;
                }

                // The tower's local rotation is passed along with the segment.
                if(hitCheck.fnc_checkForValidHitRay(hitCheckerObject.transform.position, nextHitPointPosition, transformTurretTower.localEulerAngles))
                {
                    projectileHasHit = true;

                    projectileHitPosition = hitCheck.hitPosition;
                    projectileHitGameObject = hitCheck.hitGameObject;
                    break;
                }

                flightTime += hitProjectionStepSize;
            }


            // With no hit the position stays Vector3.zero, so the distance is measured from this
            // object to the world origin.
            distanceToTarget = Vector3.Distance(gameObject.transform.position, projectileHitPosition);
            OnUpdatedHitPosition.Invoke();

            isUpdatingPosition = false;
        }
    }
}
