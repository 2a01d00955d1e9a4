/*
 * Start and Update are empty, so the component does nothing at run time.
 */
using UnityEngine;

public class TriggerEnableDisableObject : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
