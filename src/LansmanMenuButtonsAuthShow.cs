/*
 * Shows the master button to the Photon master client and the normal button to everyone else,
 * decided once at Start and not updated if the master role changes later.
 */
using Photon.Pun;
using UnityEngine;

public class LansmanMenuButtonsAuthShow : MonoBehaviourPunCallbacks
{
    public GameObject masterButton;
    public GameObject normalButton;

    void Start()
    {
        if(PhotonNetwork.IsMasterClient)
        {
            masterButton.SetActive(true);
            normalButton.SetActive(false);

        }
        else
        {
            masterButton.SetActive(false);
            normalButton.SetActive(true);
        }
    }
}
