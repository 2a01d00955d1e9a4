/*
 * Gives each networked object a random colour picked by its owner and sent as a buffered RPC, so
 * every client, including ones that join later, tints that object's material the same way.
 */
using Photon.Pun;  
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[RequireComponent(typeof(PhotonView))]
public class ChangeColor : MonoBehaviour    
{
    PhotonView photonView;

    private void Start()
    {
        photonView = GetComponent<PhotonView>();


        if (photonView.IsMine)
        {
            Color color = UnityEngine.Random.ColorHSV();
            // The colour travels as a Vector3 of its red, green and blue parts because the RPC
            // sends a Vector3; the receiver rebuilds it with alpha 1.
            photonView.RPC("ChangeColour", RpcTarget.AllBuffered, new Vector3(color.r, color.g, color.b));
        }
    }

    [PunRPC]
    private void ChangeColour(Vector3 randomColor)
    {
        GetComponent<Renderer>().material.SetColor("_Color", new Color(randomColor.x,randomColor.y, randomColor.z));
    }


}
