/*
 * Shows click effects on an avatar for every client. Clicking runs a local effect and an RPC that
 * spawns the same effect on other clients at the pointer's hit point. Collisions with Interactable
 * objects are only logged.
 */
using UnityEngine;
using Photon.Pun;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Physics;
public class AvatarCollisions : MonoBehaviour
{
    [SerializeField]
    private PhotonView view;

    // Tıklandığında oluşacak hareketli küre
    public GameObject fx;

    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.tag == "Interactable")
        {
            // Only the first contact point is logged.
            ContactPoint contact = collision.contacts[0];

            Vector3 hitPoint = contact.point;

            Debug.Log("Temas edilen nokta: " + hitPoint.ToString());
        }
    }

    public void OnAvatarClick(MixedRealityPointerEventData eventData)
    {
        Debug.Log("Avatara tıklandı!");

        IPointerResult result = eventData.Pointer.Result;

        Vector3 spawnPosition = result.Details.Point;

        // The rotation faces along the surface normal at the hit point.
        Quaternion spawnRotation = Quaternion.LookRotation(result.Details.Normal);



        GameObject _cursor = GameObject.Find("CursorPress");

        if (result != null)
        {
            // The local effect uses the CursorPress object's pose, while other clients get the
            // pointer hit point and normal rotation.
            Instantiate(fx, _cursor.transform.position, _cursor.transform.rotation);
            view.RPC("SharePointer", RpcTarget.Others, spawnPosition, spawnRotation);
        }

    }

    [PunRPC]
    public void SharePointer(Vector3 spawnPosition, Quaternion spawnRotation)
    {
        Instantiate(fx, spawnPosition, spawnRotation);
    }
}
