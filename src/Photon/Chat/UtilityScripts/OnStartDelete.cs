using UnityEngine;

namespace Photon.Chat.UtilityScripts
{
    /// <summary>
    /// Simple script that destroys its gameObject on startup.
    /// </summary>
    public class OnStartDelete : MonoBehaviour
    {
        /// <summary>
        /// Called on the frame when a script is enabled just before any of the Update methods are called the first time.
        /// </summary>
        void Start()
        {
            // Destroy takes effect at the end of the frame, so other scripts still see the object
            // during this frame.
            Destroy(this.gameObject);
        }
    }
}
