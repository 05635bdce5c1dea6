/*
 * Makes the start button clickable again whenever this popup object is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnlyForErrorPopup : MonoBehaviour
{
    public GameObject startButton;

    private void OnDisable()
    {
        startButton.GetComponent<Button>().interactable = true;
    }
}
