/*
 * Photon callback component with no members of its own, so it has only the base class's behaviour.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;

public class PhotonQueueManager : MonoBehaviourPunCallbacks
{
}
