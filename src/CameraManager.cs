using UnityEngine;

/// <summary>
/// Adjusts every camera found at Start.
/// </summary>
public class CameraManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Camera[] cameras = FindObjectsOfType<Camera>();

        foreach (Camera cam in cameras)
        {
            // Every camera except one named "PIP Camera" hides the Player layer and gets a field
            // of view of 50.
            if (cam.name != "PIP Camera")
            {
                int playerLayer = LayerMask.NameToLayer("Player");
                // NameToLayer returns -1 when no layer named "Player" exists.
                if (playerLayer != -1)
                {
                    cam.cullingMask &= ~(1 << playerLayer);
                }

                cam.fieldOfView = 50;
            }
        }
    }
}
