/*
 * Empty component with no-op Start and Update methods.
 */
using UnityEngine;

public class ActivateButton : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
