/*
 * Forwards colours from a picker to the brush controller found by tag. Offline it applies them
 * directly; in a networked room only the master client applies them and sends the four channels to
 * every client.
 */
using Photon.Pun;
using UnityEngine;

public class ColorPreview : MonoBehaviour
{
    public ColorPicker colorPicker;
    public PhotonView view;

    void Start()
    {
        colorPicker.onColorChanged += OnColorChanged;
    }

    public void OnColorChanged(Color c)
    {
        if (view == null)
        {
            GameObject.FindGameObjectWithTag("BrushController").GetComponent<PaintBrushController>().ChangeColor(c);
            return;
        }
        if (PhotonNetwork.IsMasterClient)
        {
            Debug.Log("Color Changed!");
            GameObject.FindGameObjectWithTag("BrushController").GetComponent<PaintBrushController>().ChangeColor(c);
            // AllBuffered also runs the RPC on the master and replays it to clients that join
            // later, so the master applies the colour twice.
            view.RPC("OnColorChangedPhoton", RpcTarget.AllBuffered, c.r, c.g, c.b, c.a);
        }
    }

    [PunRPC]
    public void OnColorChangedPhoton(float r, float g, float b, float a)
    {
        Color c = new Color(r, g, b, a);
        Debug.Log("Color Changed via Photon!");
        GameObject.FindGameObjectWithTag("BrushController").GetComponent<PaintBrushController>().ChangeColor(c);
    }

    private void OnDestroy()
    {
        if (colorPicker != null)
        {
            colorPicker.onColorChanged -= OnColorChanged;
        }
    }
}
