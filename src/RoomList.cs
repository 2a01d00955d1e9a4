/*
 * Connects to Photon with the project's saved settings when started.
 */
using Photon.Realtime;
using UnityEngine;

using Photon.Pun;


using TMPro;

public class RoomList : MonoBehaviourPunCallbacks
{

    void Start()
    {

        PhotonNetwork.ConnectUsingSettings();

    }

}
