using UnityEngine;
using Microsoft.MixedReality.Toolkit.Utilities;

namespace Microsoft.MixedReality.Toolkit.Experimental.SurfacePulse
{
    /// <summary>
    /// Class that hides a holographic UI upon deployment.
    /// </summary>
    public class HideOnDevice : MonoBehaviour
    {
        void Start()
        {
            // Stays visible only in the editor; in player builds the object is deactivated.
            if (!Application.isEditor)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
