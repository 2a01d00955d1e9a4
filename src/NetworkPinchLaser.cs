using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;                  // PhotonNetwork, PhotonView için
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 1) Yalnızca MasterClient el jestini işler ve lazeri oluşturur. 
/// 2) “Projection” jesti algılandığında avatar ve tüm objelere "GoesThrough" layer'ı verilir, 
///    “Projection” gelmediğinde "Default" layer geri yüklenir.
/// 3) El işaretçisiyle (index-fingertip gizmo) canlı bir lazer (cone) oluşturur; 
///    ağ üzerinden RPC ile diğer oyunculara iletilmesini sağlar.
/// 4) Gizmo için doğrudan origin/direction değerlerini tutar:
///    gizmoRayStart, gizmoRayDir.
/// </summary>
public class NetworkPinchLaser : MonoBehaviourPun, IMixedRealityHandJointHandler
{
    [Header("Lazer Prefab’ı")]
    public GameObject laserPrefab;      // Inspector’dan atayacağınız prefab

    [Header("El seçimi")]
    public Handedness hand = Handedness.Right;

    [Header("Temas Tag’i")]
    public string interactableTag;      // Lazerin çarptığı “interactable” tag’i

    public LayerMask interactableLayer;

    [Header("Lazer uzunluğu (m)")]
    public float laserLength = 5f;

    /// <summary>
    /// View ID of the networked laser, or -1 while none exists; sent with each RPC so remote
    /// clients can find their copy.
    /// </summary>
    private int laserViewId = -1;

    // Runtime’da oluşan lokal lazer GameObject’ı
    private GameObject localLaser;

    private GameObject lastHitParent;

    // Gizmo için sadece son origin & direction değerlerini saklıyoruz
    private Vector3 gizmoRayStart;
    private Vector3 gizmoRayDir;

    private string currentSceneName;

    [SerializeField]
    private YeniGestureDetection handGesture;

    [SerializeField]
    private GameObject rayGameObject;

    [SerializeField]
    private GameObject cursorFocusGameObject;

    /// <summary>
    /// Reference to the user's playspace, the parent object to the AR Camera
    /// </summary>
    [SerializeField]
    private Transform playspace;

    [SerializeField]
    private Transform rightFingerTip;
    /// <summary>
    /// When true, the gizmo line starts at rightFingerTip instead of the tracked index tip; the
    /// networked laser always uses the index tip.
    /// </summary>
    public bool isOriginChanged = false;
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))   // Key "P"
        {
            isOriginChanged = !isOriginChanged;
        }
    }

    private void Start()
    {

        // Assumes the main camera is parented under the playspace; layer switching recolours
        // everything under it.
        playspace = Camera.main.transform.parent;
    }

    private void OnEnable()
    {
        // Register etmek olayı dinlemeye yarar. Deregister etmek ise dinlemeyi bırakır. OnEnable ve OnDisable'ın bunun için
        // kullanılması gerekir.
        CoreServices.InputSystem?.RegisterHandler<IMixedRealityHandJointHandler>(this);

    }

    private void OnDisable()
    {
        CoreServices.InputSystem?.UnregisterHandler<IMixedRealityHandJointHandler>(this);
    }

    /// <summary>
    /// The hand named "Right_RiggedHandRight(Clone)" and its whole subtree keep their layer, since
    /// recursion stops there too.
    /// </summary>
    public void SetLayerRecursively(GameObject obj, int layer)
    {
        // 1) Layer'ı set et
        if (obj.name != "Right_RiggedHandRight(Clone)")
        {
            obj.layer = layer;
        }
        // 2) Eğer transform'un child'ları varsa, onlara da recursively devam et
        if (obj.name != "Right_RiggedHandRight(Clone)")
        {
            foreach (Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }
    }

    /// <summary>
    /// MRTK Hand Joint Handler
    /// </summary>
    public void OnHandJointsUpdated(InputEventData<IDictionary<TrackedHandJoint, MixedRealityPose>> eventData)
    {
        if (rayGameObject == null)
        {
            rayGameObject = GameObject.Find("Right_ShellHandRayPointer(Clone)");
        }

        if (cursorFocusGameObject == null)
        {
            cursorFocusGameObject = GameObject.Find("Right_ShellHandRayPointer(Clone)_Cursor");
        }

        // The laser logic runs only in the scene named "Lansman"; in other scenes the handler does
        // nothing after the pointer lookups.
        currentSceneName = SceneManager.GetActiveScene().name;

        if (currentSceneName == "Lansman")
        {
            // Gesture recognition runs before the master-client check, so every client pays for it
            // on every joint update.
            string gestureName = handGesture.RecognizeGestureData(hand).name;  

            // 1) Sadece MasterClient ve seçili el kontrolü
            if (!PhotonNetwork.IsMasterClient || eventData.Handedness != hand)
            return;

            var joints = eventData.InputData;
            // Both the index tip and the palm pose are needed; if either is untracked this frame,
            // the laser is left as it was.
            if (!joints.TryGetValue(TrackedHandJoint.IndexTip, out var indexPose) ||
                !joints.TryGetValue(TrackedHandJoint.Palm, out var palmPose))
                return;

            Vector3 rayStart = indexPose.Position;
            // Direction comes from the palm, not the finger, so the beam points where the hand
            // faces while starting at the fingertip.
            Vector3 rayDir = palmPose.Forward.normalized;

            gizmoRayStart = isOriginChanged ? rightFingerTip.position : rayStart;
            gizmoRayDir = rayDir;

            // 2) Sadece lazeri yaratıyoruz: PhotonView sahibi sadece bir istemci
            if (!photonView.IsMine)
                return;

            if (gestureName.Contains("Projection"))
            {
                // Layer 6 is applied to the whole playspace every frame the gesture holds, not
                // just on entry.
                SetLayerRecursively(playspace.gameObject, 6);

                // Lazer yoksa Instantiate
                if (localLaser == null)
                {
                    localLaser = PhotonNetwork.Instantiate(laserPrefab.name, rayStart,
                                                           Quaternion.LookRotation(rayDir));
                    laserViewId = localLaser.GetComponent<PhotonView>().ViewID;
                }

                // Lazeri başlat/konumlandır
                localLaser.transform.SetPositionAndRotation(rayStart, Quaternion.LookRotation(rayDir));
                UpdateLaser(localLaser, rayStart, rayDir);
                // Unbuffered: late joiners get positions only from later updates, which keep
                // arriving while the gesture holds.
                photonView.RPC(nameof(RPC_UpdateLaser), RpcTarget.Others, rayStart, rayDir, laserViewId);
            }
            else
            {
                // Lazer varsa yok et
                if (localLaser != null)
                {
                    PhotonNetwork.Destroy(localLaser);
                    // Buffered, so a client joining later also removes the laser for this view ID.
                    photonView.RPC(nameof(RPC_DestroyLaser), RpcTarget.OthersBuffered, laserViewId);
                    localLaser = null;
                    laserViewId = -1;
                }
                // Layer 0 is restored every frame without the gesture, even when no laser existed.
                SetLayerRecursively(playspace.gameObject, 0);
            }
        }
    }

    /// <summary>
    /// Scene view’de elin origin & direction çizgisini gösterir.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (Application.isPlaying && gizmoRayDir != Vector3.zero)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(gizmoRayStart, gizmoRayStart + gizmoRayDir * laserLength);
        }
    }

    /// <summary>
    /// Verilen lazer GameObject’ının LineRenderer’ını yeni start & direction değerlerine göre yeniler.
    /// </summary>
    private void UpdateLaser(GameObject laser, Vector3 start, Vector3 dir)
    {
        LineRenderer lr = laser.GetComponent<LineRenderer>();
        if (lr == null)
            return;

        lr.SetPosition(0, start);
        // The end point is laserLength metres along dir; with the default of 5 and dir = (0,0,1),
        // it ends at start + (0,0,5).
        lr.SetPosition(1, start + dir * laserLength);
    }

    /// <summary>
    /// Diğer oyunculardaki kopyaları güncelleyen RPC.
    /// </summary>
    [PunRPC]
    private void RPC_UpdateLaser(Vector3 start, Vector3 dir, int viewId)
    {
        // Lokal lazer yoksa ama viewId haberi geldiyse, bu istemci için obje oluşturulmamış olabilir.
        if (localLaser == null && viewId != -1)
        {
            // Remote clients have no local reference, so the first update binds to the networked
            // instance by view ID.
            PhotonView pv = PhotonView.Find(viewId);
            if (pv != null)
            {
                localLaser = pv.gameObject;
            }
        }

        if (localLaser != null)
        {
            UpdateLaser(localLaser, start, dir);
        }
    }

    /// <summary>
    /// Diğer oyunculardaki kopyayı imha eden RPC.
    /// </summary>
    [PunRPC]
    private void RPC_DestroyLaser(int viewId)
    {
        PhotonView pv = PhotonView.Find(viewId);
        if (pv != null)
        {
            // Removes only this client's copy; the owner's PhotonNetwork.Destroy handles the
            // networked removal.
            Destroy(pv.gameObject);    // Doğrudan Destroy() kullanıyoruz, PhotonNetwork.Destroy(GameObject) değil.
        }
    }


}
