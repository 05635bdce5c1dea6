/*
 * Drives a single grenade from launch to explosion. Awake makes the body kinematic and the
 * collider a trigger, and tags the object and all its children as "Grenade". After
 * fnc_setupGrenade, a launch places the grenade at the spawn transform and applies an impulse.
 * Pooled grenades launch whenever the object is enabled; other grenades launch once from setup.
 * While flying, Update counts down the lifetime and the arming delay, and FixedUpdate keeps the
 * nose along the velocity. An armed grenade explodes when its trigger touches a listed tag or its
 * lifetime runs out. Stopping disables the object, and non-pooled grenades are destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(CapsuleCollider))]
public class GrenadeController : MonoBehaviour
{
    public bool currentlyActive
    {
        get { return _currentlyActive; }
        private set { _currentlyActive = value; }
    }
    public bool explosionTriggered
    {
        get { return _explosionTriggered; }
        private set { _explosionTriggered = value; }
    }
    public float lifeTimeLeft
    {
        get { return _lifeTimeLeft; }
        private set { _lifeTimeLeft = value; }
    }

    private bool _currentlyActive;
    private bool _explosionTriggered;
    private float _lifeTimeLeft;

    public float launchImpulseForce = 100f;
    public float grenadeLifeTime = 10f;
    /// <summary>
    /// Seconds after launch before trigger contacts can cause an explosion.
    /// </summary>
    public float timeTillArmed = 0.5f;



    public float maxExplosionDamage = 200f;

    public bool useAOEDamage = true;
    public float explosionRadius = 200f;
    public bool useAOEMultiplicator = true;
    /// <summary>
    /// Unused by the damage formula below, which scales only by distance.
    /// </summary>
    public float aoeMultiplicator = 1f;

    /// <summary>
    /// Checked after the ignore list, so a tag in both lists is ignored.
    /// </summary>
    public string[] tagsToExplodeOnCollision = new string[] { "Enemy", "Target"};
    public string[] tagsToIgnoreOnCollision = new string[] { "Turret"};

    public GameObject grenadeModel;

    public bool useExplosionEffect = true;
    public GameObject explosionEffectPrefab;

    public Transform transformGrenadeSpawn;


    /// <summary>
    /// Applied to the whole hierarchy in Awake, which overwrites any child tags set in the editor.
    /// </summary>
    private string objectTag = "Grenade";

    private float armTime;
    private bool isArmed;

    private bool isSetup;
    private bool isPoolGrenade;

    private Rigidbody rbGrenade;
    private CapsuleCollider collGrenade;

    private void Awake()
    {
        rbGrenade = gameObject.GetComponent<Rigidbody>();
        if(rbGrenade == null)
        {
            Debug.LogError("GrenadeController: No Rigidbody found on the gameObject.");
            return;
        }
        rbGrenade.drag = 0;
        rbGrenade.angularDrag = 0;

        // Kinematic until launch, so the grenade does not fall before it is fired.
        rbGrenade.isKinematic = true;

        collGrenade = gameObject.GetComponent<CapsuleCollider>();
        if (rbGrenade == null)
        {
            Debug.LogError("GrenadeController: No CapsuleCollider found on the gameObject.");
            return;
        }

        collGrenade.isTrigger = true;

        if (grenadeModel != null)
        {
            grenadeModel.SetActive(false);
        }

        gameObject.tag = objectTag;
        Transform[] allChildTransforms = gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform t in allChildTransforms)
        {
            t.tag = objectTag;
        }
    }

    private void Update()
    {
        if(!isSetup)
        {
            return;
        }

        // Both timers advance only during flight and before an explosion, so a stopped grenade
        // keeps its last values.
        if (currentlyActive && !explosionTriggered)
        {
            lifeTimeLeft -= Time.deltaTime;

            if (!isArmed)
            {
                armTime += Time.deltaTime;

                if(armTime >= timeTillArmed)
                {
                    isArmed = true;
                }
            }

            // A timeout always uses the area version. When useAOEDamage is false, that version
            // spawns the effect but deals no damage.
            if(lifeTimeLeft <= 0)
            {
                fnc_explodeGrenade();
            }
        }
    }
    private void FixedUpdate()
    {
        if (!isSetup)
        {
            return;
        }

        if (currentlyActive && !explosionTriggered)
        {
            // A zero velocity normalizes to zero, and this guard keeps forward from being set to a
            // zero vector.
            if (rbGrenade.velocity.normalized != Vector3.zero)
            {
                transform.forward = rbGrenade.velocity.normalized;
            }
        }
    }

    /// <summary>
    /// On first activation Awake and OnEnable run before setup, so this start does nothing until
    /// fnc_setupGrenade has set isSetup.
    /// </summary>
    private void OnEnable()
    {
        fnc_startGrenade();
    }
    /// <summary>
    /// fnc_stopGrenade deactivates the object, which calls OnDisable and runs the stop a second
    /// time.
    /// </summary>
    private void OnDisable()
    {
        fnc_stopGrenade();
    }

    private void OnTriggerEnter(Collider coll)
    {
        // Contacts before arming are dropped, which keeps the grenade from exploding on objects
        // near the spawn point.
        if (currentlyActive && !explosionTriggered && isArmed)
        {
            var hitTag = coll.tag;

            if (tagsToIgnoreOnCollision.Length > 0)
            {
                for (int t = 0; t < tagsToIgnoreOnCollision.Length; t++)
                {
                    if (string.Equals(tagsToIgnoreOnCollision[t], hitTag))
                    {
                        return;
                    }
                }
            }


            if (tagsToExplodeOnCollision.Length > 0)
            {
                for (int t = 0; t < tagsToExplodeOnCollision.Length; t++)
                {
                    if (string.Equals(tagsToExplodeOnCollision[t], hitTag))
                    {
                        // With area damage every collider in the radius is hurt; otherwise only
                        // the touched object takes full damage.
                        if(useAOEDamage)
                        {
                            fnc_explodeGrenade();
                        }
                        else
                        {
                            fnc_explodeGrenade(coll.gameObject);
                        }
                        return;
                    }
                }
            }
        }
    }

    public void fnc_setupGrenade(bool inIsPoolGrenade, Transform inGrenadeSpawn)
    {
        if(!isSetup)
        {
            isPoolGrenade = inIsPoolGrenade;

            transformGrenadeSpawn = inGrenadeSpawn;

            isSetup = true;

            // Pooled grenades wait for OnEnable to launch.
            if(!isPoolGrenade)
            {
                fnc_startGrenade();
            }
        }
    }
    private void fnc_startGrenade()
    {
        if(isSetup)
        {
            lifeTimeLeft = grenadeLifeTime;

            armTime = 0;
            isArmed = false;

            currentlyActive = true;
            explosionTriggered = false;

            if(grenadeModel != null)
            {
                grenadeModel.SetActive(true);
            }

            // Position and rotation are set before the impulse, because the launch direction is
            // read from transform.forward.
            gameObject.transform.position = transformGrenadeSpawn.position;
            gameObject.transform.rotation = transformGrenadeSpawn.rotation;

            // A kinematic body ignores AddForce, so the body is made non-kinematic before the
            // impulse.
            rbGrenade.isKinematic = false;
            rbGrenade.AddForce(transform.forward * launchImpulseForce, ForceMode.Impulse);
        }
    }
    private void fnc_stopGrenade()
    {
        if(isSetup)
        {
            currentlyActive = false;
            if(grenadeModel != null)
            {
                grenadeModel.SetActive(false);
            }
            rbGrenade.isKinematic = true;
            rbGrenade.velocity = Vector3.zero;
            gameObject.SetActive(false);
        }
    }

    private void fnc_explodeGrenade(GameObject inHitGo)
    {
        if(isSetup && currentlyActive)
        {
            explosionTriggered = true;

            if(explosionEffectPrefab != null)
            {
                Instantiate(explosionEffectPrefab, transform.position, transform.rotation);
            }

            // The touched object takes full maxExplosionDamage, with no distance falloff.
            if(inHitGo.GetComponent<TargetDamageBehaviour>() != null)
            {
                inHitGo.GetComponent<TargetDamageBehaviour>().fnc_addDamage(maxExplosionDamage);
            }

            fnc_stopGrenade();

            if(!isPoolGrenade)
            {
                Destroy(gameObject);
            }
            fnc_stopGrenade();
        }
    }

    private void fnc_explodeGrenade()
    {
        if(isSetup && currentlyActive)
        {
            explosionTriggered = true;

            if (explosionEffectPrefab != null)
            {
                Instantiate(explosionEffectPrefab, transform.position, transform.rotation);
            }

            if(useAOEDamage)
            {
                Collider[] hitColls = Physics.OverlapSphere(transform.position, explosionRadius);

                // Damage falls off linearly with centre distance: with radius 200 and a collider
                // 50 away, 200 · (150 / 200) = 150.
                foreach(Collider coll in hitColls)
                {
                    if (coll.GetComponent<TargetDamageBehaviour>() != null)
                    {
                        if(useAOEMultiplicator)
                        {
                            var dist = Vector3.Distance(coll.transform.position, transform.position);
                            coll.GetComponent<TargetDamageBehaviour>().fnc_addDamage(maxExplosionDamage * ((explosionRadius - dist) / explosionRadius));
                        }
                        else
                        {
                            coll.GetComponent<TargetDamageBehaviour>().fnc_addDamage(maxExplosionDamage);
                        }
                    }
                }
            }

            if (!isPoolGrenade)
            {
                Destroy(gameObject);
            }
            fnc_stopGrenade();
        }
    }
}
