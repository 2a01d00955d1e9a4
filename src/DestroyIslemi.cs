using Photon.Pun;
using UnityEngine;

public class DestroyIslemi : MonoBehaviour
{
    public bool isMasterClientOnly;
    public bool isPhoton;
    // Start is called before the first frame update
    private void Start()
    {
        // Runs at Start, so an object with a PhotonView is destroyed over the network whatever
        // value isPhoton had in the inspector, and one without is destroyed locally.
        isPhoton = GetComponent<PhotonView>() != null;
    }

    /// <summary>
    /// When isPhoton is set, an object with no PhotonView is left in place. The log line runs in
    /// every case except the master-only early return.
    /// </summary>
    public void OnDestroyObject()
    {
        
        if (isMasterClientOnly)
        {
            if (!PhotonNetwork.IsMasterClient) return;
        }

        if (isPhoton)
        {
            if (gameObject.GetComponent<PhotonView>() != null)
            {
                PhotonNetwork.Destroy(gameObject);
            }
        }
        else
        {
            Destroy(gameObject);
        }
        Debug.LogError("OBJECT DESTROYED: " + gameObject.name);
    }

    public void OnDestroyProduct()
    {
        // Refuses to clear models while one is still loading.
        if (ProductAPIManager.instance.isLoadingModel)
        {
            Debug.Log("Already Loading GLTF Model");
            return;
        }
        ProductAPIManager.instance.Destroy3DModels();
    }
}
