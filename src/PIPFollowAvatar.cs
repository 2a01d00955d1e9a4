/*
 * Registers itself with the PIP manager on Start; when invoked, it hands the manager this avatar's
 * transforms and offset, clears any follow point, resets PIP layers and activates PIP.
 */
using Photon.Pun;
using UnityEngine;

public class PIPFollowAvatar : MonoBehaviour
{
    public Transform avatarToFollow;
    public Transform avatarToFollowLeftHand;
    public Vector3 avatarFollowOffset;
    public PhotonView pw;

    void Start()
    {
        PIPManager.instance.SetAvatar(this);
    }

    public void OnFollowCharacter()
    {
        PIPManager.instance.followAvatar = avatarToFollow;
        PIPManager.instance.followPoint = null;
        PIPManager.instance.followAvatarLeftHand = avatarToFollowLeftHand;
        PIPManager.instance.followAvatarOffset = avatarFollowOffset;
        PIPManager.instance.ResetPipObjectsLayers();
        PIPManager.instance.SetPIPActive(true, false);
    }
}
