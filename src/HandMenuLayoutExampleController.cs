/*
 * Keeps a room manager field; its Start method does nothing.
 */
using Photon.Pun;
using ReadyPlayerMe;
using UnityEngine;

public class HandMenuLayoutExampleController : MonoBehaviour
{
    private RoomManager roomManager;

    void Start()
    {

    }

}
