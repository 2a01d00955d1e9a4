/*
 * Pressing Tab moves focus between the username and password fields in either direction; with
 * focus elsewhere or nothing selected, the key does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class TabNavigation : MonoBehaviour
{
    public TMP_InputField usernameField;
    public TMP_InputField passwordField;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            GameObject currentSelected = EventSystem.current.currentSelectedGameObject;

            if (currentSelected == usernameField.gameObject)
            {
                passwordField.Select();
                // Select only highlights the field; activating it also starts text editing so
                // typing goes in at once.
                passwordField.ActivateInputField();
            }
            else if (currentSelected == passwordField.gameObject)
            {
                usernameField.Select();
                usernameField.ActivateInputField();
            }
        }
    }
}
