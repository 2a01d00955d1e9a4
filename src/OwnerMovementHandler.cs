/*
 * Broadcasts the owner's Space-key press and release to the other clients in the room as two
 * Photon events with no payload. A receiver switches the Mixed Reality Toolkit active profile to
 * OwnerProfile when the key goes down and back to OriginalProfile when it comes up. Only the
 * client whose photonView IsMine sends. A receiver applies the switch only where that same check
 * is false, so the sender's own profile is never changed.
 */
using Photon.Pun;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Realtime;

public class OwnerMovementHandler : MonoBehaviourPunCallbacks, IOnEventCallback, IPunObservable
{
    public Microsoft.MixedReality.Toolkit.MixedRealityToolkitConfigurationProfile OwnerProfile;
    public Microsoft.MixedReality.Toolkit.MixedRealityToolkitConfigurationProfile OriginalProfile;
    /// <summary>
    /// Others leaves the local client out of delivery, so the sender never handles its own event.
    /// </summary>
    private readonly RaiseEventOptions raiseEventOptions = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
    /// <summary>
    /// Reliable delivery keeps a start or stop event from being dropped, which would leave a
    /// receiver stuck on the wrong profile.
    /// </summary>
    private readonly SendOptions sendOptions = new SendOptions { Reliability = true };


    private const byte OwnerMovementStartedEventCode = 1;
    private const byte OwnerMovementStoppedEventCode = 2;

    /// <summary>
    /// OnEvent is only called while this object is registered; removing it in OnDisable stops a
    /// disabled component from switching profiles.
    /// </summary>
    private void OnEnable()
    {
        PhotonNetwork.AddCallbackTarget(this); // Callback target olarak ekleme
    }

    private void OnDisable()
    {
        PhotonNetwork.RemoveCallbackTarget(this); // Callback target listesinden çıkarma
    }

    private void Update()
    {
        if (photonView.IsMine)
        {
            if (Input.GetKeyDown(KeyCode.Space)) // Hareket başlatıldığında tuşa bas
            {
                SendOwnerMovementStartedEvent();
            }
            else if (Input.GetKeyUp(KeyCode.Space)) // Hareket durdurulduğunda tuşu bırak
            {
                SendOwnerMovementStoppedEvent();
            }
        }
    }

    private void SendOwnerMovementStartedEvent()
    {
        PhotonNetwork.RaiseEvent(OwnerMovementStartedEventCode, null, raiseEventOptions, sendOptions);
    }

    private void SendOwnerMovementStoppedEvent()
    {
        PhotonNetwork.RaiseEvent(OwnerMovementStoppedEventCode, null, raiseEventOptions, sendOptions);
    }

    /// <summary>
    /// Called for every Photon event in the room, not only ones tied to this view; codes other than
    /// the two above are ignored.
    /// </summary>
    public void OnEvent(EventData photonEvent)
    {
        switch (photonEvent.Code)
        {
            case OwnerMovementStartedEventCode:
                UpdateMRTKProfile(OwnerProfile);
                break;

            case OwnerMovementStoppedEventCode:
                UpdateMRTKProfile(OriginalProfile);
                break;
        }
    }

    /// <summary>
    /// The IsMine check keeps the owner's own toolkit profile unchanged even if it handles one of
    /// these codes.
    /// </summary>
    private void UpdateMRTKProfile(Microsoft.MixedReality.Toolkit.MixedRealityToolkitConfigurationProfile profile)
    {
        if (!photonView.IsMine)
        {
            Microsoft.MixedReality.Toolkit.MixedRealityToolkit.Instance.ActiveProfile = profile;
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Bu metodu kullanarak senkronizasyon sağlanabilir.
    }
}
