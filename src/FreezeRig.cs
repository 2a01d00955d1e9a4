/*
 * Calls DeactivateMovement on the assigned WebGLController every frame while this object is
 * active.
 */
using UnityEngine;

public class FreezeRig : MonoBehaviour
{
    public WebGLController webglcontroller;
    private void Update() {
        if(gameObject.activeSelf)
            webglcontroller.DeactivateMovement();
    }
}
