/*
 * Listens for MRTK speech keywords while the component is enabled and, on the keyword ask, calls
 * Ask on the assigned ChatGptSystem, logging a warning when none is assigned. Registration in
 * OnEnable is undone in OnDisable, so a disabled component receives no keywords.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using UnityEngine;

public class VoiceCommandHandler : MonoBehaviour, IMixedRealitySpeechHandler
{
    [Header("GPT System")]
    public ChatGptSystem gptSystem; // ChatGptSystem sınıfının referansı

    private void OnEnable()
    {
        CoreServices.InputSystem?.RegisterHandler<IMixedRealitySpeechHandler>(this);
    }

    private void OnDisable()
    {
        CoreServices.InputSystem?.UnregisterHandler<IMixedRealitySpeechHandler>(this);
    }

    public void OnSpeechKeywordRecognized(SpeechEventData eventData)
    {
        // Compared in lower case, so Ask or ASK match too; every other keyword is ignored.
        if (eventData.Command.Keyword.ToLower() == "ask")
        {
            Debug.Log("Ask komutu algılandı!");

            if (gptSystem != null)
            {
                gptSystem.Ask(); // GPT'yi tetikleyen metot
            }
            else
            {
                Debug.LogWarning("Script bulunamadı!");
            }
        }
    }
}
