using Photon.Pun;
using UnityEngine;

public class HandMenuLayoutExampleController : MonoBehaviour
{
    private RoomManager roomManager;

    void Start()
    {

    }

}
