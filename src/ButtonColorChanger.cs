using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;
using Microsoft.MixedReality.Toolkit.UI;

/// <summary>
/// Sets the brush colour from the colors array by index.
/// </summary>
public class ButtonColorChanger : MonoBehaviour
{
    public PressableButton[] colorButtons;  // Buttons to change the colors
    public Color[] colors;  // Colors to apply
    private int currentIndex = 0;
    public PaintBrushController brushController;

    public PhotonView view;
    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Without a view, the colour is applied locally. Online, only the master client applies it and
    /// broadcasts it, and other clients' presses do nothing.
    /// </summary>
    public void ChangetheColor(int index)
    {
        if (view == null)
        {
            brushController.ChangeColor(colors[index]);
        }
        else
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Debug.Log(index);
                brushController.ChangeColor(colors[index]);
                // AllBuffered also runs on this client and is replayed to clients that join later.
                view.RPC("ChangeColorPhoton", RpcTarget.AllBuffered, index);
            }
        }
    }

    /// <summary>
    /// index must be a valid position in colors on every client.
    /// </summary>
    [PunRPC]
    public void ChangeColorPhoton(int index)
    {
        Debug.Log(index);
        brushController.ChangeColor(colors[index]);
    }
}
