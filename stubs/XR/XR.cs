// Stand-in for Unity XR (XR Core Utils, AR Foundation): the rig origin and the AR session.
namespace Unity.XR.CoreUtils
{
    using UnityEngine;

    public class XROrigin : MonoBehaviour
    {
        public GameObject Camera;

        // Moves the rig so that its camera ends at the given world position.
        public bool MoveCameraToWorldLocation(Vector3 desiredWorldLocation)
        {
            Transform cam = Camera != null ? Camera.transform : transform;
            transform.position += desiredWorldLocation - cam.position;
            return true;
        }
    }
}

namespace UnityEngine.XR.ARFoundation
{
    public class ARSession : MonoBehaviour
    {
        public void Reset()
        {
            Debug.Log("ARSession.Reset");
        }
    }
}
