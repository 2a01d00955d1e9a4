/*
 * On Start, creates a networked copy of playerPrefab through Photon at this object's position with
 * no rotation.
 */
using Photon.Pun;
using UnityEngine;

public class SpawnPlayers : MonoBehaviour
{
    public GameObject playerPrefab;
    private void Start()
    {
        Debug.LogError("SPAWN PLAYERS");
        // Only the prefab's name is passed, and Photon resolves it to an asset.
        PhotonNetwork.Instantiate(playerPrefab.name, transform.position, Quaternion.identity);
    }
}
