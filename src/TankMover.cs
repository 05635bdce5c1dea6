/*
 * Moves a Rigidbody tank from stored input. fnc_moveTank and fnc_rotateTank only record the latest
 * input, and FixedUpdate applies it on every physics step until new input replaces it.
 */
using UnityEngine;

public class TankMover : MonoBehaviour
{
    [SerializeField, Tooltip("Set the forward speed for the tank")]
    private float forwardSpeed = 20f;

    [SerializeField, Tooltip("Set the backwards speed for the tank")]
    private float backwardSpeed = 5f;

    [SerializeField, Tooltip("Set the rotation speed for the tank")]
    private float rotationSpeed = 10f;

    [SerializeField, Tooltip("Set the downForce additional to the gravity")]
    private float downForce = 100f;

    [SerializeField, Tooltip("Set the max speed")]
    private float maxSpeed = 20f;

    private Rigidbody rb;

    private Quaternion rotationSpeedInput = Quaternion.identity;
    private Vector3 rotationAngles = Vector3.zero;
    /// <summary>
    /// Impulse applied per physics step, already scaled by the forward or backward speed.
    /// </summary>
    private float movementSpeedInput;


    private void Awake()
    {
        rb = gameObject.GetComponent<Rigidbody>();
        if(rb == null)
        {
            Debug.LogError("TankMover: No rigidBody was found on the gameObject.");
            return;
        }
    }


    private void FixedUpdate()
    {
        if(movementSpeedInput != 0)
        {
            // The impulse is applied on every physics step, and the velocity is then capped at
            // maxSpeed.
            rb.AddForce(transform.forward * movementSpeedInput, ForceMode.Impulse);
            rb.velocity = Vector3.ClampMagnitude(rb.velocity, maxSpeed);
            // Downforce grows with speed: at a capped speed of 20, the downward force is 100 · 20
            // = 2000.
            rb.AddForce(-transform.up * downForce * rb.velocity.magnitude);
        }

        // Always applied; with no input this is the identity rotation.
        rb.MoveRotation(rb.rotation * rotationSpeedInput);
    }

    public void fnc_moveTank(float inInputValue)
    {
        if (inInputValue > 0)
        {
            // Example: input 0.5 forward gives 0.5 · 20 = 10 per step, and input -1 backward gives
            // -1 · 5 = -5.
            movementSpeedInput = inInputValue * forwardSpeed;
        }
        else if (inInputValue < 0)
        {
            movementSpeedInput = inInputValue * backwardSpeed;
        }
        else
        {
            movementSpeedInput = 0;
        }
    }

    public void fnc_rotateTank(float inInputValue)
    {
        if (inInputValue != 0)
        {
            // The delta is applied per FixedUpdate, so it is scaled by the fixed step, not by
            // Update's deltaTime.
            rotationAngles = new Vector3(0f, inInputValue * rotationSpeed * Time.fixedDeltaTime, 0f);
            rotationSpeedInput = Quaternion.Euler(rotationAngles);
        }
        else
        {
            rotationSpeedInput = Quaternion.identity;
        }
    }
}
