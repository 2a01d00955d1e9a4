/*
 * Lets only the Photon master client move this object with MRTK's ObjectManipulator. The
 * manipulator is disabled on other clients at start and re-checked whenever the master client
 * changes.
 */
using System.Collections;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class MasterOnlyManipulator : MonoBehaviourPunCallbacks
{
    [SerializeField] private ObjectManipulator manipulator;

    private void Start()
    {
        if (manipulator == null)
            manipulator = GetComponent<ObjectManipulator>();

        if (!PhotonNetwork.IsMasterClient && manipulator != null)
            manipulator.enabled = false;
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        // Logs every player's nickname one second later.
        StartCoroutine(RefreshPlayersDelayed());

        // Enables the manipulator on the new master and disables it on every other client.
        if (manipulator != null)
            manipulator.enabled = PhotonNetwork.IsMasterClient;
    }

    IEnumerator RefreshPlayersDelayed()
    {
        yield return new WaitForSeconds(1f);
        foreach (var p in PhotonNetwork.PlayerList)
            Debug.Log("Oyuncu: " + p.NickName);
    }
}
