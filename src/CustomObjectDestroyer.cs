/*
 * On any trigger contact, plays an optional sound and then destroys the entering object. It uses
 * Photon when connected and owning that object's PhotonView, and a local destroy otherwise.
 * Finally it asks the scene object spawner to clear its null entries.
 */
using Photon.Pun;
using UnityEngine;

public class CustomObjectDestroyer : MonoBehaviour
{
    [Tooltip("Optional sound to play at the trigger's position when an object is destroyed.")]
    public AudioClip destroySound;

    [Tooltip("AudioSource used to play the sound. If null, one will be created automatically.")]
    public AudioSource audioSource;

    private void OnTriggerEnter(Collider other)
    {
        Debug.Log(other.gameObject);
        GameObject target = other.gameObject;

        // Play sound at trigger position
        if (destroySound != null)
        {
            if (audioSource != null)
            {
                audioSource.PlayOneShot(destroySound);
            }
            else
            {
                // Without an assigned AudioSource, a temporary source plays the clip at the
                // trigger's position.
                AudioSource.PlayClipAtPoint(destroySound, transform.position);
            }
        }
        
        PhotonView photonView = target.GetComponent<PhotonView>();
        
        if (PhotonNetwork.IsConnected && photonView != null && photonView.IsMine)
        {
            PhotonNetwork.Destroy(target);
        }
        else
        {
            Destroy(target);
        }
        
        CustomSceneObjectSpawner.instance.ClearNull();
    }
}
