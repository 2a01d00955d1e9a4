using Microsoft.MixedReality.Toolkit.Experimental.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Connects one of two input fields to the shared NonNativeKeyboard.
/// </summary>
public class KeyboardOpen : MonoBehaviour
{
    public MRTKTMPInputField tmpInputField; // Use MRTKTMPInputField
    public TMP_InputField tmpInputFieldNormal; // Regular TMP_InputField
    private TMP_InputField activeInputField;

    // This method is called when the user interacts with the input field
    public void OnClickInputField()
    {
        // Set the active input field
        if (tmpInputField != null && EventSystem.current.currentSelectedGameObject == tmpInputField.gameObject)
        {
            activeInputField = tmpInputField;
        }
        else if (tmpInputFieldNormal != null && EventSystem.current.currentSelectedGameObject == tmpInputFieldNormal.gameObject)
        {
            activeInputField = tmpInputFieldNormal;
        }

        // Ensure an active input field is found
        if (activeInputField == null)
        {
            return;
        }

        // Open the NonNativeKeyboard
        NonNativeKeyboard.Instance.PresentKeyboard(activeInputField.text);

        // Register keyboard events
        CleanupKeyboardEvents();
        NonNativeKeyboard.Instance.OnTextUpdated += OnKeyboardTextUpdated;
        NonNativeKeyboard.Instance.OnTextSubmitted += OnKeyboardTextSubmitted;
        NonNativeKeyboard.Instance.OnClosed += OnKeyboardClosed;
    }

    // Update the active field in real-time
    private void OnKeyboardTextUpdated(string updatedText)
    {
        if (activeInputField != null)
        {
            // Each update replaces the whole text of the field.
            activeInputField.text = updatedText;
        }
    }

    // Finalize input when the user submits
    private void OnKeyboardTextSubmitted(object sender, System.EventArgs e)
    {
        if (activeInputField != null)
        {
            // Reads the keyboard's own field on submit rather than the last update.
            activeInputField.text = NonNativeKeyboard.Instance.InputField.text;
        }
        // After submit or close, the field gets no more keyboard text until it is clicked again.
        CleanupKeyboardEvents();
    }

    // Handle keyboard close event
    private void OnKeyboardClosed(object sender, System.EventArgs e)
    {
        // Unregister events when the keyboard is closed
        CleanupKeyboardEvents();
    }

    // Unregister keyboard events to avoid double registration
    private void CleanupKeyboardEvents()
    {
        // Requires NonNativeKeyboard.Instance to exist.
        NonNativeKeyboard.Instance.OnTextUpdated -= OnKeyboardTextUpdated;
        NonNativeKeyboard.Instance.OnTextSubmitted -= OnKeyboardTextSubmitted;
        NonNativeKeyboard.Instance.OnClosed -= OnKeyboardClosed;
    }
}
