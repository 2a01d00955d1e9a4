/*
 * Holds an avatar address and an avatar object, and destroys the avatar when this component is
 * destroyed.
 */
using UnityEngine;
using GLTFast;
using Photon.Pun;
using ReadyPlayerMe.PhotonSupport;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using UnityEngine.UIElements;

public class LoadAvatar : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Set this to the URL or shortcode of the Ready Player Me Avatar you want to load.")]
    string avatarUrl = "https://models.readyplayer.me/65f2ec5a5c815d02430f2226.glb";
    private GameObject avatar;
    void Start()
    {
    }
    private void OnDestroy()
    {
        // Destroy the avatar after the scene changes
        if (avatar != null)
        {
            Destroy(avatar);
        }
    }
    /// <summary>
    /// Checks every frame, so a RigBuilder is added on the first frame the avatar exists without
    /// one; later frames find it and add nothing.
    /// </summary>
    void Update()
    {
        if (avatar != null && !avatar.GetComponent<RigBuilder>())
        {
            avatar.AddComponent<RigBuilder>();
        }
    }

    private bool TryAddRigBuilder()
    {
        if (avatar != null)
        {
            avatar.AddComponent<RigBuilder>();
            return true;
        }
        return false;
    }
}
