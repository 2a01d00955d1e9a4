using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine;

/// <summary>
/// Plays a click sound when a Button is clicked or a TMP_InputField is selected.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class ButtonSFX : MonoBehaviour
{
    public AudioSource audioSource;

    private void Start()
    {
        StartCoroutine(AddSFX());
    }

    IEnumerator AddSFX()
    {
        // Listeners are added after a short delay, so a click in the first 0.1 s makes no sound.
        yield return new WaitForSeconds(0.1f); // Wait briefly to ensure all components are initialized

        // When this object has a Button component, we'll assign an OnClick listener
        Button button = GetComponent<Button>();
        // Or when the object has an InputField component, we'll assign an OnSelect listener
        TMP_InputField inputField = GetComponent<TMP_InputField>();

        // Check and attaching the listeners 
        if (button != null)
        {
            button.onClick.AddListener(PlayClickSound);
        }

        if (inputField != null)
        {
            // onSelect passes the field's text, which is thrown away by OnInputFieldSelected.
            inputField.onSelect.AddListener(OnInputFieldSelected);
        }

        if (button == null && inputField == null)
        {
            Debug.LogWarning("ButtonSFX: No Button or TMP_InputField found on this GameObject.", this);
        }


    }

    // This function will play a click sound when the button is clicked or the input field is selected for editing
    private void PlayClickSound()
    {
        if (audioSource != null)
        {
            audioSource.Play();
        }
        else
        {
            Debug.LogWarning("ButtonSFX: No AudioSource found to play click sound.", this);
        }
    }

    private void OnInputFieldSelected(string _)
    {
        PlayClickSound();
    }


}
