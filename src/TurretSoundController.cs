/*
 * Plays one of three configured clips through the AudioSource on the same GameObject, one public
 * method per clip. Awake fetches that source and logs an error for the first missing clip or
 * source it finds. Each play method checks the source and its clip for null again, so anything
 * missing only silences that call.
 */
using UnityEngine;

/// <summary>
/// Manages the sounds that need to be played for a grenade turret object.
/// </summary>
public class TurretSoundController : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Set the audioClipf for a fired grenade")]
    private AudioClip sndFireGrenade;
    [SerializeField]
    [Tooltip("Set the audioClip for an empty turret")]
    private AudioClip sndEmptyTurret;
    [SerializeField]
    [Tooltip("Set the audioClip for a reloaded turret")]
    private AudioClip sndReloadedTurret;

    /// <summary>
    /// Stays null when the GameObject has no AudioSource, and every play method then does nothing.
    /// </summary>
    private AudioSource audioSource;

    private void Awake()
    {
        // Fetched first, so the clips that are set still play when another one is missing.
        audioSource = this.gameObject.GetComponent<AudioSource>();

        // Each check returns, so Awake reports only the first missing item: the clips in order,
        // then the source.
        if(sndFireGrenade == null)
        {
            Debug.LogError("TurretSoundController: No sound for the firing of a grenade was set.");
            return;
        }

        if(sndEmptyTurret == null)
        {
            Debug.LogError("TurretSoundController: No sound for an empty turret was set.");
            return;
        }

        if(sndReloadedTurret == null)
        {
            Debug.LogError("TurretSoundController: No sound for a reloaded turret was set.");
            return;
        }

        if(audioSource == null)
        {
            Debug.LogError("TurretSoundController: No AudioSource was found on the gameObject.");
            return;
        }
    }

    public void fnc_playFireSound()
    {
        if(audioSource != null)
        {
            if(sndFireGrenade != null)
            {
                // PlayOneShot does not cut off a sound already playing, so rapid shots can
                // overlap.
                audioSource.PlayOneShot(sndFireGrenade);
            }
        } 
    }

    public void fnc_playEmptySound()
    {
        if (audioSource != null)
        {
            if (sndEmptyTurret != null)
            {
                audioSource.PlayOneShot(sndEmptyTurret);
            }
        }
    }

    public void fnc_playReloadSound()
    {
        if (audioSource != null)
        {
            if (sndReloadedTurret != null)
            {
                audioSource.PlayOneShot(sndReloadedTurret);
            }
        }
    }
}
