    using UnityEngine;
    using Photon.Pun;
    using UnityEngine.SceneManagement;
    using System.Linq;

    /// <summary>
    /// The first instance is kept and later ones destroy themselves. A non-master client asks the
    /// master for its scene name, and the reply goes only to the asking player.
    /// </summary>
    public class SceneSyncManager : MonoBehaviourPunCallbacks
{
    public static SceneSyncManager instance;

    PhotonView pv;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    private void Start()
    {
        // pv is set in Start, so LoadLevelOfMasterClient must not run before Start.
        pv = GetComponent<PhotonView>();
    }

    public void LoadLevelOfMasterClient()
    {
        
        // Eğer master client değilsek, sene adını master client'dan istemek için RPC gönder
        //Kurulmuş bağlantıda yeni oyuncu geldiyse bu çalışır
        Debug.Log($"Requesting Scene name from master. IsInRoom: {PhotonNetwork.InRoom}");
        if (!PhotonNetwork.IsMasterClient && PhotonNetwork.IsConnected)
        {
            Debug.Log("Eligible");
            // İlk önce: Master client'a "sahnemizi bilmiyorum, bana söyler misin?" RPC'si gönderiyoruz
            pv.RPC("RPC_RequestSceneNameFromMaster", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber);
        }
        else
        {
            Debug.Log("Eligibn't");
        }
    }

    [PunRPC]
    void RPC_RequestSceneNameFromMaster(int requesterActorNumber)
    {
        Debug.Log("Client requested scene name");

        // Master client, aktif sahnenin adını alır ve geri RPC olarak gönderir
        string levelName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        GetComponent<PhotonView>().RPC("RPC_LoadLevel", PhotonNetwork.CurrentRoom.GetPlayer(requesterActorNumber), levelName);
    }

    [PunRPC]
    void RPC_LoadLevel(string sceneName)
    {
        // Eğer zaten bu sahnede değilsek, yükle
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != sceneName)
        {
            PhotonNetwork.LoadLevel(sceneName);
        }
        else
        {
            Debug.Log("Scene '" + sceneName + "' is already loaded.");
        }
    }
}
