/*
 * Rebuilds the list of other players as prefab items under nameDisplayParent, destroying the
 * previous items first, then re-lays out the MRTK grid. Each item keeps its player's
 * PhotonNetwork.PlayerList index for master transfer.
 */
using Microsoft.MixedReality.Toolkit.Utilities;
using System.Collections.Generic;
using UnityEngine;

public class PlayerNameDisplayManager : MonoBehaviour
{
    public static PlayerNameDisplayManager instance;

    [SerializeField] private Transform nameDisplayParent;
    [SerializeField] private PlayerNameDisplayItem nameDisplayPrefab;

    public GridObjectCollection grid;

    private List<PlayerNameDisplayItem> nameDisplayItems = new List<PlayerNameDisplayItem>();

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    public void UpdateNameDisplays()
    {
        ClearNameDisplays();

        for (int i = 0; i < Photon.Pun.PhotonNetwork.PlayerList.Length; i++)
        {
            // Skipping by nickname also hides any other player who shares the local nickname.
            if (Photon.Pun.PhotonNetwork.LocalPlayer.NickName == Photon.Pun.PhotonNetwork.PlayerList[i].NickName)
                continue;

            var displayItem = Instantiate(nameDisplayPrefab, nameDisplayParent);
            displayItem.playerNameText.text = Photon.Pun.PhotonNetwork.PlayerList[i].NickName;
            // idx keeps the PlayerList position, not the row number: with the local player at
            // index 0, the first row holds idx 1.
            displayItem.idx = i;
            nameDisplayItems.Add(displayItem);
        }
        grid.UpdateCollection();
    }

    private void ClearNameDisplays()
    {
        foreach (var item in nameDisplayItems)
        {
            Destroy(item.gameObject);
        }
        nameDisplayItems.Clear();
    }
}
