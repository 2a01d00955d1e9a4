/*
 * Grants every ownership request for this object's PhotonView. When the local client is the one
 * that gave ownership away, it leaves the room and rejoins the same room after rejoinDelay
 * seconds. A deadline checked in Update drives the rejoin, and OnLeftRoom resets it, so the wait
 * is counted from when the leave completes.
 */
using UnityEngine;
using Photon.Pun;

public class PhotonView_TransferOwnership : MonoBehaviourPunCallbacks, IPunOwnershipCallbacks
{
    private PhotonView photonView;
    private float rejoinDelay = 5.0f;
    private bool isWaitingToRejoin = false;
    private float rejoinTime;
    private string rejoinRoomName;

    void Start()
    {
        photonView = GetComponent<PhotonView>();
        // The ownership callbacks fire only after this registration, which OnDestroy removes.
        PhotonNetwork.AddCallbackTarget(this);
    }

    void OnDestroy()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    void IPunOwnershipCallbacks.OnOwnershipRequest(PhotonView targetView, Photon.Realtime.Player requestingPlayer)
    {
        if (targetView == photonView)
        {
            photonView.TransferOwnership(requestingPlayer);
        }
    }

    void IPunOwnershipCallbacks.OnOwnershipTransfered(PhotonView targetView, Photon.Realtime.Player previousOwner)
    {
        // Only the previous owner rejoins; the new owner keeps its connection as it is.
        if (targetView == photonView && previousOwner == PhotonNetwork.LocalPlayer)
        {
            RejoinRoom();
        }
    }

    public void OnOwnershipTransferFailed(PhotonView targetView, Photon.Realtime.Player senderOfFailedRequest)
    {
        Debug.Log("Ownership transfer failed for: " + senderOfFailedRequest.NickName);
    }

    void Update()
    {
        if (isWaitingToRejoin && Time.time >= rejoinTime)
        {
            // Cleared before joining, so one RejoinRoom call leads to one join attempt.
            isWaitingToRejoin = false;
            PhotonNetwork.JoinRoom(rejoinRoomName);
        }
    }

    public override void OnLeftRoom()
    {
        if (isWaitingToRejoin)
        {
            rejoinTime = Time.time + rejoinDelay;
        }
    }

    private void RejoinRoom()
    {
        isWaitingToRejoin = true;
        rejoinTime = Time.time + rejoinDelay;
        // Read before LeaveRoom so the name is still available when the timer fires.
        rejoinRoomName = PhotonNetwork.CurrentRoom.Name;
        PhotonNetwork.LeaveRoom(true);
    }
}
