using UnityEngine;

/// <summary>
/// Placed on the same gameobject as the grenadeturretcontroller, triggers the animation used when firing a grenade.
/// </summary>
public class TurretBarrelAnimationTrigger : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Set the string of the animation clip for the barrel animation trigger")]
    private string triggerAnimBarrelMotion = "fireShot";

    [SerializeField]
    [Tooltip("Set the animator that needs to be triggered here")]
    private Animator animBarrelMotion;

    private void Awake()
    {
        if(animBarrelMotion == null)
        {
            Debug.LogError("TurretBarrelAnimationTrigger: No animator for the barrelMotion animation was set in the inspector.");
            return;
        }
    }

    /// <summary>
    /// Meant to be hooked to the turret's OnFiredGrenade event. It does nothing when no Animator is
    /// assigned.
    /// </summary>
    public void fnc_playFireGrenadeAnim()
    {
        if(animBarrelMotion != null)
        {
            // The trigger name must match a Trigger parameter in the Animator, not a clip name.
            animBarrelMotion.SetTrigger(triggerAnimBarrelMotion);
        }
    }
}
