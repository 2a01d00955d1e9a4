/*
 * Turns the PhotonView on or off on each listed object once at start, according to
 * PlayerSetting.MultiPlayerChoice. Objects without a PhotonView are skipped.
 */
using Photon.Pun;
using UnityEngine;
using System.Collections.Generic;

public class PhotonManager : MonoBehaviourPunCallbacks
{
    [SerializeField]
    private List<GameObject> photonObjects;

    void Start()
    {
        // PlayerSetting.MultiPlayerChoice true ise Photon bileşenlerini etkinleştir, false ise devre dışı bırak
        EnableDisablePhotonComponents(PlayerSetting.MultiPlayerChoice);
    }

    private void EnableDisablePhotonComponents(bool enable)
    {
        foreach (GameObject obj in photonObjects)
        {
            PhotonView photonView = obj.GetComponent<PhotonView>();
            if (photonView != null)
            {
                photonView.enabled = enable;
            }
        }
    }
}
