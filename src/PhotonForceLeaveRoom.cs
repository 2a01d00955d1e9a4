/*
 * On Awake, destroys the AvatarManager object and then tries to leave the current Photon room.
 * When in a room, the OnLeftRoom callback starts DisconnectThenReconnect, which disconnects, waits
 * until the client reports Disconnected, reconnects with the project settings and waits for the
 * master server. When not in a room, CheckConnectionAndReconnect polls every 2 s until the client
 * reaches the master server. On each poll it reconnects if disconnected and forces a disconnect if
 * the client is stuck connecting to a game server or joining.
 */
using System.Collections;
using Photon.Pun;
using UnityEngine;

public class PhotonForceLeaveRoom : MonoBehaviourPunCallbacks
{
    private void Awake()
    {
        // The avatar object is destroyed before the room is left.
        if (AvatarManager.instance != null)
            Destroy(AvatarManager.instance.gameObject);

        LeaveRoom();
    }

    private void Update()
    {
    }

    public void LeaveRoom()
    {
        if (PhotonNetwork.InRoom)
        {
            Debug.Log("Leaving the current room...");
            PhotonNetwork.LeaveRoom();
        }
        else
        {
            Debug.Log("Not in a room. Checking connection...");
            StartCoroutine(CheckConnectionAndReconnect());
        }
    }

    public override void OnLeftRoom()
    {
        Debug.Log("Left the room successfully. Now disconnecting...");
        // Leaving a room alone leaves the client on the master server; this coroutine then goes
        // through a full disconnect and reconnect.
        StartCoroutine(DisconnectThenReconnect());
    }

    private System.Collections.IEnumerator DisconnectThenReconnect()
    {
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
            Debug.Log("Disconnecting from current server...");
            // Waits for the actual client state, not the Disconnect call, before connecting again.
            yield return new WaitUntil(() => PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.Disconnected);
        }

        PhotonNetwork.ConnectUsingSettings();
        Debug.Log("Reconnecting to Master Server...");

        yield return new WaitUntil(() => PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.ConnectedToMasterServer);
        Debug.Log("✅ Confirmed: Connected to Master Server.");
    }

    private bool isCheckingConnection = false;

    private IEnumerator CheckConnectionAndReconnect()
    {
        // The flag keeps repeated LeaveRoom calls from starting overlapping poll loops; it is
        // cleared only when the loop reaches the master server.
        if (isCheckingConnection) yield break;
        isCheckingConnection = true;

        while (PhotonNetwork.NetworkClientState != Photon.Realtime.ClientState.ConnectedToMasterServer)
        {
            var state = PhotonNetwork.NetworkClientState;

            if (!PhotonNetwork.IsConnected && state == Photon.Realtime.ClientState.Disconnected)
            {
                Debug.Log("Disconnected. Reconnecting...");
                PhotonNetwork.ConnectUsingSettings();
            }

            // A client found in either of these states on a poll is disconnected, and the next
            // poll then reconnects it.
            if (state == Photon.Realtime.ClientState.ConnectingToGameServer ||
                state == Photon.Realtime.ClientState.Joining)
            {
                Debug.LogWarning("Stuck on GameServer. Forcing disconnect...");
                PhotonNetwork.Disconnect();
            }

            // Polls every 2 s, so a forced disconnect is followed by a reconnect attempt about 2 s
            // later.
            yield return new WaitForSeconds(2f);
        }

        Debug.Log("✅ Final check: Connected to Master Server.");
        isCheckingConnection = false;
    }



    public override void OnConnectedToMaster()
    {
        Debug.Log("Connected to Master Server.");
    }
    public override void OnDisconnected(Photon.Realtime.DisconnectCause cause)
    {
        Debug.LogWarning($"Disconnected from Photon: {cause}");
    }
}
