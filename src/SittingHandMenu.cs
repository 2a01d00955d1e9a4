using UnityEngine;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using Photon.Voice.PUN;

public class SittingHandMenu : MonoBehaviour
{
    [SerializeField] private Interactable closePipButton;
    [SerializeField] private Interactable requestToSpeakButton;
    /// <summary>
    /// The VoiceController whose PhotonView belongs to this client; looked up again at a request
    /// while none is found.
    /// </summary>
    private VoiceController localVoiceController; // Sadece local oyuncu 

    private void Start()
    {
        // Butonlara fonksiyon atanması
        closePipButton.OnClick.AddListener(OnClosePipClicked);
        requestToSpeakButton.OnClick.AddListener(OnRequestToSpeakClicked);

        FindLocalVoiceController();
    }

    private void FindLocalVoiceController()
    {
        // VoiceController bulunur
        VoiceController[] allControllers = FindObjectsOfType<VoiceController>();

        // Picks the first controller owned by this client.
        foreach (VoiceController vc in allControllers)
        {
            PhotonView pv = vc.GetComponent<PhotonView>();
            if (pv != null && pv.IsMine)
            {
                localVoiceController = vc;
                break;
            }
        }

        if (localVoiceController == null)
        {
            Debug.LogError("Local VoiceController bulunamadı!");
        }
    }

    private void OnClosePipClicked()
    {
        ClosePip();
    }


    private void ClosePip()
    {
        // Calls the Android toggle on the PIPManager singleton; this needs PIPManager.instance to
        // be set by then.
        PIPManager.instance.TogglePIPAndroid();
    }

	private void OnRequestToSpeakClicked()
	{
        if (localVoiceController == null)
        {
            FindLocalVoiceController();
        }

        if (localVoiceController != null)
        {
            // Speech requests go only through this client's own controller, never another
            // player's.
            localVoiceController.RequestSpeech();
        }
        else
        {
            Debug.LogWarning("RequestToSpeak: Local VoiceController atanamadı.");
        }
    }

}
