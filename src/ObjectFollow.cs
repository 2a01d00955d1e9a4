using UnityEngine;
using Photon.Pun;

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
        var target = Camera.main;
        if (view.IsMine)
        { 
            this.target = target.transform;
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
