/*
 * Controls one avatar's voice. RPCs flip the mute state of the avatar's AudioSource on every
 * client, show a speech-request icon, and hide the icon again once the request is accepted. In the
 * scene named "Lansman", each non-master client toggles its own avatar's mute once at start.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

public class VoiceController : MonoBehaviourPunCallbacks
{
    private PhotonView photonViewOfAvatar;

    private AudioSource AudioSource;


    public GameObject requestIcon;

    void Start()
    {
        photonViewOfAvatar = transform.GetComponent<PhotonView>();

        // In every other scene the start-up toggle is skipped.
        if (SceneManager.GetActiveScene().name != "Lansman") return;
        if (!PhotonNetwork.IsMasterClient && photonViewOfAvatar.IsMine)
        {
          photonViewOfAvatar.RPC("ToggleMute", RpcTarget.All);
     
        }
        
        
    }

    // Update is called once per frame
    void Update()
    {
        // Only the avatar's owner can raise the request icon with K, and it is then shown on all
        // clients.
        if (photonViewOfAvatar.IsMine && Input.GetKeyDown(KeyCode.K))
        {
            photonViewOfAvatar.RPC("RequestSpeechRpc", RpcTarget.All);

        }
    }

    public void OnToggle()
    {
        photonViewOfAvatar.RPC("ToggleMute", RpcTarget.All);
    }

    public void RequestSpeech()
    {
        photonViewOfAvatar.RPC("RequestSpeechRpc", RpcTarget.All);
    }

    /// <summary>
    /// Closing the icon second hides it even when the toggle unmutes; when the toggle mutes,
    /// ToggleMute has already hidden it.
    /// </summary>
    public void AcceptSpeechRequest()
    {
        photonViewOfAvatar.RPC("ToggleMute", RpcTarget.All);
        photonViewOfAvatar.RPC("IconClose", RpcTarget.All);

    }



    [PunRPC]
    void RequestSpeechRpc()
    {
        requestIcon.gameObject.SetActive(true);
    }

    [PunRPC]
    public void IconClose()
    {
        requestIcon.gameObject.SetActive(false);
    }

    [PunRPC]
    private void ToggleMute()
    {
        AudioSource audioSource = this.gameObject.GetComponent<AudioSource>();


        // This flips the state rather than setting it, so repeated calls alternate, and clients
        // stay in step only while each one receives the same calls.
        audioSource.mute = !audioSource.mute;

        if(audioSource.mute == true)
        {
            requestIcon.gameObject.SetActive(false);

        }

        // AvatarName is handed the new state so the avatar can show it.
        photonViewOfAvatar.gameObject.GetComponent<AvatarName>().MuteInfo(audioSource.mute);
    }
}
