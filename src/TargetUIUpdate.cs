/*
 * Shows a target's remaining health in a UI Text. It reads TargetDamageBehaviour on the same
 * object in Awake, subscribes to its damage event in Start, and rewrites the text once at start
 * and after each damage event.
 */
using UnityEngine;
using UnityEngine.UI;


public class TargetUIUpdate : MonoBehaviour
{
    [SerializeField, Tooltip("Set the textField for the updated health value")]
    private Text txtCurrentHealth;

    private TargetDamageBehaviour targetDamage;


    private void Awake()
    {
        if (txtCurrentHealth == null)
        {
            Debug.LogError("TargetUIUpdate: No textField for the currentHealth was set.");
            return;
        }

        targetDamage = gameObject.GetComponent<TargetDamageBehaviour>();
        if (targetDamage == null)
        {
            Debug.LogError("TargetUIUpdate: No targetDamageBehaviour was found on the gameObject.");
            return;
        }
    }


    private void Start()
    {
        if(targetDamage != null)
        {
            // Subscribing in Start runs after every Awake, so the damage component has already
            // been fetched.
            targetDamage.OnAddedDamage.AddListener(evt_addedDamage);
        }

        fnc_displayHealth();
    }


    private void fnc_displayHealth()
    {
        // Either reference can be missing after Awake logged an error, and then the text is left
        // untouched.
        if(txtCurrentHealth != null && targetDamage != null)
        {
            txtCurrentHealth.text = gameObject.name + " has " + targetDamage.currentHealth.ToString() + " health points left.";
        }
    }
    private void evt_addedDamage()
    {
        fnc_displayHealth();
    }
}
