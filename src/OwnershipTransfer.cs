/*
 * Hands a manipulable object's network ownership to whichever client starts dragging it with the
 * MRTK ManipulationHandler, and keeps its PhotonTransformViewClassic enabled only on the owning
 * client. Ownership requests for this view are granted with no checks. When the local client loses
 * ownership, it leaves the room as an inactive player and rejoins the same room by name after
 * rejoinDelay seconds. A timer polled in Update drives that rejoin. An incoming event carrying
 * RejoinRoomEventCode starts the same leave-and-rejoin cycle.
 */
using UnityEngine;
using Photon.Pun;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Realtime;
using UnityEngine.Events;
using ExitGames.Client.Photon;

public class OwnershipTransfer : MonoBehaviourPunCallbacks, IPunOwnershipCallbacks
{
    private ManipulationHandler manipulationHandler;
    private PhotonView photonView;
    /// <summary>
    /// Compared against the code of every incoming event in OnEvent, so any event raised with this
    /// byte triggers a rejoin.
    /// </summary>
    public byte RejoinRoomEventCode = 1; // Yeni olay kodu, çakışmaları önlemek için benzersiz olmalı
    private bool waitingToRejoin = false;
    private float rejoinTime;
    /// <summary>
    /// Seconds between leaving and calling JoinRoom; OnLeftRoom restarts the count, so the wait is
    /// measured from when the leave completes.
    /// </summary>
    private float rejoinDelay = 5.0f; // 5 saniye bekleme süresi
    /// <summary>
    /// Stored before leaving so the name is still known when Update calls JoinRoom.
    /// </summary>
    private string rejoinRoomName;

    private void Awake()
    {
        PhotonNetwork.AddCallbackTarget(this); // Callback target olarak ekleme
        photonView = GetComponent<PhotonView>();
    }

    private void Start()
    {
        // A PhotonView added here keeps the later calls on photonView from throwing.
        if (photonView == null)
        {
            Debug.LogWarning("PhotonView not found on the object: " + gameObject.name + ", adding it automatically.");
            photonView = gameObject.AddComponent<PhotonView>();
        }

        // Must come after the null check above, because a newly added transform view is registered
        // in photonView.ObservedComponents.
        EnsurePhotonTransformViewClassicExists();

        // Ownership durumuna göre PhotonTransformViewClassic'i aktif/pasif yapın
        UpdatePhotonTransformViewEnabled();

        PhotonTransformViewClassic photonTransformView = GetComponent<PhotonTransformViewClassic>();
        if (photonTransformView != null)
        {
            // Position and rotation are streamed from the owner, while scale stays local to each
            // client.
            photonTransformView.m_PositionModel.SynchronizeEnabled = true;
            photonTransformView.m_RotationModel.SynchronizeEnabled = true;
            photonTransformView.m_ScaleModel.SynchronizeEnabled = false;
        }

        manipulationHandler = GetComponent<ManipulationHandler>();
        if (manipulationHandler != null)
        {
            manipulationHandler.OnManipulationStarted.AddListener(OnManipulationStarted);
            manipulationHandler.OnManipulationEnded.AddListener(OnManipulationEnded);
        }

        PhotonNetwork.NetworkingClient.AddCallbackTarget(this);
    }

    private void EnsurePhotonTransformViewClassicExists()
    {
        if (GetComponent<PhotonTransformViewClassic>() == null)
        {
            Debug.LogWarning("PhotonTransformViewClassic not found on the object: " + gameObject.name + ", adding it automatically.");
            var photonTransformViewClassic = gameObject.AddComponent<PhotonTransformViewClassic>();
            // Without this registration the PhotonView never serializes the added component, so
            // nothing would be synchronised.
            photonView.ObservedComponents.Add(photonTransformViewClassic);
        }
    }

    public override void OnLeftRoom()
    {
        if (waitingToRejoin)
        {
            // Resets the deadline once the leave is confirmed. For example, if leaving took 1.2 s,
            // JoinRoom runs 6.2 s after RejoinRoom was called.
            rejoinTime = Time.time + rejoinDelay; // 5 saniye bekleme süresi ayarlayın
        }
    }

    public void RejoinRoom()
    {
        waitingToRejoin = true;
        rejoinTime = Time.time + rejoinDelay;
        rejoinRoomName = PhotonNetwork.CurrentRoom.Name;

        // Passing true asks the server to keep this player in the room as inactive rather than
        // removing it, where the room's player TTL allows that.
        PhotonNetwork.LeaveRoom(true);

    }

    private void Update()
    {
        // The flag is cleared before joining, so the join is attempted only once per RejoinRoom
        // call.
        if (waitingToRejoin && Time.time >= rejoinTime)
        {
            waitingToRejoin = false;
            PhotonNetwork.JoinRoom(rejoinRoomName);
        }
    }

    /// <summary>
    /// Reached through the EventReceived subscription made in OnEnable; every other event code is
    /// ignored.
    /// </summary>
    public void OnEvent(EventData photonEvent)
    {
        if (photonEvent.Code == RejoinRoomEventCode)
        {
            RejoinRoom();
        }
    }

    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this);
        PhotonNetwork.NetworkingClient.AddCallbackTarget(this);
        PhotonNetwork.NetworkingClient.EventReceived += OnEvent;
    }

    private void OnDisable()
    {
        // Undoes each registration from OnEnable, so a disabled component neither rejoins nor
        // answers ownership requests.
        PhotonNetwork.RemoveCallbackTarget(this);
        PhotonNetwork.NetworkingClient.RemoveCallbackTarget(this);
        PhotonNetwork.NetworkingClient.EventReceived -= OnEvent;
    }

    private void OnDestroy()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }

    public void RequestOwnership()
    {
        if (photonView != null)
        {
            photonView.RequestOwnership();
        }
        else
        {
            Debug.LogError("PhotonView not found on the object: " + gameObject.name);
        }
    }

    public void OnManipulationStarted(ManipulationEventData eventData)
    {
        if (PhotonNetwork.LocalPlayer != null)
        {
            Debug.Log("Manipulation started by: " + PhotonNetwork.LocalPlayer.NickName);
            // The current owner's OnOwnershipRequest grants this, and the ownership callbacks then
            // update the transform views.
            RequestOwnership();
        }
        else
        {
            Debug.LogError("PhotonNetwork.LocalPlayer is null. Please check your connection and player settings.");
        }
    }

    public void OnManipulationEnded(ManipulationEventData eventData)
    {
        if (photonView.Owner == PhotonNetwork.LocalPlayer)
        {
            Debug.Log("Manipulation ended by: " + PhotonNetwork.LocalPlayer.NickName);
        }
    }

    void IPunOwnershipCallbacks.OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
    {
        Debug.Log("OnOwnershipRequest called by: " + requestingPlayer.NickName);

        // Every OwnershipTransfer instance receives this callback, so the view comparison limits
        // the transfer to this object.
        if (targetView == photonView)
        {
            Debug.Log("Ownership request for: " + requestingPlayer.NickName);
            photonView.TransferOwnership(requestingPlayer);
        }
    }

    void IPunOwnershipCallbacks.OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
    {
        Debug.Log("OnOwnershipTransfered called");

        if (targetView != null && targetView.Owner != null)
        {
            Debug.Log("Ownership transferred from: " + (previousOwner != null ? previousOwner.NickName : "null") + " to: " + targetView.Owner.NickName);

            // Ownership transfer edildiğinde PhotonTransformViewClassic aktif/pasif yapma
            UpdatePhotonTransformViewEnabled();

            // Ownership'i bırakan oyuncu ise odadan ayrılıp geri gelsin
            if (previousOwner == PhotonNetwork.LocalPlayer)
            {
                RejoinRoom();
            }
        }
        else
        {
            Debug.LogError("Ownership transferred but targetView or targetView.Owner is null.");
        }
    }

    public void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest)
    {
        Debug.Log("Ownership transfer failed for: " + senderOfFailedRequest.NickName);
    }

    /// <summary>
    /// Called at start and after every ownership change, so the enabled state follows IsMine on
    /// each client.
    /// </summary>
    private void UpdatePhotonTransformViewEnabled()
    {
        PhotonTransformViewClassic photonTransformView = GetComponent<PhotonTransformViewClassic>();
        if (photonTransformView != null)
        {
            if (photonView.IsMine)
            {
                // Ownership durumundaki cihazlar için PhotonTransformViewClassic'i aktif yapın
                photonTransformView.enabled = true;
                Debug.Log("PhotonTransformViewClassic enabled for: " + PhotonNetwork.LocalPlayer.NickName);
            }
            else
            {
                // Diğer cihazlar için PhotonTransformViewClassic'i pasif yapın
                photonTransformView.enabled = false;
                Debug.Log("PhotonTransformViewClassic disabled for: " + PhotonNetwork.LocalPlayer.NickName);
            }
        }
        else
        {
            Debug.LogWarning("PhotonTransformViewClassic not found on the object: " + gameObject.name);
        }
    }
}
