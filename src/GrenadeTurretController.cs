using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Stores all functionality that is needed to work with a grenade turret. Has calculations on arc paths and rotations.
/// Attached to the turret (parent) gameObject.
/// </summary>
public class GrenadeTurretController : MonoBehaviour
{
    public Transform transformTurretTower;
    public Transform transformBarrelHolder;
    public Transform transformGrenadeSpawn;
    public bool useTowerRotationBoundaries;
    public float towerRotationBoundary = 45;
    public float towerRotationSpeed = 1;
    public Vector2 barrelHolderRotationBoundaries = new Vector2(0, 85);
    public float barrelHolderRotationSpeed = 0.5f;

    public GameObject grenadePrefab;
    public bool useGrenadeObjectPool = true;
    public bool allowGrenadePoolRollOver;
    public int grenadePoolSize = 20;
    public int maxGrenadeAmmo;
    public int startGrenadeAmmo;

    public float fireFrequency = 1;
    public Transform transformFireEffectSpawn;
    public GameObject fireEffectPrefab;
    public bool useFireEffect = true;

    public GameObject arcDisplayCalculatorPrefab;
    public bool useArcDisplayDebugObjects = true;
    public bool arcDisplayDebugObjects = true;
    public bool useCrosshair = true;
    public bool updateArcEveryFrame;
    public GameObject crosshairPrefab;

    // Events for when the grenade has been fired, the turret is empty or when it gets reloaded
    public UnityEvent OnFiredGrenade = new UnityEvent();
    public UnityEvent OnEmpty = new UnityEvent();
    public UnityEvent OnReloaded = new UnityEvent();
    public UnityEvent OnUpdatedAim = new UnityEvent();

    // all private variables
    private bool _isReady;
    private float _grenadeMass = 1;
    private float _grenadeImpulse = 1;
    private int _remainingGrenades;
    private float _barrelRotation;
    private ArcDisplayCalculator _arcDisplayCalculator;
    private Quaternion startRotationTower;
    private Quaternion startRotationBarrel;
    private float leftTowerRotationBoundary;
    private float topBarrelRotationBoundary;
    private float bottomBarrelRotationBoundary;
    private float timeOfNextAllowedShot;
    private Coroutine coroutineRecenterTower;
    private Coroutine coroutineRecenterBarrel;
    private GameObject crosshair;
    private List<GameObject> grenadePool = new List<GameObject>();

    // 'update only when moved' variables
    private Vector3 lastPosition = Vector3.zero;
    private Quaternion lastRotation = Quaternion.identity;

    private string objectTag = "Turret";

    /// <summary>
    /// Is set to true in the Start() function.
    /// </summary>
    public bool isReady { get => _isReady; private set => _isReady = value; }
    /// <summary>
    /// By default, grenadeMass is set to 1, but will use the mass of the Rigidbody on the '_grenadePrefab'.
    /// </summary>
    public float grenadeMass { get => _grenadeMass; private set => _grenadeMass = value; }
    /// <summary>
    /// By default, grenadeImpulse is set to 1, but will use the launchForce of the GrenadeController script on the '_grenadePrefab'.
    /// </summary>
    public float grenadeImpulse { get => _grenadeImpulse; private set => _grenadeImpulse = value; }
    /// <summary>
    /// Tracks the remaining grenades. Only set in the inspector by changing what the 'startGrenadeAmmo' variable contains.
    /// </summary>
    public int remainingGrenades { get => _remainingGrenades; private set => _remainingGrenades = value; }
    /// <summary>
    /// Tracks the barrel rotation in a 0-360 degree format.
    /// </summary>
    public float barrelRotation { get => _barrelRotation; private set => _barrelRotation = value; }
    /// <summary>
    /// The ArcDisplayCalculator cotnains all calculations necessary to calculate the path of a grenade.
    /// </summary>
    public ArcDisplayCalculator arcDisplayCalculator { get => _arcDisplayCalculator; private set => _arcDisplayCalculator = value; }

    private void Awake()
    {
        // Every object in the turret hierarchy is retagged "Turret", which overwrites any tag set
        // on the prefab or its children in the editor.
        gameObject.tag = objectTag;

        var _allChildTransforms = gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform item in _allChildTransforms)
        {
            item.tag = objectTag;
        }
    }

    /// <summary>
    /// Each early return below leaves isReady false, so every public turret method stays a no-op
    /// until the missing reference is fixed.
    /// </summary>
    private void Start()
    {     
        // setup the grenade pool, if the grenade pool is set to true and the assigned prefab is correct
        if (grenadePrefab != null)
        {
            if (useGrenadeObjectPool)
            {
                // Pooled grenades are made once here, and each is set up with the spawn transform
                // before it is deactivated, so firing only needs SetActive(true).
                for (int i = 0; i < grenadePoolSize; i++)
                {
                    GameObject _grenade = Instantiate(grenadePrefab);
                    _grenade.GetComponent<GrenadeController>().fnc_setupGrenade(true, transformGrenadeSpawn);
                    _grenade.name = gameObject.name + "_grenade_" + i.ToString();
                    _grenade.SetActive(false);
                    grenadePool.Add(_grenade);
                }
            }

            // save values regardless of grenade pool usage
            // mass = the mass of the Rigidbody attached to the grenadePrefab (if there is one)
            if(grenadePrefab.GetComponent<Rigidbody>() != null)
            {
                // These values feed the arc prediction, so the predicted path matches the real
                // shot only if the prefab's Rigidbody mass and launch force are the ones used in
                // flight.
                grenadeMass = grenadePrefab.GetComponent<Rigidbody>().mass;
            }

            // impulse = the launchImpulseForce of the GrenadeController attcahed to the grenadePrefab (if there is a GrenadeController)
            if (grenadePrefab.GetComponent<GrenadeController>() != null)
            {
                grenadeImpulse = grenadePrefab.GetComponent<GrenadeController>().launchImpulseForce;
            }
        }
        else
        {
            Debug.LogError("GrenadeTurretController: No grenade prefab was set.");
            return;
        }

        // setup the ammo of the grenade turret and display the amount of remaining grenades, if the max ammo 
        // of the turret is not zero
        if (maxGrenadeAmmo > 0)
        {
            // When maxGrenadeAmmo is 0, remainingGrenades stays 0 and the ammo checks in
            // fnc_fireGrenade and fnc_reloadGrenades are skipped, so the turret has unlimited
            // ammo.
            remainingGrenades = startGrenadeAmmo;
        }

        // get the starting rotation of the tower part and check if the tower has been assigned correctly
        if (transformTurretTower != null)
        {
            startRotationTower = transformTurretTower.localRotation;
        }
        else
        {
            Debug.LogError("GrenadeTurretController: No transform for the tower was set.");
            return;
        }

        // get the starting rotation of the barrel part and check if the barrel has been assigned correctly
        if (transformBarrelHolder != null)
        {
            startRotationBarrel = transformBarrelHolder.localRotation;
        }
        else
        {
            Debug.LogError("GrenadeTurretController: No transform for the barrel was set.");
            return;
        }

        // setup all the boundary values for the tower holderand barrel
        // tower
        leftTowerRotationBoundary = 360 - towerRotationBoundary;

        // barrel
        topBarrelRotationBoundary = 360 - barrelHolderRotationBoundaries.y;
        if (barrelHolderRotationBoundaries.x > 0)
        {
            bottomBarrelRotationBoundary = 360 - barrelHolderRotationBoundaries.x;
        }
        else
        {
            // Zero or a negative x gives a limit in the 0 to 180 range, which is where downward
            // pitch sits in local Euler x.
            bottomBarrelRotationBoundary = Mathf.Abs(barrelHolderRotationBoundaries.x);
        }

        // setup the calculator for the arc + the optional debug arc display and hit display functionality
        // instantiates it as a child of the grenade turret
        if(transformGrenadeSpawn != null && arcDisplayCalculatorPrefab != null && arcDisplayCalculatorPrefab.GetComponent<ArcDisplayCalculator>() != null)
        {
            GameObject _arcCalc = GameObject.Instantiate(arcDisplayCalculatorPrefab, transformGrenadeSpawn.position, Quaternion.identity);
            _arcCalc.transform.parent = transformTurretTower;
            _arcCalc.name = "ArcCalculator";

            arcDisplayCalculator = _arcCalc.GetComponent<ArcDisplayCalculator>();
            arcDisplayCalculator.fnc_setupArcDisplayCalculator(grenadeImpulse, grenadeMass, transformGrenadeSpawn, transformTurretTower, transformBarrelHolder, useArcDisplayDebugObjects);
            arcDisplayCalculator.fnc_setDisplayStatus(arcDisplayDebugObjects);
            arcDisplayCalculator.OnUpdatedHitPosition.AddListener(evt_updateCrosshairPosition);
        }
        else
        {
            Debug.LogError("GrenadeTurretController: No grenade spawn or arc calculator prefab was set.");
            return;
        }

        // setup crosshair
        if(useCrosshair && crosshairPrefab != null)
        {
            crosshair = GameObject.Instantiate(crosshairPrefab, Vector3.zero, Quaternion.identity);
            crosshair.name = "Crosshair";
            crosshair.transform.parent = gameObject.transform;
        }

        // before the turret is considered ready, calculate the arc
        fnc_updateArcRotation();
        isReady = true;
    }

    private void Update()
    {
        // check if the turret has been moved and if therefore the arc and hit functionality needs to be recalculated
        if (updateArcEveryFrame)
        {
            // The arc is recomputed only when the turret's world transform has changed, not on
            // every frame.
            if(lastPosition != gameObject.transform.position || lastRotation != gameObject.transform.rotation)
            {
                lastPosition = gameObject.transform.position;
                lastRotation = gameObject.transform.rotation;
                fnc_updateArcRotation();
            }
        }
    }

    /// <summary>
    /// Fires a fresh or object pool sourced grenade. Also triggers any particle effects, if any have been passed in the inspector. Events
    /// are being triggered to allow other gameObjects tohandle sounds and additional visual effects like an Animator.
    /// </summary>
    public void fnc_fireGrenade()
    {
        // fire only if the turret has ammo left
        if (isReady)
        {
            if(maxGrenadeAmmo != 0)
            {
                if (remainingGrenades > 0)
                {
                    // a press during the time delay fires nothing, so it keeps its grenade
                    if (Time.time <= timeOfNextAllowedShot)
                    {
                        return;
                    }

                    remainingGrenades--;

                    // make sure that it can't go into the negative if using new inputs instead of the old
                    if(remainingGrenades <= 0)
                    {
                        remainingGrenades = 0;
                        OnEmpty.Invoke();
                    } 
                }
                else
                {
                    OnEmpty.Invoke();
                    return;
                }
            }

            // fire only after the time delay is over
            if(Time.time > timeOfNextAllowedShot)
            {
                // fireFrequency is the minimum number of seconds between shots, not a rate per
                // second.
                timeOfNextAllowedShot = Time.time + fireFrequency;
            }
            else
            {
                return;
            }

            // if there is a grenade pool used, retrieve the grenade and set it active
            if (useGrenadeObjectPool)
            {
                GameObject _grenade = fnc_retrieveGrenadeFromPool();

                // The pool returns null when every grenade is active and roll over is off; the
                // shot is then dropped, but the fire effect and OnFiredGrenade still run.
                if(_grenade != null)
                {
                    _grenade.SetActive(true);
                }
            }
            else
            {
                // instantiate the grenade and launch it
                GameObject _grenade = Instantiate(grenadePrefab);
                _grenade.GetComponent<GrenadeController>().fnc_setupGrenade(false, transformGrenadeSpawn);
            }

            // instantiate an effect, if any have been set in the inspector
            if(useFireEffect && fireEffectPrefab != null)
            {
                // transformFireEffectSpawn must be assigned whenever useFireEffect is on and a
                // prefab is set.
                Instantiate(fireEffectPrefab, transformFireEffectSpawn.position, transformFireEffectSpawn.rotation);
            }

            OnFiredGrenade.Invoke();
        }
    }

    /// <summary>
    /// Pass in the amount of grenades to be reloaded. The turret will fill up the remaining ammo based on the amount of grenades
    /// passed in. If the turret does not have any ammo, it will not be reloaded. Make sure to set the max ammo in the inspector
    /// for this to work.
    /// </summary>
    /// <param name="inNrOfGrenadesToReload">The int amount of grenades</param>
    public void fnc_reloadGrenades(int inNrOfGrenadesToReload)
    {
        if (isReady)
        {
            if (maxGrenadeAmmo != 0)
            {
                // The total is capped at maxGrenadeAmmo, and OnReloaded is raised even when
                // nothing was added. A negative amount can push the count below zero.
                remainingGrenades = remainingGrenades + inNrOfGrenadesToReload;

                if(remainingGrenades >= maxGrenadeAmmo)
                {
                    remainingGrenades = maxGrenadeAmmo;
                }

                OnReloaded.Invoke();
            }
        }
    }

    /// <summary>
    /// Rotates the turret by using the passed in float value.
    /// </summary>
    /// <param name="inRotationAmount">Float to pass in the amount of rotation.</param>
    public void fnc_rotateTower(float inRotationAmount)
    {
        if (isReady)
        {
            if(useTowerRotationBoundaries)
            {
                if(inRotationAmount > 0)
                {
                    // prevent rotating past the allowed left tower rotation boundary
                    if(transformTurretTower.localEulerAngles.y >= towerRotationBoundary && transformTurretTower.localEulerAngles.y <= 180)
                    {
                        return;
                    }
                }
                else if(inRotationAmount < 0)
                {
                    // prevent rotating past the allowed right tower rotation boundary
                    if (transformTurretTower.localEulerAngles.y <= leftTowerRotationBoundary && transformTurretTower.localEulerAngles.y >= 180)
                    {
                        return;
                    }
                }
            }

            // The input is scaled by deltaTime, so callers pass a rate per second, normally once
            // per frame.
            transformTurretTower.Rotate(Vector3.up, inRotationAmount * Time.deltaTime * towerRotationSpeed, Space.Self);
            fnc_updateArcRotation();
            OnUpdatedAim.Invoke();
        }
    }

    /// <summary>
    /// Rotates the barrel by using the passed in float value.
    /// </summary>
    /// <param name="inRotationAmount">Float to pass in the amount of rotation.</param>
    public void fnc_rotateBarrel(float inRotationAmount)
    {
        if (isReady)
        {
            // Here the upper-half range means pitched up, because the rotation axis is
            // Vector3.left.
            if (inRotationAmount > 0)
            {
                // prevent rotating past the allowed top barrel rotation boundary
                if (transformBarrelHolder.localEulerAngles.x <= topBarrelRotationBoundary && transformBarrelHolder.localEulerAngles.x >= 180)
                {
                    return;
                }
            }
            else if (inRotationAmount < 0)
            {
                // prevent rotating past the allowed bottom barrel rotation boundary; a boundary above
                // 180 is a minimum upward pitch, so everything from it round through 0 to 180 is past it
                float _pitch = transformBarrelHolder.localEulerAngles.x;
                if (bottomBarrelRotationBoundary > 180 ? (_pitch >= bottomBarrelRotationBoundary || _pitch <= 180) : (_pitch >= bottomBarrelRotationBoundary && _pitch <= 180))
                {
                    return;
                }
            }

            transformBarrelHolder.Rotate(Vector3.left, inRotationAmount * Time.deltaTime * barrelHolderRotationSpeed, Space.Self);
            // This stores the world Euler x, while the limits above test local x. The two match
            // only while the barrel's parents add no pitch.
            barrelRotation = transformBarrelHolder.eulerAngles.x;
            fnc_updateArcRotation();
            OnUpdatedAim.Invoke();
        }
    }

    /// <summary>
    /// Recenter the turret tower or barrel or both based on boolean values.
    /// </summary>
    /// <param name="inRecenterTower">True, if the tower should be recentered.</param>
    /// <param name="inRecenterBarrel">True, if the barrel should be recentered.</param>
    public void fnc_recenterTurret(bool inRecenterTower, bool inRecenterBarrel)
    {
        if (isReady)
        {
            if (inRecenterTower)
            {
                // Any recenter already running on the same part is stopped first, so two
                // coroutines never write the same rotation.
                if(coroutineRecenterTower != null)
                {
                    StopCoroutine(coroutineRecenterTower);
                }

                coroutineRecenterTower = StartCoroutine(co_recenter(transformTurretTower, startRotationTower, towerRotationSpeed, true));
            }

            if (inRecenterBarrel)
            {
                if (coroutineRecenterBarrel != null)
                {
                    StopCoroutine(coroutineRecenterBarrel);
                }

                coroutineRecenterBarrel = StartCoroutine(co_recenter(transformBarrelHolder, startRotationBarrel, barrelHolderRotationSpeed, false));
            }
        }
    }

    private void fnc_updateArcRotation()
    {
        
        // This turns the 0 to 360 Euler pitch into a signed launch angle in radians, with upward
        // pitch positive. For example, 330 degrees becomes +30 degrees, about 0.52 rad.
        if(barrelRotation > 180)
        {
            arcDisplayCalculator.fnc_calculateFlightPathAndHit((360 - barrelRotation) * Mathf.Deg2Rad);
        }
        else if(barrelRotation > 90)
        {
            arcDisplayCalculator.fnc_calculateFlightPathAndHit(barrelRotation * Mathf.Deg2Rad);
        }
        else
        {
            arcDisplayCalculator.fnc_calculateFlightPathAndHit(-barrelRotation * Mathf.Deg2Rad);
        }
    }

    /// <summary>
    /// An inactive grenade counts as free. When roll over is on, the grenade with the least
    /// lifeTimeLeft is reused and deactivated first, so that activating it again restarts it.
    /// </summary>
    private GameObject fnc_retrieveGrenadeFromPool()
    {
        for (int i = 0; i < grenadePool.Count; i++)
        {
            if (!grenadePool[i].activeInHierarchy)
            {
                return grenadePool[i];
            }
        }

        // pool roll over: if true, start at the beginning of the pool, if false, override nothing returned
        if (allowGrenadePoolRollOver)
        {
            // create a list of all life time left values from the pooled grenades
            List<float> _lifeTimes = new List<float>();
            for (int i = 0; i < grenadePool.Count; i++)
            {
                _lifeTimes.Add(grenadePool[i].GetComponent<GrenadeController>().lifeTimeLeft);
            }

            // loop through the list and find the one with the lowest amount and use that grenade as a new grenade
            float _lowestValue = _lifeTimes[0];
            int _returnIndex = 0;
            for (int i = 0; i < grenadePool.Count; i++)
            {
                if (_lifeTimes[i] < _lowestValue)
                {
                    _lowestValue = _lifeTimes[i];
                    _returnIndex = i;
                }
            }

            // reset the grenade and return it
            grenadePool[_returnIndex].SetActive(false);
            return grenadePool[_returnIndex];
        }

        return null;
    }

    /// <summary>
    /// Event that gets triggered by the ArcCalculator, this updates that crosshair, if one has been set via the inspector.
    /// </summary>
    private void evt_updateCrosshairPosition()
    {
        if (useCrosshair && crosshair != null)
        {
            // The crosshair is hidden whenever the predicted arc hits nothing.
            if (arcDisplayCalculator.projectileHasHit)
            {
                crosshair.SetActive(true);
                crosshair.transform.position = arcDisplayCalculator.projectileHitPosition;
            }
            else
            {
                crosshair.SetActive(false);
            }
        }
    }
  
    private IEnumerator co_recenter(Transform inTransformToRotate, Quaternion inRotationTo, float inRotationSpeed, bool isTower)
    {
        float rotationTime = 0;

        // get the angle difference between the baseAngle and the desired one
        // just choosing the smaller one if there are two options
        float _angleToMove;
        // This is the current angle's distance from zero, taking the shorter way round. It assumes
        // the start rotation is zero: 350 degrees gives 10, and 90 gives 90.
        if (isTower)
        {
            if(inTransformToRotate.eulerAngles.y <= 180)
            {
                _angleToMove = inTransformToRotate.eulerAngles.y;
            }
            else
            {
                _angleToMove = 360 - inTransformToRotate.eulerAngles.y;
            }
        }
        else
        {
            if (inTransformToRotate.eulerAngles.x <= 180)
            {
                _angleToMove = inTransformToRotate.eulerAngles.x;
            }
            else
            {
                _angleToMove = 360 - inTransformToRotate.eulerAngles.x;
            }
        }

        // get the time scale it takes to move from the base angle to the desired angle and multiply it by the rotationSpeed to
        // retrieve a recenter speed that is based off the angle to move, not a static value
        float rotationSpeedMultiplicator = 1 / (_angleToMove / inRotationSpeed);
        Quaternion beginRotation = inTransformToRotate.localRotation;

        // lerp over to the recentered view
        while (rotationTime < 1)
        {          
            // The step is added before the Slerp, which clamps at 1, so the last pass lands
            // exactly on the target.
            rotationTime += Time.deltaTime * rotationSpeedMultiplicator;
            inTransformToRotate.localRotation = Quaternion.Slerp(beginRotation, inRotationTo, rotationTime);

            // save the barrel update the arc rotation
            if (!isTower)
            {
                barrelRotation = inTransformToRotate.eulerAngles.x;
            }
            fnc_updateArcRotation();

            yield return null;
        }
    }
}
