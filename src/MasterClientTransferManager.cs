/*
 * Moves the Photon master client role to a chosen player and brings it back to the recorded host.
 * A transfer request goes as an RPC to the current master with the target's actor number. The
 * master checks the sender, switches the role and records the new host's nickname in a room
 * property. Once the switch is visible, it has every client run StudentTeacherObjectActivator. The
 * same property lets a rejoining host reclaim the role, and when that host leaves, the master
 * makes everyone else leave. The player list UI is rebuilt on start, on joins and leaves, and
 * after each transfer.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MasterClientTransferManager : MonoBehaviourPunCallbacks
{
    public static MasterClientTransferManager instance;
    public GameObject container; // Assign the container in the inspector
    /// <summary>
    /// Room custom property holding the nickname of the recorded host. Matching by nickname rather
    /// than actor number lets a player who rejoins with a new actor number still be recognized.
    /// </summary>
    private const string MasterPlayerPropertyKey = "OriginalMasterNickname";

    void Awake()
    {
        if (instance == null)
        {
            instance = this; // Set the static instance
        }
        else
        {
            // A second instance destroys its whole GameObject, not only this component.
            Destroy(gameObject); // Enforce singleton pattern
        }
    }

    void Start()
    {
        UpdatePlayerList();

        TryRestoreMasterClient();

    }

    public void UpdatePlayerList()
    {
        // Call PlayerDisplayManager to update UI
        PlayerNameDisplayManager.instance.UpdateNameDisplays();
    }

    public void TransferMasterClient(int index)
    {
        // The index refers to PhotonNetwork.PlayerList, the same list whose positions
        // PlayerNameDisplayManager stores in each item's idx.
        if (index >= 0 && index < PhotonNetwork.PlayerList.Length)
        {
            Player newMaster = PhotonNetwork.PlayerList[index];
            photonView.RPC("TransferMasterClientRPC", RpcTarget.MasterClient, newMaster.ActorNumber);
        }
        else
        {
            Debug.LogError("Index out of range.");
        }
    }

    [PunRPC]
    void TransferMasterClientRPC(int actorNumber, PhotonMessageInfo info)
    {
        // Requests pass only from the current master or from the player whose nickname matches the
        // stored property. Example: the recorded host rejoins as a regular client and asks for the
        // role; it is not master, but its nickname matches, so the request goes through.
        if (!info.Sender.IsMasterClient && !Equals(PhotonNetwork.CurrentRoom.CustomProperties[MasterPlayerPropertyKey], info.Sender.NickName)) return;
        if (PhotonNetwork.IsMasterClient)
        {
            var targetPlayer = GetPlayerByActorNumber(actorNumber);
            if (targetPlayer != null)
            {
                PhotonNetwork.SetMasterClient(targetPlayer);

                ExitGames.Client.Photon.Hashtable customProperties = new ExitGames.Client.Photon.Hashtable
            {
                { MasterPlayerPropertyKey, targetPlayer.NickName }
            };
                PhotonNetwork.CurrentRoom.SetCustomProperties(customProperties);


                // SetMasterClient takes effect asynchronously, so the follow-up waits. This
                // coroutine keeps running on the former master, which broadcasts the activation
                // RPC and shows the notice.
                StartCoroutine(WaitForMasterClientTransfer(targetPlayer.ActorNumber, () =>
                {
                    // Send RPC after transfer completes
                    photonView.RPC("ActivateForAll", RpcTarget.All);

                    UserNotification.instance.ShowMessage(targetPlayer.NickName + " is now the host", false, false);
                    UpdatePlayerList();
                }));
            }
            else
            {
                Debug.LogError("Target player not found.");
            }
        }
        else
        {
            UserNotification.instance.ShowMessage("Only the current Master Client can transfer roles.", false, false);
        }
    }

    IEnumerator WaitForMasterClientTransfer(int targetActorNumber, System.Action onTransferComplete)
    {
        // Checked once per frame until the master's actor number matches the target.
        while (PhotonNetwork.MasterClient.ActorNumber != targetActorNumber)
        {
            yield return null; // Wait until master client is updated
        }

        // Execute the callback after transfer completes
        onTransferComplete?.Invoke();
    }

    [PunRPC]
    void ActivateForAll()
    {
        StudentTeacherObjectActivator.instance.Activate();
    }

    Player GetPlayerByActorNumber(int actorNumber)
    {
        foreach (var player in PhotonNetwork.PlayerList)
        {
            if (player.ActorNumber == actorNumber)
            {
                return player;
            }
        }
        // Null when no player with that actor number is in the room, for example after they left.
        return null;
    }

    public void Toggle()
    {
        // Toggle the visibility of the container (for the button event)
        container.SetActive(!container.activeSelf);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        base.OnPlayerEnteredRoom(newPlayer);
        Debug.Log("Player joined: " + newPlayer.NickName);
        UpdatePlayerList();

        TryRestoreMasterClient();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);
        Debug.Log("Player left: " + otherPlayer.NickName);

        UpdatePlayerList();

        // Only the master acts; if the property is missing, the cast yields null and the
        // comparison fails.
        if (PhotonNetwork.IsMasterClient && otherPlayer.NickName == (string)PhotonNetwork.CurrentRoom.CustomProperties[MasterPlayerPropertyKey])
        {
            Debug.Log("MasterClient left, making all players leave...");
            photonView.RPC(nameof(RPC_LeaveRoomAndLoadScene), RpcTarget.Others);
        }
    }

    // RPC fonksiyonu, Master Client diğer oyunculara bu mesajı gönderecek ve onlar da ayrılacak.
    [PunRPC]
    public void RPC_LeaveRoomAndLoadScene()
    {
        // Odadan ayrılıyoruz
        PhotonNetwork.LeaveRoom();

        // Home sahnesine geçiyoruz (buildIndex=2)
        PhotonNetwork.LoadLevel(2);
    }

    void TryRestoreMasterClient()
    {
        // The current master has nothing to reclaim.
        if (PhotonNetwork.IsMasterClient) return; // Already master, no need

        // Runs on Start and on each join on every client, but only the client whose nickname
        // equals the stored host nickname sends the request, with its own actor number.
        if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue(MasterPlayerPropertyKey, out object masterNick))
        {
            if (masterNick != null && PhotonNetwork.NickName == (string)masterNick)
            {
                Debug.Log("Rejoining player was the previous master. Requesting transfer.");
                photonView.RPC(nameof(TransferMasterClientRPC), RpcTarget.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber);
            }
        }
    }
}
