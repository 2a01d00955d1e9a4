using UnityEngine;
using TMPro;

/// <summary>
/// Speaks the current text of textMesh when the MRTK Interactable on the same object is clicked.
/// </summary>
public class ButtonTextToSpeech : MonoBehaviour
{
    public TMP_Text textMesh;
    private ChatGPTTextToSpeech textToSpeech;

    void Start()
    {

        textToSpeech = GetComponent<ChatGPTTextToSpeech>();
        if (textToSpeech == null)
        {
            Debug.LogError("ChatGPTTextToSpeech component is missing from the GameObject.");
        }

        // Add event listener for button press
        var interactable = GetComponent<Microsoft.MixedReality.Toolkit.UI.Interactable>();

        if (interactable == null)
        {
            Debug.LogError("Interactable component is missing from the GameObject.");
        }
        else
        {
            interactable.OnClick.AddListener(OnButtonPressed);
        }

        if (textMesh == null)
        {
            Debug.LogError("textMesh is not assigned. Please assign a TMP_Text component.");
        }
    }

    void OnButtonPressed()
    {
        // Missing pieces are logged at Start, and a press then does nothing.
        if (textMesh != null && textToSpeech != null)
        {
            // The text is read at press time, so label changes made after Start are still spoken.
            string textOutput = textMesh.text;
            StartCoroutine(textToSpeech.SpeakGPTResponse(textOutput));
        }
    }

}
