/*
 * Shows a turret's ammo, predicted hit distance and flight time in three UI Text fields. Start
 * waits until the turret reports ready. It then subscribes to the fire, empty and reload events
 * and to the arc calculator's hit update, and fills every field once. After that the texts change
 * only when those events fire.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class TurretUIDetails : MonoBehaviour
{
    [SerializeField, Tooltip("Set the grenadeTurretController here")]
    private GrenadeTurretController grenadeTurretController;

    [SerializeField, Tooltip("Set the textField for the currentAmmo here")]
    private Text txtCurrentAmmo;
    [SerializeField, Tooltip("Set the textField for the current flight distance here")]
    private Text txtCurrentDistanceToTarget;
    [SerializeField, Tooltip("Set the textField for the current flight time here")]
    private Text txtCurrentFlightTime;
    private void Awake()
    {
        // Only logs; Start then stops without a turret to show.
        if (grenadeTurretController == null)
        {
            Debug.LogError("TurretUIDetails: No grenadeTurretController was set.");
            return;
        }

        if(txtCurrentAmmo == null)
        {
            Debug.LogError("TurretUIDetails: No textField for the current ammo was set.");
            return;
        }
        if(txtCurrentDistanceToTarget == null)
        {
            Debug.LogError("TurretUIDetails: No textField for the current flight distance was set.");
            return;
        }
        if (txtCurrentFlightTime == null)
        {
            Debug.LogError("TurretUIDetails: No textField for the current flight time was set.");
            return;
        }
    }

    private IEnumerator Start()
    {
        if (grenadeTurretController == null)
        {
            yield break;
        }

        // Polls every 0.1 seconds, and the listeners attach once the turret reports ready.
        while (!grenadeTurretController.isReady)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Every ammo event goes to the same handler, which rereads the counts from the turret.
        grenadeTurretController.OnFiredGrenade.AddListener(evt_updatedAmmo);
        grenadeTurretController.OnEmpty.AddListener(evt_updatedAmmo);
        grenadeTurretController.OnReloaded.AddListener(evt_updatedAmmo);
        grenadeTurretController.arcDisplayCalculator.OnUpdatedHitPosition.AddListener(evt_updatedFlightDetails);

        evt_updatedAmmo();
        evt_updatedFlightDetails();
    }


    private void evt_updatedAmmo()
    {
        // A maximum of 0 is shown as infinite ammo.
        if(grenadeTurretController.maxGrenadeAmmo == 0)
        {
            txtCurrentAmmo.text = "Current Ammo: Infinite";
        }
        else if(grenadeTurretController.remainingGrenades > 0)
        {
            txtCurrentAmmo.text = "Current Ammo: " + grenadeTurretController.remainingGrenades.ToString() + " of " + grenadeTurretController.maxGrenadeAmmo.ToString();
        }
        else
        {
            txtCurrentAmmo.text = "Current Ammo: Empty";
        }
    }
    private void evt_updatedFlightDetails()
    {
        if(grenadeTurretController.arcDisplayCalculator.projectileHasHit)
        {
            // The hit object's name is read only on a hit. The flight time shown is the start of
            // the step in which the hit was found, so its precision is one step.
            txtCurrentDistanceToTarget.text = "Distance To Hit: " + grenadeTurretController.arcDisplayCalculator.distanceToTarget.ToString() + " will hit target: " + grenadeTurretController.arcDisplayCalculator.projectileHitGameObject.name;
            txtCurrentFlightTime.text = "Flight Time: " + grenadeTurretController.arcDisplayCalculator.flightTime.ToString() + " seconds";
        }
        else
        {
            txtCurrentDistanceToTarget.text = "Distance To Hit: None - No valid target at the impact point.";
            txtCurrentFlightTime.text = "Flight Time: Can't be calculated no valid target at the impact point.";
        }
    }
}
