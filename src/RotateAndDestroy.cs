/*
 * Spins this object about its z axis at rotationSpeed degrees per second; parentObject is
 * destroyed 3 seconds after Start.
 */
using Photon.Pun;
using UnityEngine;

public class RotateAndDestroy : MonoBehaviour
{
    public GameObject parentObject;
    public float rotationSpeed = -180f;

    void Start()
    {
        Destroy(parentObject, 3f);
    }
    // Update is called once per frame
    void Update()
    {
        transform.Rotate(Vector3.forward, rotationSpeed * Time.deltaTime);
    }
}
