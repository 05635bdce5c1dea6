/*
 * Maps input onto a tank: the mouse axes and keypad aim the turret, buttons fire, reload, recenter
 * and toggle the arc markers, and the keyboard's vertical and horizontal axes drive a TankMover.
 * Turret calls are made only when input is present. The mover is fed every frame, so releasing the
 * keys sets its stored inputs back to zero.
 */
using UnityEngine;


public class TankInputController : MonoBehaviour
{
    [SerializeField, Tooltip("Set the turretController here")]
    private GrenadeTurretController turretCntrl;

    [SerializeField, Tooltip("Set the tankMover component here")]
    private TankMover tankMover;


    private void Awake()
    {
        if (turretCntrl == null)
        {
            Debug.LogError("TankInputController: Please set the turretController which you want to control in the inspector.");
            return;
        }
        if (tankMover == null)
        {
            Debug.LogError("TankInputController: Please set the tankMover which controlls the tank movement here");
            return;
        }
    }


    private void Update()
    {
        // Mouse deltas replace the keyboard axes for aiming here, because the keyboard axes drive
        // the hull.
        if (Input.GetAxis("Mouse X") > 0 || Input.GetAxis("Mouse X") < 0)
        {
            turretCntrl.fnc_rotateTower(Input.GetAxis("Mouse X"));
        }

        if (Input.GetAxis("Mouse Y") > 0 || Input.GetAxis("Mouse Y") < 0)
        {
            turretCntrl.fnc_rotateBarrel(Input.GetAxis("Mouse Y"));
        }

        if (Input.GetButtonDown("Fire1"))
        {
            turretCntrl.fnc_fireGrenade();
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            turretCntrl.fnc_reloadGrenades(5);
        }

        if (Input.GetButtonDown("Jump"))
        {
            turretCntrl.fnc_recenterTurret(true, true);
        }

        if (Input.GetKeyDown(KeyCode.Q))
        {
            turretCntrl.fnc_recenterTurret(true, false);
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            turretCntrl.fnc_recenterTurret(false, true);
        }

        // Keypad aiming sends full-strength steps. Holding both opposing keys sends nothing, so
        // they cancel each other.
        if (Input.GetKey(KeyCode.Keypad4) && !Input.GetKey(KeyCode.Keypad6))
        {
            turretCntrl.fnc_rotateTower(-1f);
        }
        else if (!Input.GetKey(KeyCode.Keypad4) && Input.GetKey(KeyCode.Keypad6))
        {
            turretCntrl.fnc_rotateTower(1f);
        }

        if (Input.GetKey(KeyCode.Keypad8) && !Input.GetKey(KeyCode.Keypad2))
        {
            turretCntrl.fnc_rotateBarrel(1f);
        }
        else if (!Input.GetKey(KeyCode.Keypad8) && Input.GetKey(KeyCode.Keypad2))
        {
            turretCntrl.fnc_rotateBarrel(-1f);
        }

        if (Input.GetKeyDown(KeyCode.T))
        {
            if (!turretCntrl.arcDisplayCalculator.showDebugObjects)
            {
                turretCntrl.arcDisplayCalculator.fnc_setDisplayStatus(true);
            }
            else
            {
                turretCntrl.arcDisplayCalculator.fnc_setDisplayStatus(false);
            }
        }

        // Called even with zero input, so the mover's stored speed and rotation are cleared as
        // soon as the keys are released.
        tankMover.fnc_moveTank(Input.GetAxis("Vertical"));
        tankMover.fnc_rotateTank(Input.GetAxis("Horizontal"));
    }
}
