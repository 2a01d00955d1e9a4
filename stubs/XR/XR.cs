// Stand-in for Unity XR (XR Core Utils, AR Foundation): the rig origin, the AR session and the
// planes the device stand-in detects.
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
    using System;
    using System.Collections.Generic;

    public class ARPlane : MonoBehaviour
    {
    }

    public struct ARPlanesChangedEventArgs
    {
        public List<ARPlane> added { get; set; }
    }

    // Makes a plane of planePrefab for each plane the device finds and tells of it.
    public class ARPlaneManager : MonoBehaviour
    {
        public GameObject planePrefab;
        public event Action<ARPlanesChangedEventArgs> planesChanged;

        // Stand-in only: the device finds a horizontal plane at that height; returns how many
        // plane managers added it.
        public static int Detect(float height)
        {
            ARPlaneManager[] managers = FindObjectsOfType<ARPlaneManager>();
            foreach (ARPlaneManager manager in managers)
            {
                GameObject go = manager.planePrefab != null ? Instantiate(manager.planePrefab) : new GameObject("ARPlane");
                go.transform.position = new Vector3(0f, height, 0f);
                ARPlane plane = go.GetComponent<ARPlane>() ?? go.AddComponent<ARPlane>();
                manager.planesChanged?.Invoke(new ARPlanesChangedEventArgs { added = new List<ARPlane> { plane } });
            }
            return managers.Length;
        }
    }

    public class ARSession : MonoBehaviour
    {
        public void Reset()
        {
            Debug.Log("ARSession.Reset");
        }
    }
}
