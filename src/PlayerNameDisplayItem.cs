/*
 * One row of the host transfer list: its button passes the stored PlayerList index to
 * MasterClientTransferManager, or logs an error when no manager exists.
 */
using Microsoft.MixedReality.Toolkit.Input;
using TMPro;
using UnityEngine;

public class PlayerNameDisplayItem : MonoBehaviour
{
    public TextMeshPro playerNameText;
    public int idx;

    public void TransferMasterClient()
    {
        if (MasterClientTransferManager.instance != null)
        {
            MasterClientTransferManager.instance.TransferMasterClient(idx);
        }
        else
        {
            Debug.LogError("MasterClientTransferManager instance is not assigned!");
        }
    }
}
