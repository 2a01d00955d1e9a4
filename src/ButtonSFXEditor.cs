using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Edit-time helper, run from the component menu.
/// </summary>
public class ButtonSFXEditor : MonoBehaviour
{
    public AudioSource audioSourceRef; // Assign this in Inspector or via script
    // Right click the script in Inspector and click this
    [ContextMenu("Add ButtonSFX to Children")] // Calls AddButtonSFXToChildren on script Context Menu
    void AddButtonSFXToChildren()
    {
        int componentCount = 0;

        Button[] buttons = GetComponentsInChildren<Button>(true);
        foreach (var button in buttons)
        {
            // A ButtonSFX that is already present is not added again, but it still gets
            // audioSourceRef below.
            if(button.GetComponent<ButtonSFX>() == null)
            {
                button.gameObject.AddComponent<ButtonSFX>();
                componentCount++;
            }

            // Pass AudioSource to Component to have no empty reference
            if (button.TryGetComponent<ButtonSFX>(out var sfx))
            {
                sfx.audioSource = audioSourceRef; 
            }
        }
        // Input fields get the component but no AudioSource, so theirs stays unassigned until set
        // by hand.
        TMP_InputField[] inputButtons = GetComponentsInChildren<TMP_InputField>(true);
        foreach (var inputButton in inputButtons)
        {
            if(inputButton.GetComponent<ButtonSFX>() == null)
            {
                inputButton.gameObject.AddComponent<ButtonSFX>();
                componentCount++;
            }
        }


        Debug.LogError($"Added ButtonSFX to {componentCount} button(s).");
    }
}
