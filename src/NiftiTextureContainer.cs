/*
 * Holds a 3D texture, a mesh renderer and a save flag for other scripts to use.
 */
using UnityEngine;

public class NiftiTextureContainer : MonoBehaviour
{
    public Texture3D dataTexture;
    public bool isSaveToDisk;
    public MeshRenderer rend;
}
