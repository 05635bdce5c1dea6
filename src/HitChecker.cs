using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Handles all functionality having to do with valid hits from the turret inside the scene.
/// </summary>
public class HitChecker : MonoBehaviour
{
    // stores the hit position
    private Vector3 _hitPosition = Vector3.zero;

    [SerializeField]
    [Tooltip("Set the tags on which a hit can get triggered")]
    private string[] tagsToTriggerHit = new string[] { "Target", "Ground", "Enemy", "Environment" };

    // the object that has been hit, changes everytime a fresh calculation has been made
    private GameObject _hitGameObject;

    // stores how far away the hit is, overwrites it if a closer one is found
    private float distanceToHit;

    // stores the distance of the current ray to forward calculated hit that is being checked
    private float distanceToLastHit;

    // stores if a valid gameObject with a valid tag was found
    private bool validObjectFound = false;

    // stores the pointDistance to have to calculate it only once per call
    private float pointDistance;

    // ray calculation values, reused on every call
    private Vector3 heading = Vector3.zero;
    private Vector3 direction = Vector3.zero;
    private Vector3 forwardDirection = Vector3.zero;
    private string tagToCompareTo = string.Empty;

    /// <summary>
    /// Holds the gameObject for the target that has been hit, useful for for example accessing a targetFromHealth to update it.
    /// </summary>
    public GameObject hitGameObject { get => _hitGameObject; private set => _hitGameObject = value; }

    /// <summary>
    /// Holds the hit position of the gameObject.
    /// </summary>
    public Vector3 hitPosition { get => _hitPosition; private set => _hitPosition = value; }

    /// <summary>
    /// Takes in all necessary input to check for a valid hit for a small distance between two points in space, this can be used feed in
    /// a story board projectile arc to calculate the upcoming collider hit from this point into the arc.
    /// </summary>
    /// <param name="inCurrentPos">The current position of this arc.</param>
    /// <param name="inNextPos">The next position of the arc.</param>
    /// <param name="inTurretAngles">Angles passed in since the Vector3 target only contains x and y coordinates of the arc.</param>
    /// <returns>True, if a collider with one of the listed tags was hit.</returns>
    public bool fnc_checkForValidHitRay( Vector3 inCurrentPos, Vector3 inNextPos, Vector3 inTurretAngles)
    {
        validObjectFound = false;

        // Both points are in arc space. The segment's direction is rotated by the turret angles
        // into world space, while the ray starts from the unrotated current position.
        heading = inNextPos - inCurrentPos;
        pointDistance = heading.magnitude;
        distanceToHit = pointDistance;
        distanceToLastHit = 0;
        // Two identical points make pointDistance zero, and the direction then becomes NaN.
        direction = heading / pointDistance;
        forwardDirection = Quaternion.Euler(inTurretAngles) * direction;
        tagToCompareTo = string.Empty;

        RaycastHit[] hits;
 
        // Casts the ray and get all collisions
        hits = Physics.RaycastAll(inCurrentPos, forwardDirection, pointDistance);

        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                // loop over all tags to find a hit
                tagToCompareTo = hits[i].collider.tag;

                for (int j = 0; j < tagsToTriggerHit.Length; j++)
                {
                    // Tags are compared with ordinal, case-sensitive equality.
                    if (string.Equals(tagToCompareTo, tagsToTriggerHit[j]))
                    {
                        // get the distance of the hit
                        distanceToLastHit = Vector3.Distance(inCurrentPos, hits[i].point);

                        // only store if it is closer than the one before
                        if (distanceToLastHit < distanceToHit)
                        {
                            distanceToHit = distanceToLastHit;
                            hitGameObject = hits[i].collider.gameObject;
                            hitPosition = hits[i].point;
                            validObjectFound = true;
                        }                    
                    }
                }
            }
        }
     
        // reset in case there isnt a listed tag on the target object, or an object at all
        if(!validObjectFound)
        {
            // A miss clears the previous result, so callers never see an old hit.
            hitGameObject = null;
            hitPosition = Vector3.zero;
        }

        return validObjectFound;
    }
}
