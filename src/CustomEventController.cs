/*
 * Deactivates whatever UI object the EventSystem currently has selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CustomEventController : MonoBehaviour
{
    public void ClickToDisable()
    {
        EventSystem.current.currentSelectedGameObject.SetActive(false);
    }
}
