using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Works on a target gameObject, which allows and deals 'damage' to the gameObject and destroys it when the health
/// is at or below zero.
/// </summary>
public class TargetDamageBehaviour : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Set the maxiumum health of this object")]
    private float maxHealth = 400;

    [SerializeField]
    [Tooltip("Set a particle prefab for an explosion if you want to use it")]
    private GameObject explosionEffect;


    // private variables
    private float _currentHealth;
    private bool isDestroyed;

    // add events
    public UnityEvent OnAddedDamage = new UnityEvent();
    public UnityEvent OnDestroyedObject = new UnityEvent();

    /// <summary>
    /// Holds the current health of the target, can only be changed via 'fnc_addDamage'.
    /// </summary>
    public float currentHealth { get => _currentHealth; private set => _currentHealth = value; }

    void Awake()
    {
        currentHealth = maxHealth;
    }

    /// <summary>
    /// Reduce the health of the object, which will destroy the object if it goes equal to or below zero. Saves the amount
    /// being calculated as the new health.
    /// </summary>
    /// <param name="inDamage">Float amount of the damage gets taken from the health of the object</param>
    public void fnc_addDamage(float inDamage)
    {
        // Damage after destruction is ignored. Negative damage raises health with no cap at
        // maxHealth.
        if (!isDestroyed)
        {
            // reduce the health
            currentHealth -= inDamage;
            OnAddedDamage.Invoke();

            if (currentHealth <= 0)
            {
                // keep the health from going below zero
                currentHealth = 0;

                // destroy the object
                fnc_destroyObject();
                // This fires after Destroy has been called. Destroy takes effect at the end of the
                // frame, so listeners can still reach the object.
                OnDestroyedObject.Invoke();
            }
        }         
    }

    /// <summary>
    /// Destroys the gameObject once and spawns the explosion effect, if one has been set.
    /// </summary>
    private void fnc_destroyObject()
    {
        if (!isDestroyed)
        {
            isDestroyed = true;

            if (explosionEffect != null)
            {
                Instantiate(explosionEffect, transform.position, transform.rotation);
            }

            Destroy(this.gameObject);
        }
    }
}
