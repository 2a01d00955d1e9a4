/*
 * Keeps a networked player roster with per-player mute and kick controls, and only the master
 * client's button presses send anything. Mute state lives in a static dictionary keyed by actor
 * number. The ToggleMute and UpdateMuteStatus RPCs change it on every client, mute the matching
 * avatar's AudioSource and refresh the list. UpdatePlayerList rebuilds the rows from
 * PhotonNetwork.PlayerList, and a grid relayout follows one frame later. Room callbacks rebuild
 * the list, push stored mute values to newcomers and drop players who leave.
 */
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Microsoft.MixedReality.Toolkit.Utilities;

public class PlayerListManager : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own GameObject.
    /// </summary>
    public static PlayerListManager Instance { get; private set; }
    public GameObject playerListItemPrefab;
    public GameObject playerListContainer;

    // Mikrofonu kapatma durumlarını takip etmek için sözlük
    private static Dictionary<int, bool> playerMuteStatus = new Dictionary<int, bool>();

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // Builds the list once, two seconds after start; every later build comes from RPCs, room
        // callbacks or button presses.
        StartCoroutine(CallUpdatePlayerListAfterDelay(2.0f));
    }

    IEnumerator CallUpdatePlayerListAfterDelay(float delay)
    {
        // Belirtilen gecikme süresinden sonra coroutine içindeki kodu çalıştır
        yield return new WaitForSeconds(delay);
        UpdatePlayerList();
    }

    void Update()
    {

    }

    [PunRPC]
    private void ToggleMute(int targetActorNumber)
    {
        // Runs on every client because callers send it with RpcTarget.AllBuffered, so each client
        // flips its own AudioSource and its own copy of the flag.
        Debug.Log(targetActorNumber + " numaralı oyuncu için ses durumu tersine çevriliyor.");
        PhotonView[] playerViews = FindObjectsOfType<PhotonView>();
        foreach (var playerView in playerViews)
        {
            // A view counts only if the target actor owns it and it carries YeniGestureDetection
            // and an AudioSource. Only the first such view is changed before returning; if none is
            // found, nothing is stored or refreshed.
            if (playerView.OwnerActorNr == targetActorNumber)
            {
                AudioSource recorderAudioSource = playerView.gameObject.GetComponent<AudioSource>();
                if (playerView.gameObject.GetComponent<YeniGestureDetection>() != null && recorderAudioSource != null)
                {
                    // The stored value is read back from the AudioSource after the flip, so the
                    // dictionary always matches what the audio now does.
                    recorderAudioSource.mute = !recorderAudioSource.mute;

                    // Güncellenmiş ses durumunu sözlükte sakla
                    playerMuteStatus[targetActorNumber] = recorderAudioSource.mute;
                    playerView.gameObject.GetComponent<AvatarName>().MuteInfo(recorderAudioSource.mute);
                    Debug.Log(targetActorNumber + " numaralı oyuncu için yeni ses durumu: " + recorderAudioSource.mute);
                    UpdatePlayerList();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Every existing client receives OnPlayerEnteredRoom, so each one sends its whole dictionary
    /// to the newcomer as absolute values, one RPC per entry. An empty dictionary sends nothing,
    /// and a PhotonView must sit on this GameObject.
    /// </summary>
    private void SyncMuteStatusWithNewPlayer(Player newPlayer)
    {
        // Her bir ses durumunu yeni oyuncuya gönder
        foreach (var item in playerMuteStatus)
        {
            // Bu, yeni odaya katılan oyuncuya ses durumu bilgilerini gönder
            this.gameObject.GetComponent<PhotonView>().RPC("UpdateMuteStatus", newPlayer, item.Key, item.Value);
        }
    }

    [PunRPC]
    private void UpdateMuteStatus(int targetActorNumber, bool isMuted)
    {
        // Unlike ToggleMute this sets an absolute value, so receiving the same call twice gives
        // the same result; the matching rule and early return are the same.
        Debug.Log(targetActorNumber + " numaralı oyuncu için yeni gelen durum: " + isMuted);
        PhotonView[] playerViews = FindObjectsOfType<PhotonView>();
        foreach (var playerView in playerViews)
        {
            if (playerView.OwnerActorNr == targetActorNumber)
            {
                AudioSource recorderAudioSource = playerView.gameObject.GetComponent<AudioSource>();
                if (playerView.gameObject.GetComponent<YeniGestureDetection>() != null && recorderAudioSource != null)
                {
                    playerView.gameObject.GetComponent<AvatarName>().MuteInfo(isMuted);
                    recorderAudioSource.mute = isMuted; // Yeni ses durumunu uygula
                    playerMuteStatus[targetActorNumber] = isMuted; // Ses durumunu sakla
                    Debug.Log("Ses durumu güncellemesi başarılı.");
                    UpdatePlayerList();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Only the master client acts, sending one buffered UpdateMuteStatus for each player other
    /// than itself, so this never mutes the master. Example: with actors 1 (master), 2 and 3 and
    /// muteStatus true, actors 2 and 3 end up muted on every client.
    /// </summary>
    public void MuteAllPlayers(bool muteStatus)
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            return;
        }
        Player[] players = PhotonNetwork.PlayerList;
        foreach (Player player in players)
        {
            Debug.Log("Player Actor: " + player.ActorNumber + " Name: " + player.NickName);
            if (!player.IsMasterClient)
            {
                this.gameObject.GetComponent<PhotonView>().RPC("UpdateMuteStatus", RpcTarget.AllBuffered, player.ActorNumber, muteStatus); // muteStatus false olarak ayarlanırsa sesi açar, true olarak ayarlanırsa sesi kapatır
            }
        }
    }

    public void KickPlayer(int actorNumber)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // GetPlayer gives null for an actor not in the room, and then nothing is sent.
            Player playerToKick = PhotonNetwork.CurrentRoom.GetPlayer(actorNumber);
            if (playerToKick != null)
            {
                // The targeted RPC is issued before CloseConnection, so the kicked client is asked
                // to disconnect itself as well as being dropped by the master's request.
                photonView.RPC("KickPlayerRPC", playerToKick);
                PhotonNetwork.CloseConnection(playerToKick);
            }
        }
    }

    [PunRPC]
    private void KickPlayerRPC()
    {
        Debug.LogError("GameManager Loaded");
        // The flag is set only when a tracker exists, and always before the disconnect and the
        // GameManager scene load.
        if (RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null)
        {
            RoomSessionTracker.Instance.preventLoad = true;
        }

        PhotonNetwork.Disconnect();
        SceneManager.LoadScene("GameManager");
    }

    /// <summary>
    /// Does nothing while the container is hidden; changes made while it is closed show up on the
    /// next build, for example the one IsToggled triggers.
    /// </summary>
    public void UpdatePlayerList()
    {
        if (!playerListContainer.activeInHierarchy)
        {
            return;
        }

        // The MuteAll and UnmuteAll rows are kept, with their listeners cleared and re-added so
        // repeated builds never stack handlers. CloseButton is kept untouched, and every other
        // child, meaning the old player rows, is destroyed.
        foreach (Transform child in playerListContainer.transform)
        {
            if (child.name == "MuteAll")
            {
                var pressableButton = child.Find("MuteButton").GetComponent<PressableButtonHoloLens2>();
                // Listeners'ları temizle ve yeniden ekle
                pressableButton.ButtonPressed.RemoveAllListeners();
                pressableButton.ButtonPressed.AddListener(() => { MuteAllPlayers(true); UpdatePlayerList(); });
            }
            else if (child.name == "UnmuteAll")
            {
                var pressableButton = child.Find("MuteButton").GetComponent<PressableButtonHoloLens2>();
                // Listeners'ları temizle ve yeniden ekle
                pressableButton.ButtonPressed.RemoveAllListeners();
                pressableButton.ButtonPressed.AddListener(() => { MuteAllPlayers(false); UpdatePlayerList(); });
            }
            else if (child.name != "CloseButton")
            {
                Destroy(child.gameObject);
            }
        }

        Player[] players = PhotonNetwork.PlayerList;
        foreach (Player player in players)
        {
            // For each player, a stored true shows "Muted" with Icon 46; false or no entry shows
            // "Unmuted" with Icon 47.
            GameObject playerListItem = Instantiate(playerListItemPrefab, playerListContainer.transform);
            string MuteStatus = "";
            if (playerMuteStatus.TryGetValue(player.ActorNumber, out bool isMuted))
            {
                MuteStatus = "Unmuted";
                playerListItem.transform.Find("MuteButton").GetComponent<ButtonConfigHelper>().SetCharIconByName("Icon 47");
                playerListItem.transform.Find("MuteButton/IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = MuteStatus;

                if (isMuted)
                {
                    MuteStatus = "Muted";
                    playerListItem.transform.Find("MuteButton").GetComponent<ButtonConfigHelper>().SetCharIconByName("Icon 46");
                    playerListItem.transform.Find("MuteButton/IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = MuteStatus;
                }
            }
            else
            {
                MuteStatus = "Unmuted";
                playerListItem.transform.Find("MuteButton").GetComponent<ButtonConfigHelper>().SetCharIconByName("Icon 47");
                playerListItem.transform.Find("MuteButton/IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = MuteStatus;
            }
            playerListItem.transform.Find("PlayerName").GetComponent<TextMeshPro>().text = player.NickName;
            // The lambdas capture this player's actor number. Presses on non-master clients do
            // nothing, and on the master the mute press sends a buffered ToggleMute to all
            // clients.
            playerListItem.transform.Find("MuteButton").GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(() => { if (!PhotonNetwork.IsMasterClient) { return; } gameObject.GetComponent<PhotonView>().RPC("ToggleMute", RpcTarget.AllBuffered, player.ActorNumber); UpdatePlayerList(); });
            playerListItem.transform.Find("KickButton").GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(() =>
            {
                if (!PhotonNetwork.IsMasterClient)
                {
                    return;
                }
                KickPlayer(player.ActorNumber);
                UpdatePlayerList();
            });
        }

        // Destroy removes the old rows only after the current frame's update, so the relayout in
        // InvokeUpdateCollection runs a frame later, when only the new rows remain.
        UpdateMyCollection();
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        UpdatePlayerList();
        // Rebuilds the roster on this client, then sends this client's stored mute values to the
        // newcomer alone.
        SyncMuteStatusWithNewPlayer(newPlayer);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        // When the local player leaves, the client disconnects and loads LoginScene. For another
        // player, the roster is rebuilt and their stored value removed, so
        // SyncMuteStatusWithNewPlayer no longer sends it to later newcomers.
        if (otherPlayer.IsLocal)
        {
            PhotonNetwork.Disconnect();
            SceneManager.LoadScene("LoginScene");
        }
        else
        {
            Debug.Log(otherPlayer.NickName + " oyundan çıkış yaptı. ");

            UpdatePlayerList();
            playerMuteStatus.Remove(otherPlayer.ActorNumber);
        }
    }

    private void UpdateMyCollection()
    {
        StartCoroutine(InvokeUpdateCollection());
    }

    private IEnumerator InvokeUpdateCollection()
    {
        yield return null; // Wait for the end of the frame
        // Requires a GridObjectCollection on the container.
        playerListContainer.GetComponent<GridObjectCollection>().UpdateCollection();
    }

    public void IsToggled(bool IsPressed)
    {
        // The argument is inverted before use: passing false shows the container and rebuilds it,
        // passing true hides it and the rebuild returns early.
        IsPressed = !IsPressed;

        playerListContainer.SetActive(IsPressed);
        UpdatePlayerList();
    }
}
