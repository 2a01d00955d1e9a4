/*
 * Gives a networked player object its model. The owner broadcasts the avatar URL as a buffered
 * RPC, and every client, including later joiners, downloads that model, copies its eye positions
 * and mesh onto this object, and enables the rig. Each finished avatar registers in
 * AvatarManager.loadedAvatars, which the manager uses to remove avatars of players no longer in
 * the room.
 */
using UnityEngine;
using Photon.Pun;
using ReadyPlayerMe.Core;

public class NetworkAvatar : MonoBehaviour
{
    [Header("Avatar Ayarları")]
    [SerializeField] private AvatarConfig avatarConfig;

    public PhotonView photonView;
    /// <summary>
    /// Eye bones found in this object's own hierarchy during Awake; the downloaded model's eye
    /// offsets are copied onto them.
    /// </summary>
    private Transform leftEye;
    private Transform rightEye;

    public IKTargetFollowVRRig vrRig;
    public AvatarName avatarName;

    /// <summary>
    /// Set by AvatarManager from PlayerPrefs before LoadAvatar is called.
    /// </summary>
    public string permanentId;

    [SerializeField] private float retryInterval = 1.0f;
    [SerializeField] private int maxRetries = 3;
    private bool isAvatarLoaded = false;

    private void Awake()
    {
        photonView = GetComponent<PhotonView>();

        leftEye = AvatarBoneHelper.GetLeftEyeBone(transform, true);
        rightEye = AvatarBoneHelper.GetRightEyeBone(transform, true);

        if (avatarName == null)
        {
            avatarName = GetComponent<AvatarName>();
        }
    }

    private void OnEnable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
    }

    public void LoadAvatar(string url)
    {
        // Only the owning client broadcasts, and only until a load succeeds; AllBuffered lets
        // players who join later receive the URL too.
        if (photonView.IsMine && !isAvatarLoaded)
        {
            // Tüm oyunculara RPC gönder
            photonView.RPC("RPC_SetPlayerAvatar", RpcTarget.AllBuffered, url);
        }
        else
        {
            Debug.Log("[NetworkAvatar] avatar already loaded");
        }

    }

    [PunRPC]
    private void RPC_SetPlayerAvatar(string incomingUrl)
    {
        isAvatarLoaded = false;
        AvatarObjectLoader avatarObjectLoader = new AvatarObjectLoader(true);
        avatarObjectLoader.AvatarConfig = avatarConfig;

        if (gameObject == null) return;
        avatarObjectLoader.LoadAvatar(incomingUrl);


        avatarObjectLoader.OnCompleted += (_, args) =>
        {
            if (args.Avatar != null)
            {
                // The downloaded model is kept at zero scale while its bones are read, then
                // restored to full scale before the mesh transfer.
                args.Avatar.transform.localScale = Vector3.zero;
            }

            // The handler may fire after this avatar was destroyed, in which case nothing is
            // copied.
            if (this == null || gameObject == null)
            {
                return;
            }

            if (leftEye != null && rightEye != null)
            {
                leftEye.localPosition = AvatarBoneHelper.GetLeftEyeBone(args.Avatar.transform, true).localPosition;
                rightEye.localPosition = AvatarBoneHelper.GetRightEyeBone(args.Avatar.transform, true).localPosition;
            }

            if (gameObject == null)
            {
                return;
            }

            if (args.Avatar != null)
            {
                args.Avatar.transform.localScale = Vector3.one;
            }
            // The model's mesh is moved onto this object, and the downloaded copy is then
            // discarded.
            AvatarMeshHelper.TransferMesh(args.Avatar, gameObject);
            Destroy(args.Avatar);

            // Mesh transferi olduysa avatar hazır
            this.vrRig.enabled = true;
            // HasMesh decides the loaded flag; a failed transfer leaves it false, so LoadAvatar
            // can broadcast again.
            if (HasMesh())
            {
                isAvatarLoaded = true;
                Debug.Log("[NetworkAvatar] Mesh transfer başarılı.");
            }
            else
            {
                isAvatarLoaded = false;
                Debug.LogWarning("[NetworkAvatar] Mesh transfer olmadı, retry bekleniyor.");
            }

            // The avatar is registered even when the mesh transfer failed.
            AvatarManager.instance.loadedAvatars.Add(this);
        };
    }

    /// <summary>
    /// Returns true if any child, including inactive ones, has a skinned mesh renderer with a
    /// shared mesh or an enabled MeshRenderer.
    /// </summary>
    private bool HasMesh()
    {
        var skinned = GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (var sm in skinned)
        {
            if (sm.sharedMesh != null)
                return true;
        }

        var meshRends = GetComponentsInChildren<MeshRenderer>(true);
        foreach (var mr in meshRends)
        {
            if (mr.enabled)
                return true;
        }
        return false;
    }
}
