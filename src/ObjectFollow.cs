using UnityEngine;
using Photon.Pun;

/// <summary>
/// On the owner's copy, keeps a fixed world offset from the main camera, measured at Start.
/// </summary>
public class ObjectFollow : MonoBehaviour
{
    Camera camera;
    Transform target;
    Vector3 offset;
    PhotonView view;


    // Start is called before the first frame update
    void Start()
    {
        view = GetComponent<PhotonView>();
        var mainCamera = Camera.main;
        // Other copies keep target unset, so Update never moves them.
        if (view.IsMine)
        { 
            this.target = mainCamera.transform;
            // The offset is in world space, so turning the camera does not swing the object around
            // it.
            this.offset = transform.position - this.target.position;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (view.IsMine)
        {
            if (target != null)
            {
                transform.position = target.position + offset;
            }
        }
    }
}
