using Photon.Pun;
using UnityEngine; 

public class HandMenuLimiter : MonoBehaviour
{
    public GameObject handMenu;
    /// <summary>
    /// Evaluated once at Start, so a later change of master client does not show or hide the menu.
    /// </summary>
    private void Start()
    {
        // Activate the HandMenu only if the local player is the master client
        handMenu.SetActive(PhotonNetwork.IsMasterClient);
    }
}
