/*
 * Maps keyboard input each frame onto one GrenadeTurretController: the horizontal and vertical
 * axes aim the tower and barrel, fire and reload buttons trigger the turret, three keys request
 * recentering, and T toggles the arc markers.
 */
using UnityEngine;


public class KeyInputController : MonoBehaviour
{

    [SerializeField, Tooltip("Set the turretController here")]
    private GrenadeTurretController turretCntrl;


    private void Awake()
    {
        if (turretCntrl == null)
        {
            Debug.LogError("InputController: Please set the turretController which you want to control in the inspector.");
            return;
        }
    }


    private void Update()
    {
        // Aiming is only called while an axis is non-zero, and the axis value is passed through as
        // the direction and strength.
        if(Input.GetAxis("Horizontal") > 0 || Input.GetAxis("Horizontal") < 0)
        {
            turretCntrl.fnc_rotateTower(Input.GetAxis("Horizontal"));
        }

        if (Input.GetAxis("Vertical") > 0 || Input.GetAxis("Vertical") < 0)
        {
            turretCntrl.fnc_rotateBarrel(Input.GetAxis("Vertical"));
        }

        if(Input.GetButtonDown("Fire1"))
        {
            turretCntrl.fnc_fireGrenade();
        }

        if(Input.GetKeyDown(KeyCode.R))
        {
            // Reload always passes 5.
            turretCntrl.fnc_reloadGrenades(5);
        }

        if(Input.GetButtonDown("Jump"))
        {
            // Jump passes true for both recenter flags, while Q and E each pass true for one flag
            // only.
            turretCntrl.fnc_recenterTurret(true, true);
        }

        if(Input.GetKeyDown(KeyCode.Q))
        {
            turretCntrl.fnc_recenterTurret(true, false);
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            turretCntrl.fnc_recenterTurret(false, true);
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            // The toggle reads the current flag back. Without display objects the calculator never
            // changes it, so T then always sends false.
            if(!turretCntrl.arcDisplayCalculator.showDebugObjects)
            {
                turretCntrl.arcDisplayCalculator.fnc_setDisplayStatus(true);
            }
            else
            {
                turretCntrl.arcDisplayCalculator.fnc_setDisplayStatus(false);
            }
        }
    }
}
