/*
 * Drives three coloured indicators and an error text for Photon Voice: one shows whether this
 * client transmits, one whether it both transmits and has a speaker, and one whether Photon is
 * connected and ready. Awake checks references in turn and stops at the first missing one; only
 * when all pass does it start a one-time microphone permission check and register for Photon
 * events, which are appended to the error text. Update returns early unless the renderers and
 * shader were set, recolours the indicators each frame, then writes the first problem it finds.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;
using Photon.Voice.PUN;
using TMPro;
using Photon.Realtime;
using ExitGames.Client.Photon;

public class VoiceManager : MonoBehaviour, IOnEventCallback
{
    public PhotonVoiceView photonVoiceView;
    public GameObject targetObject;
    public GameObject transmissionTargetObject;
    public GameObject photonVoiceNetworkStatusObject;

    public TextMeshPro errorText; // TextMeshPro text object for error display
    public TextMeshPro NetworkerrorText; // TextMeshPro text object for error display
    private Renderer targetRenderer;
    private Renderer transmissionTargetRenderer;
    private Renderer photonVoiceNetworkStatusRenderer;
    private Shader shader;
    private Color redColor = Color.red;
    private Color greenColor = Color.green;
    private Color yellowColor = Color.yellow;
    private Color purpleColor = new Color(0.5f, 0f, 0.5f); // Dark purple
    private Color blueColor = Color.blue;
    private Color pinkColor = new Color(1f, 0f, 1f); // Pink

   
    private void Awake()
    {
        // Each check returns early, so a missing reference leaves later fields null and Update
        // then skips all its work.
        if (photonVoiceView == null)
        {
            UpdateErrorText("PhotonVoiceView bileşeni atanmamış.");
            return;
        }
        photonVoiceNetworkStatusRenderer = photonVoiceNetworkStatusObject.GetComponent<Renderer>();
        if (photonVoiceNetworkStatusRenderer == null)
        {
            UpdateErrorText("PhotonVoiceNetwork status Renderer bileşeni bulunamadı!");
            return;
        }

        if (targetObject == null || transmissionTargetObject == null)
        {
            UpdateErrorText("Hedef GameObject atanmamış.");
            return;
        }

        targetRenderer = targetObject.GetComponent<Renderer>();
        transmissionTargetRenderer = transmissionTargetObject.GetComponent<Renderer>();
        if (targetRenderer == null || transmissionTargetRenderer == null)
        {
            UpdateErrorText("Renderer bileşeni bulunamadı!");
            return;
        }

        // Standard Shader'ı tanımlıyoruz
        shader = Shader.Find("Standard");
        if (shader == null)
        {
            UpdateErrorText("Standard Shader bulunamadı!");
            return;
        }

        // Both this coroutine and the callback registration below are skipped by any early return
        // above, while OnDestroy removes the callback target regardless.
        StartCoroutine(CheckDeviceStatus());
        // Photon odasındaki tüm ses kanallarını dinle
        PhotonNetwork.AddCallbackTarget(this);
    }

    void OnDestroy()
    {
        // Called when the GameObject is destroyed.
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    public void OnEvent(EventData photonEvent)
    {
        // Every received event is appended in full, so the text grows until Update writes a new
        // message over it.
        UpdateErrorText(errorText.text + "\nPhoton Voice Debug Return: " + photonEvent.ToStringFull());
    }

    /// <summary>
    /// Waits for the permission prompt, then reports the first listed microphone or its absence; it
    /// runs once.
    /// </summary>
    private IEnumerator CheckDeviceStatus()
    {
        // Kullanıcıdan mikrofon izni isteyin
        yield return Application.RequestUserAuthorization(UserAuthorization.Microphone);
        if (Application.HasUserAuthorization(UserAuthorization.Microphone))
        {
            // Mevcut mikrofon cihazlarını kontrol et
            string[] devices = Microphone.devices;
            if (devices.Length > 0)
            {
                UpdateErrorText("Mikrofon bulundu: " + devices[0]);
            }
            else
            {
                UpdateErrorText("Mikrofon bulunamadı!");
            }
        }
        else
        {
            UpdateErrorText("Mikrofon erişim izni verilmedi!");
        }
    }

    private void Update()
    {
        if (
            photonVoiceView == null ||
            targetRenderer == null ||
            transmissionTargetRenderer == null ||
            shader == null
           )
        {
            return;
        }

        // A missing recorder counts as not transmitting here; it is reported as an error further
        // down.
        var voiceInUse = photonVoiceView.RecorderInUse != null ? photonVoiceView.RecorderInUse.IsCurrentlyTransmitting : false;
        var speakerInUse = photonVoiceView.SpeakerInUse != null;

        // Ses iletimi success and hedef success mor
        if (voiceInUse && speakerInUse)
        {
            UpdateMaterialColor(targetRenderer, purpleColor);
        }
        else
        {
            UpdateMaterialColor(targetRenderer, yellowColor);
        }

        // Ses iletiliyorsa kýrmýzý, iletilmiyorsa yeþil
        if (voiceInUse)
        {
            UpdateMaterialColor(transmissionTargetRenderer, redColor);
        }
        else
        {
            UpdateMaterialColor(transmissionTargetRenderer, greenColor);
        }

        // PhotonVoiceNetwork status success and is recieving voice check
        if (PhotonNetwork.IsConnectedAndReady)
        {
            UpdateMaterialColor(photonVoiceNetworkStatusRenderer, pinkColor);
        }
        else
        {

            UpdateMaterialColor(photonVoiceNetworkStatusRenderer, blueColor);

            // Checked in order: not in a room first, then not connected, otherwise an unknown
            // error.
            if (!PhotonNetwork.InRoom)
            {
                UpdateErrorText("PhotonNetwork odaya bağlı değil!");
            }
            else if (!PhotonNetwork.IsConnected)
            {
                UpdateErrorText("PhotonNetwork bağlı değil!");
            }
            else
            {
                UpdateErrorText("Bilinmeyen bağlantı hatası!");
            }
        }

        // From here each failed check writes its message and ends the frame, so later checks run
        // only when earlier ones pass; a transmitting recorder with a playing speaker leaves the
        // text unchanged.
        if (photonVoiceView.RecorderInUse == null)
        {
            UpdateErrorText("Recorder bileşeni başlatılamadı.");
            return;
        }
        if (!photonVoiceView.RecorderInUse.IsCurrentlyTransmitting)
        {
            // Stays empty when no microphone is listed, so those messages start with a bare dash.
            var deviceName = "";
            if (Microphone.devices.Length > 0)
            {
                deviceName = Microphone.devices[0];
            }
            // Missing permission is reported before a missing device.
            if (!Application.HasUserAuthorization(UserAuthorization.Microphone))
            {
                UpdateErrorText(deviceName + " - Mikrofon erişim izni verilmedi!");
                return;
            }
            else
            {

                if (Microphone.devices.Length <= 0)
                {
                    UpdateErrorText(deviceName + " - Mikrofon bulunamadı!");
                    return;
                }
            }

            // Reached when permission and a device both exist but the recorder is still not
            // transmitting.
            UpdateErrorText(deviceName + " - Recorder şu anda ses iletimi yapmıyor.");
            return;
        }

        if (photonVoiceView.SpeakerInUse == null)
        {
            UpdateErrorText("Speaker bileşeni başlatılamadı.");
            return;
        }
        if (!photonVoiceView.SpeakerInUse.IsPlaying)
        {
            UpdateErrorText("Speaker şu anda ses oynatmıyor.");
            return;
        }


    }

    private void UpdateMaterialColor(Renderer renderer, Color color)
    {
        // The renderer's own material copy, made on the first call, is recoloured on each call.
        Material newMaterial = renderer.material;
        // Setting the shader on every call keeps the material on Standard whatever it had before.
        newMaterial.shader = shader;
        newMaterial.color = color;
    }

    private void UpdateErrorText(string text)
    {
        // Without an errorText every message is silently dropped.
        if (errorText != null)
        {
            errorText.text = text;
        }
    }
}
