/*
 * At start, renames the GameObject after its Photon owner's actor number, e.g. "ActorNumber 2".
 */
using UnityEngine;
using Photon.Pun;

[RequireComponent(typeof(PhotonView))]
public class ChangeName : MonoBehaviour
{
    void Start()
    {
        PhotonView photonView = GetComponent<PhotonView>();
        name = string.Format("ActorNumber {0}", photonView.OwnerActorNr);
    }
}
