/*
 * Drives a networked humanoid avatar from a VR or mixed-reality rig. On the owning client,
 * LateUpdate reads the camera and the MRTK wrist joints and places and yaws the avatar under the
 * head target. It clamps each hand to a box and an Euler range in the avatar's local space, then
 * sends head and hand poses to other clients through a throttled Photon RPC. Remote copies receive
 * those poses in UpdateHandTransforms and apply the same clamping. Update eases the per-hand IK
 * weights toward the active flags, FixedUpdate turns camera motion into locomotion floats, and
 * OnAnimatorIK applies hand goals, elbow hints and ground-snapped foot goals.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine.SceneManagement;

/// <summary>
/// Expects a PhotonView on the same object: Start caches it, and the frame methods branch on its
/// IsMine to split owner work from remote work.
/// </summary>
public class IKTargetFollowVRRig : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Keys for GetOffset's from/to table of vertical hand offsets.
    /// </summary>
    public enum PlatformType { Quest, Holo, Normal, Android, WebGL }
    
    /// <summary>
    /// Fraction of the remaining yaw gap closed each LateUpdate by Quaternion.Lerp; at 0.1 a 30°
    /// gap shrinks to 27° after one frame, 0 freezes the yaw and 1 snaps to it.
    /// </summary>
    [Space(40)]
    [Range(0,1)]
    public float turnSmoothness = 0.1f;
    /// <summary>
    /// Start sets vrTarget to the main camera. The avatar's x and z follow ikTarget, which remote
    /// copies overwrite from the RPC; Map is called on the owner once per LateUpdate.
    /// </summary>
    public VRMap head;
    /// <summary>
    /// UpdateHandTransform tells left from right by comparing its string argument with these two
    /// values, so they must differ or both calls take the left branches.
    /// </summary>
    public string rightHandObj = "rightHandObj";
    public string leftHandObj = "leftHandObj";
    [Space(20)]
    public GameObject lansmanOffsetActivator;
    [Space(20)]
    [SerializeField] private Animator animator;

    /// <summary>
    /// Set on the owner from the tracking state and on remote copies from the RPC; Update eases the
    /// matching IK weight toward 1 when true and 0 when false.
    /// </summary>
    public bool leftIkActive;
    public bool rightIkActive;

    /// <summary>
    /// World-space IK goals read by OnAnimatorIK. The owner smooths them toward the tracked wrist;
    /// a remote copy sets them from each RPC. They keep their last value while a hand is untracked,
    /// so a fading weight blends out from the last pose.
    /// </summary>
    public Vector3 leftHandPos;
    public Quaternion leftHandRot;
    public Vector3 rightHandPos;
    public Quaternion rightHandRot;
    
    /// <summary>
    /// Position limits are metres in the avatar root's local space; rotation limits are signed
    /// degrees of the hand rotation relative to the root rotation. With these defaults, a local x
    /// of 0.7 becomes 0.5 and a relative pitch of 120° becomes 90°.
    /// </summary>
    [Header("Left Hand IK Constraints")]
    public Vector3 leftHandPositionMinLimits = new Vector3(-0.5f, -0.5f, -0.5f);
    public Vector3 leftHandPositionMaxLimits = new Vector3(0.5f, 0.5f, 0.5f);
    public Vector3 leftHandRotationMinLimits = new Vector3(-90f, -90f, -90f);
    public Vector3 leftHandRotationMaxLimits = new Vector3(90f, 90f, 90f);

    [Header("Right Hand IK Constraints")]
    public Vector3 rightHandPositionMinLimits = new Vector3(-0.5f, -0.5f, -0.5f);
    public Vector3 rightHandPositionMaxLimits = new Vector3(0.5f, 0.5f, 0.5f);
    public Vector3 rightHandRotationMinLimits = new Vector3(-90f, -90f, -90f);
    public Vector3 rightHandRotationMaxLimits = new Vector3(90f, 90f, 90f);
    
    /// <summary>
    /// Weight given to both elbow hints in every IK pass; 0 leaves the elbow to the solver's
    /// default bend.
    /// </summary>
    [Header("Elbow Bend Constraint")]
    [Range(0f, 1f)]
    public float elbowBendStrength = .4f;
    /// <summary>
    /// Distance of the elbow hint from the upper-arm bone, sideways along the bone's right axis,
    /// plus 30% of it backward along its forward axis.
    /// </summary>
    [Range(0.05f, 0.8f)]
    public float elbowHintDistance = 0.15f;

    /// <summary>
    /// Hand offsets are added to the wrist joint's world position before the clamp, without
    /// rotating them by the avatar.
    /// </summary>
    [Space(20)]
    public Vector3 leftHandPosOffset;
    public Vector3 rightHandPosOffset;
    /// <summary>
    /// Multiplied on the right of the hand rotation, so it turns about the hand's own axes; it is
    /// applied before clamping on both the owner and the RPC path.
    /// </summary>
    public Vector3 handRotationOffset = new Vector3(-60f, 0f, 0f);
    public Vector3 handPositionExtendsPositive;
    public Vector3 handPositionExtendsNegative;
    /// <summary>
    /// Layers tested by the foot raycasts in OnAnimatorIK.
    /// </summary>
    public LayerMask layerMask;
    /// <summary>
    /// The foot ray starts this far below the foot and runs DistanceToGround + 1 upward, and a hit
    /// point is raised by the same amount; with 0.1, a Ground hit at y = 0 puts the foot goal at y
    /// = 0.1.
    /// </summary>
    [Range(0, 1f)]
    public float DistanceToGround;
    /// <summary>
    /// Camera movement per fixed step below this counts as standing still. Because lastPosition
    /// then stays put, slow drift accumulates until it passes the threshold and is reported as one
    /// step's velocity.
    /// </summary>
    [Range(0, 0.3f)]
    public float positionUpdateThreshold;
    /// <summary>
    /// Lerp fraction per fixed step toward the new velocity; 0.6 closes 60% of the gap each step.
    /// </summary>
    public float smoothFactor = 0.6f;

    /// <summary>
    /// Starts at the zero vector, so the first owner FixedUpdate measures the camera's whole
    /// distance from the world origin as one delta.
    /// </summary>
    private Vector3 lastPosition;
    private Vector3 velocity;
    private Vector3 smoothedVelocity;
    
    public Vector3 headBodyPositionOffset;
    public float headBodyYawOffset;
    
    /// <summary>
    /// SwapMaterial switches between these two materials. If originalMaterial is not set in the
    /// inspector, LateUpdate captures it from the mesh's first valid material.
    /// </summary>
    [Space(20)]
    public SkinnedMeshRenderer avatarSkinnedMesh;
    public Material proximityMaterial;
    public Material originalMaterial;

    [Space(20)]
    private PhotonView view;

    public GameObject character;
    private bool handsInitialized = false;
    
    /// <summary>
    /// Camera.main is captured once in Start; its transform is both the head's vrTarget and the
    /// source of the locomotion velocity.
    /// </summary>
    private Camera mainCamera;
    /// <summary>
    /// Eased IK weights in the 0 to 1 range that OnAnimatorIK applies to both the position and the
    /// rotation of each hand goal.
    /// </summary>
    private float currentLeftWeight;
    private float currentRightWeight;
    /// <summary>
    /// Copied from the origin point in each Update. Its y sets the avatar's height in LateUpdate,
    /// except for the master client in the Lansman scene.
    /// </summary>
    private Vector3 bodyPos;
    /// <summary>
    /// Set by the sceneLoaded handler from Awake, or by Start as a fallback.
    /// </summary>
    private Transform originTransform;
    public Vector3 lansmanOffset = new Vector3();
    /// <summary>
    /// Its LoadAvatar is called once, three seconds after Start.
    /// </summary>
    public NetworkAvatar networkAvatar;
    /// <summary>
    /// The Lerp fraction per frame is deltaTime × handLerpSpeed; at 12 and 60 fps that is 0.2 of
    /// the gap per frame. Once the product reaches 1, Lerp and Slerp clamp it and the hand snaps.
    /// </summary>
    [Header("Hand Interpolation")]
    [Tooltip("0 = ani geçiş, 20 = çok yumuşak")]
    public float handLerpSpeed = 12f;
    /// <summary>
    /// Its reciprocal is the SmoothDamp time: 6 gives about 0.167 s for fading a hand in and half
    /// that for fading it out.
    /// </summary>
    [SerializeField] private float ikTransitionSpeed = 6f;
    
    /// <summary>
    /// Provided by the MRTK input system in Start; while it is null, UpdateHandTransform treats
    /// both hands as untracked.
    /// </summary>
    private IMixedRealityHandJointService handJointService;
    /// <summary>
    /// SmoothDamp velocity state, which must persist between frames for the easing to stay
    /// continuous.
    /// </summary>
    private float leftVelocity = 0f;
    private float rightVelocity = 0f;
    private bool pipParentSet;
    /// <summary>
    /// Assigns through sharedMaterial, so no per-renderer material instance is created.
    /// </summary>
    public void SwapMaterial(bool isProximity)
    {
        avatarSkinnedMesh.sharedMaterial = isProximity ? proximityMaterial : originalMaterial;
    }
    /// <summary>
    /// Stops further capture attempts once a valid original material has been stored.
    /// </summary>
    private bool isOriginalMaterialSet = false;
    /// <summary>
    /// Sends are also gated by LateUpdate frames: at 30 fps, frames come every 33 ms, so a send
    /// happens every second frame, about every 66 ms or 15 per second.
    /// </summary>
    private float nextRpcTime = 0f;
    private const float rpcInterval = 0.05f; // 50ms: saniyede 20 defa gönderilir

    public bool isHandOffsetMoveLocal = false;
    /// <summary>
    /// Added in world space to each received hand position before the receiver clamps it.
    /// </summary>
    public Vector3 handOffsetRPC;
    /// <summary>
    /// One vertical hand offset per sending/receiving platform pair, looked up by GetOffset.
    /// </summary>
    [Header("RPC Hand Position Offsets")]
    [Range(-1.5f, 1.5f)] public float yHandOffsetQuestToHolo;
    [Range(-1.5f, 1.5f)] public float yHandOffsetQuestToNormal;
    [Range(-1.5f, 1.5f)] public float yHandOffsetQuestToAndroid;
    [Range(-1.5f, 1.5f)] public float yHandOffsetQuestToWebGL;
    [Range(-1.5f, 1.5f)] public float yHandOffsetQuestToQuest;

    [Range(-1.5f, 1.5f)] public float yHandOffsetHoloToQuest;
    [Range(-1.5f, 1.5f)] public float yHandOffsetHoloToNormal;
    [Range(-1.5f, 1.5f)] public float yHandOffsetHoloToAndroid;
    [Range(-1.5f, 1.5f)] public float yHandOffsetHoloToWebGL;
    [Range(-1.5f, 1.5f)] public float yHandOffsetHoloToHolo;

    [Range(-1.5f, 1.5f)] public float yHandOffsetNormalToQuest;
    [Range(-1.5f, 1.5f)] public float yHandOffsetNormalToHolo;
    [Range(-1.5f, 1.5f)] public float yHandOffsetNormalToAndroid;
    [Range(-1.5f, 1.5f)] public float yHandOffsetNormalToWebGL;
    [Range(-1.5f, 1.5f)] public float yHandOffsetNormalToNormal;

    [Range(-1.5f, 1.5f)] public float yHandOffsetAndroidToQuest;
    [Range(-1.5f, 1.5f)] public float yHandOffsetAndroidToHolo;
    [Range(-1.5f, 1.5f)] public float yHandOffsetAndroidToNormal;
    [Range(-1.5f, 1.5f)] public float yHandOffsetAndroidToWebGL;
    [Range(-1.5f, 1.5f)] public float yHandOffsetAndroidToAndroid;
    
    [Range(-1.5f, 1.5f)] public float yHandOffsetWebGLToQuest;
    [Range(-1.5f, 1.5f)] public float yHandOffsetWebGLToHolo;
    [Range(-1.5f, 1.5f)] public float yHandOffsetWebGLToNormal;
    [Range(-1.5f, 1.5f)] public float yHandOffsetWebGLToAndroid;
    [Range(-1.5f, 1.5f)] public float yHandOffsetWebGLToWebGL;


    
    /// <summary>
    /// Awake runs before Start, so the handler is registered before Start's fallback lookup of
    /// OriginPoint.
    /// </summary>
    private void Awake()
    {
        // Lansman sahnesi aktifse this.lansmanOffsetActivato gameobjectini aktiflestir, değilse pasif yap.
        if (lansmanOffsetActivator != null)
        {
            lansmanOffsetActivator.SetActive(SceneManager.GetActiveScene().name == "Lansman");
        }
        // Runs on every later scene load, so originTransform follows the OriginPoint of the newly
        // loaded scene.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            var originPoint = GameObject.Find("OriginPoint");
            if (originPoint != null)
            {
                originTransform = originPoint.transform;
            }
            else
            {
                Debug.LogWarning("OriginPoint nesnesi sahnede bulunamadı.");
            }
            
        }; 
    }

    void Start()
    {
        handJointService = CoreServices.GetInputSystemDataProvider<IMixedRealityHandJointService>();
        view = GetComponent<PhotonView>();
        mainCamera = Camera.main;
         // Fallback for when no sceneLoaded callback has set the origin yet.
         if (originTransform == null)
         {
             originTransform = GameObject.Find("OriginPoint").transform;
         }

        if (mainCamera != null)
        {
            Debug.Log("Kamera bulundu!");   
            // The camera's yaw later drives the body yaw in LateUpdate.
            head.vrTarget = mainCamera.GetComponent<Transform>();
        }
        else
        {
            Debug.Log("Kamera bulunamadı");
        }

        // The owner puts its own avatar on the Teacher layer (master client) or the Player layer
        // and clears that bit from its camera's culling mask, so the local user does not see their
        // own body; for layer 9, the mask is ANDed with ~(1 << 9).
        if (view.IsMine)
        {
            string layerName = PhotonNetwork.IsMasterClient ? "Teacher" : "Player";
            SetLayerRecursively(character, LayerMask.NameToLayer(layerName));
            mainCamera.cullingMask &= ~(1 << LayerMask.NameToLayer(layerName));
        }
        else
        {
            // Every avatar this client does not own goes on the HideOnPIP layer.
            SetLayerRecursively(character, LayerMask.NameToLayer("HideOnPIP"));
        }
        StartCoroutine(LoadAvatarDelayed());
    }
    /// <summary>
    /// Waits three seconds of scaled time, then passes the fixed id string to LoadAvatar unchanged.
    /// </summary>
    IEnumerator LoadAvatarDelayed()
    {
        yield return new WaitForSeconds(3f);
        networkAvatar.LoadAvatar("66913230d77fc1238cb0aa6b");
    }

    void Update()
    {
        // Update runs before LateUpdate in the same frame, so the height placement there uses this
        // frame's origin position.
        bodyPos = originTransform.position;
        
        // IKAktiflik kontrolü
        float targetLeft = leftIkActive ? 1f : 0f;
        float targetRight = rightIkActive ? 1f : 0f;

        // Despite its name, this is a SmoothDamp time in seconds; Max keeps the division finite,
        // so an ikTransitionSpeed of 0 gives a 10000 s smooth time and the weights barely move.
        float baseSpeed = 1f / Mathf.Max(0.0001f, ikTransitionSpeed);
        
        float openMultiplier = 0.5f;

        // When the weight is above its target, which means the hand is fading out, the smooth time
        // is halved; at speed 6 that gives 0.083 s instead of 0.167 s.
        float leftSmoothTime = currentLeftWeight > targetLeft ? baseSpeed * openMultiplier : baseSpeed;
        // SmoothDamp uses Time.deltaTime by default and updates leftVelocity in place.
        currentLeftWeight = Mathf.SmoothDamp(currentLeftWeight, targetLeft, ref leftVelocity, leftSmoothTime);

        float rightSmoothTime = currentRightWeight > targetRight ? baseSpeed * openMultiplier : baseSpeed;
        currentRightWeight = Mathf.SmoothDamp(currentRightWeight, targetRight, ref rightVelocity, rightSmoothTime);
    }


    /// <summary>
    /// Walks the hierarchy depth-first. A child named "Material Swap Trigger" is skipped together
    /// with its whole subtree, so it keeps its own layer.
    /// </summary>
    void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (obj == null) return;
        obj.layer = newLayer;
        foreach (Transform child in obj.transform)
        {
            if (child == null || child.name == "Material Swap Trigger")
                continue;
            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    void FixedUpdate()
    {
        // Only the owning client writes the Vertical and Horizontal animator floats here.
        if (view.IsMine)
        {
            Vector3 positionDelta = mainCamera.transform.position - lastPosition;
            if (positionDelta.magnitude > positionUpdateThreshold)
            {
                // Example: with a threshold of 0.01 and fixedDeltaTime of 0.02, a 0.03 m camera
                // move gives 1.5 m/s.
                velocity = positionDelta / Time.fixedDeltaTime;
                lastPosition = mainCamera.transform.position;
            }
            else
            {
                // Small position change, consider it as not moving.
                velocity = Vector3.zero;
            }
            // Smooth out the velocity
            smoothedVelocity = Vector3.Lerp(smoothedVelocity, velocity, smoothFactor);
            // The velocity is projected onto the camera's axes, pitch included: walking 1 m/s
            // forward while looking 60° down reports 0.5 for Vertical, and looking sideways moves
            // the value into Horizontal.
            float forwardVelocity = Vector3.Dot(mainCamera.transform.forward, smoothedVelocity);
            float horizontalVelocity = Vector3.Dot(mainCamera.transform.right, smoothedVelocity);
            animator.SetFloat("Vertical",forwardVelocity);
            //Directly compare the horizontal velocity to determine strafing
            animator.SetFloat("Horizontal",horizontalVelocity);
        }
    }

    void LateUpdate()
    {
        // Retries on every LateUpdate, logging a warning each time it fails, until the mesh's
        // material is non-null, is not the proximity material and has no "None" in its name.
        if (originalMaterial == null && !isOriginalMaterialSet)
        {
            var currentMat = avatarSkinnedMesh.sharedMaterial;
            if (currentMat != null && currentMat != proximityMaterial && !currentMat.name.Contains("None"))
            {
                originalMaterial = currentMat;
                isOriginalMaterialSet = true;
            }
            else
            {
                Debug.LogWarning("Skipped setting original material because it was invalid: " + currentMat?.name);
            }
        }

        if (view.IsMine)
        {
            // Both hands are sampled before the RPC below, so the poses sent in a frame are that
            // frame's.
            UpdateHandTransform(TrackedHandJoint.Wrist, Handedness.Right, rightHandObj);
            UpdateHandTransform(TrackedHandJoint.Wrist, Handedness.Left, leftHandObj);

             // In the Lansman scene, the master client's body sits 0.5 m below the head (head at y
             // 1.7 gives 1.2); otherwise the height comes from the origin point, while x and z
             // always follow the head target.
             var targetHeight = SceneManager.GetActiveScene().name == "Lansman" && PhotonNetwork.IsMasterClient ? head.ikTarget.position.y - 0.5f : bodyPos.y;
             transform.position = new Vector3(head.ikTarget.position.x, targetHeight, head.ikTarget.position.z);
            var headY = head.vrTarget.eulerAngles.y;
            // Only the yaw is taken from the camera; the current x and z Euler angles are kept, so
            // head pitch and roll never tilt the body.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(transform.eulerAngles.x, headY, transform.eulerAngles.z), turnSmoothness);
            head.Map();
            if (Time.time >= nextRpcTime)
            {
                nextRpcTime = Time.time + rpcInterval;
                // The argument order must match the UpdateHandTransforms signature.
                // RpcTarget.Others keeps the owner from running it on itself, and the hand poses
                // sent are already clamped and smoothed world values.
                view.RPC("UpdateHandTransforms", RpcTarget.Others,
                    head.ikTarget.position, head.ikTarget.rotation,
                    leftIkActive, leftHandPos, leftHandRot,
                    rightIkActive, rightHandPos, rightHandRot);
           }
        }
    }

    /// <summary>
    /// Unity calls this during the animator's IK pass. Weights are set every time, and the goals
    /// only while a hand's weight is above zero, so a zero weight leaves the arm to the animation.
    /// </summary>
    void OnAnimatorIK()
    {
        if (!animator) return;

        animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, currentLeftWeight);
        animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, currentLeftWeight);
        if (currentLeftWeight > 0f)
        {
            animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandPos);
            animator.SetIKRotation(AvatarIKGoal.LeftHand, leftHandRot);
        }

        animator.SetIKPositionWeight(AvatarIKGoal.RightHand, currentRightWeight);
        animator.SetIKRotationWeight(AvatarIKGoal.RightHand, currentRightWeight);
        if (currentRightWeight > 0f)
        {
            animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandPos);
            animator.SetIKRotation(AvatarIKGoal.RightHand, rightHandRot);
        }


        // The two elbow hints mirror each other: the left one is pushed along the upper arm's
        // −right axis and the right one along its +right axis, both slightly backward. With 0.15,
        // that is 0.15 m sideways and 0.045 m back.
        Transform leftUpperArm = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
        Transform rightUpperArm = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
        if (leftUpperArm != null)
        {
            Vector3 leftPoleTarget = leftUpperArm.position 
                                     - leftUpperArm.right * elbowHintDistance 
                                     - leftUpperArm.forward * elbowHintDistance * 0.3f;
            animator.SetIKHintPosition(AvatarIKHint.LeftElbow, leftPoleTarget);
            animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, elbowBendStrength);
        }

        if (rightUpperArm != null)
        {
            Vector3 rightPoleTarget = rightUpperArm.position 
                                      + rightUpperArm.right * elbowHintDistance 
                                      - rightUpperArm.forward * elbowHintDistance * 0.3f;
            animator.SetIKHintPosition(AvatarIKHint.RightElbow, rightPoleTarget);
            animator.SetIKHintPositionWeight(AvatarIKHint.RightElbow, elbowBendStrength);
        }

        // Both feet are held at full IK weight. Each foot goal is moved only if an upward ray from
        // below the foot hits a collider in layerMask tagged Ground.
        animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1f);
        animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 1f);
        animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1f);
        animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 1f);
        
        var hit = new RaycastHit();
        var leftFootPos = animator.GetIKPosition(AvatarIKGoal.LeftFoot);
        var adjustedOrigin = leftFootPos - new Vector3(0, DistanceToGround, 0);
        var dirUp = Vector3.up;
        var dist = DistanceToGround + 1f;

        var ray = new Ray(adjustedOrigin, dirUp);
        Debug.DrawRay(ray.origin, ray.direction * dist, Color.green);

        // The cast length equals dist, so the drawn debug ray matches the tested span.
        if (Physics.Raycast(ray, out hit, DistanceToGround + 1f, layerMask))
        {
            if (hit.transform.tag == "Ground")
            {
                var footPosition = hit.point;
                footPosition.y += DistanceToGround;
                animator.SetIKPosition(AvatarIKGoal.LeftFoot, footPosition);
            }
        }
        
        var rightFootPos = animator.GetIKPosition(AvatarIKGoal.RightFoot);
        var rightAdjustedOrigin = rightFootPos - new Vector3(0, DistanceToGround, 0);
        ray = new Ray(rightAdjustedOrigin, dirUp);

        if (Physics.Raycast(ray, out hit, DistanceToGround + 1f, layerMask))
        {
            Debug.DrawRay(animator.GetIKPosition(AvatarIKGoal.RightFoot) - new Vector3(0, DistanceToGround, 0), Vector3.up);

            if (hit.transform.tag == "Ground")
            {
                var footPosition = hit.point;
                footPosition.y += DistanceToGround;
                animator.SetIKPosition(AvatarIKGoal.RightFoot, footPosition);
            }
        }
    }
    
    /// <summary>
    /// Runs on remote copies. The head target is overwritten directly; the hand position is taken
    /// as-is while the rotation is blended once per received call. A hand sent as inactive only
    /// clears its flag and keeps its last pose.
    /// </summary>
    [PunRPC]
        private void UpdateHandTransforms(Vector3 camerapos, Quaternion camerarot, bool leftActive, Vector3 leftPosition, Quaternion leftRotation, bool rightActive, Vector3 rightPosition, Quaternion rightRotation)
        {
            head.ikTarget.position = camerapos;
            head.ikTarget.rotation = camerarot;

            leftIkActive = leftActive;
            rightIkActive = rightActive;
            if (leftActive)
            {
                // The clamp is done against this receiver's own avatar transform, after the world
                // offset handOffsetRPC is added.
                Vector3 localLeftHandPos = transform.InverseTransformPoint(leftPosition + handOffsetRPC);
                localLeftHandPos.x = Mathf.Clamp(localLeftHandPos.x, leftHandPositionMinLimits.x, leftHandPositionMaxLimits.x);
                localLeftHandPos.y = Mathf.Clamp(localLeftHandPos.y, leftHandPositionMinLimits.y, leftHandPositionMaxLimits.y);
                localLeftHandPos.z = Mathf.Clamp(localLeftHandPos.z, leftHandPositionMinLimits.z, leftHandPositionMaxLimits.z);
                Vector3 leftHandPosNewLocal = transform.TransformPoint(localLeftHandPos);

                // Clamp Rotation
                Quaternion targetLeftRot = leftRotation * Quaternion.Euler(handRotationOffset);
                Quaternion relativeRot = Quaternion.Inverse(transform.rotation) * targetLeftRot;
                Vector3 clampedEuler = relativeRot.eulerAngles;
                // eulerAngles returns 0 to 360, so angles are folded to −180 to 180 before
                // clamping: 300° becomes −60°, which the −90 limit then leaves untouched.
                clampedEuler.x = (clampedEuler.x > 180) ? clampedEuler.x - 360 : clampedEuler.x;
                clampedEuler.y = (clampedEuler.y > 180) ? clampedEuler.y - 360 : clampedEuler.y;
                clampedEuler.z = (clampedEuler.z > 180) ? clampedEuler.z - 360 : clampedEuler.z;
                clampedEuler.x = Mathf.Clamp(clampedEuler.x, leftHandRotationMinLimits.x, leftHandRotationMaxLimits.x);
                clampedEuler.y = Mathf.Clamp(clampedEuler.y, leftHandRotationMinLimits.y, leftHandRotationMaxLimits.y);
                clampedEuler.z = Mathf.Clamp(clampedEuler.z, leftHandRotationMinLimits.z, leftHandRotationMaxLimits.z);
                Quaternion clampedLeftRot = Quaternion.Euler(clampedEuler);
                Quaternion leftHandRotNew = transform.rotation * clampedLeftRot;

                leftHandPos = leftHandPosNewLocal;
                leftHandRot = Quaternion.Slerp(leftHandRot, leftHandRotNew, Time.deltaTime * handLerpSpeed);

            }

            if (rightActive)
            {
                Vector3 localRightHandPos = transform.InverseTransformPoint(rightPosition + handOffsetRPC);
                localRightHandPos.x = Mathf.Clamp(localRightHandPos.x, rightHandPositionMinLimits.x, rightHandPositionMaxLimits.x);
                localRightHandPos.y = Mathf.Clamp(localRightHandPos.y, rightHandPositionMinLimits.y, rightHandPositionMaxLimits.y);
                localRightHandPos.z = Mathf.Clamp(localRightHandPos.z, rightHandPositionMinLimits.z, rightHandPositionMaxLimits.z);
                Vector3 rightHandPosNewLocal = transform.TransformPoint(localRightHandPos);
                
                // Clamp rotation with offset
                Quaternion targetRightRot = rightRotation * Quaternion.Euler(handRotationOffset);
                Quaternion relativeRot = Quaternion.Inverse(transform.rotation) * targetRightRot;
                Vector3 clampedEuler = relativeRot.eulerAngles;
                clampedEuler.x = (clampedEuler.x > 180) ? clampedEuler.x - 360 : clampedEuler.x;
                clampedEuler.y = (clampedEuler.y > 180) ? clampedEuler.y - 360 : clampedEuler.y;
                clampedEuler.z = (clampedEuler.z > 180) ? clampedEuler.z - 360 : clampedEuler.z;
                clampedEuler.x = Mathf.Clamp(clampedEuler.x, rightHandRotationMinLimits.x, rightHandRotationMaxLimits.x);
                clampedEuler.y = Mathf.Clamp(clampedEuler.y, rightHandRotationMinLimits.y, rightHandRotationMaxLimits.y);
                clampedEuler.z = Mathf.Clamp(clampedEuler.z, rightHandRotationMinLimits.z, rightHandRotationMaxLimits.z);

                Quaternion clampedRightRot = Quaternion.Euler(clampedEuler);
                Quaternion rightHandRotNew = transform.rotation * clampedRightRot;

                rightHandPos = rightHandPosNewLocal;
                rightHandRot = Quaternion.Slerp(rightHandRot, rightHandRotNew, Time.deltaTime * handLerpSpeed);

            }


        }
    /// <summary>
    /// Owner-side sampling of one wrist. If the hand is untracked or the service is missing, it
    /// clears that hand's flag and returns, leaving the pose as it was for the weight fade-out.
    /// </summary>
    private void UpdateHandTransform(TrackedHandJoint joint, Handedness handeness, string hand)
    {
        if (this.photonView == null) return;
        
        if (handJointService == null || !handJointService.IsHandTracked(handeness))
        {
            if (hand == leftHandObj)
            {
                leftIkActive = false;   
            }
            if (hand == rightHandObj)
            {
                rightIkActive = false;  
            }
            return;
        }

        var jointTransform = handJointService.RequestJointTransform(joint, handeness);
        // A missing joint transform returns without touching the flag, so the hand keeps its
        // previous active state.
        if (jointTransform == null)
            return;

        // The offset is chosen by comparing the hand string with the left-hand name; every other
        // string gets the right-hand data.
        var handJointRawPos = jointTransform.position + (hand == leftHandObj ? leftHandPosOffset : rightHandPosOffset);
        Vector3 localHandPos = transform.InverseTransformPoint(handJointRawPos);

        // Clamp positions within the tight bounds
        if (hand == leftHandObj)
        {
            localHandPos.x = Mathf.Clamp(localHandPos.x, leftHandPositionMinLimits.x, leftHandPositionMaxLimits.x);
            localHandPos.y = Mathf.Clamp(localHandPos.y, leftHandPositionMinLimits.y, leftHandPositionMaxLimits.y);
            localHandPos.z = Mathf.Clamp(localHandPos.z, leftHandPositionMinLimits.z, leftHandPositionMaxLimits.z);
        }
        else
        {
            localHandPos.x = Mathf.Clamp(localHandPos.x, rightHandPositionMinLimits.x, rightHandPositionMaxLimits.x);
            localHandPos.y = Mathf.Clamp(localHandPos.y, rightHandPositionMinLimits.y, rightHandPositionMaxLimits.y);
            localHandPos.z = Mathf.Clamp(localHandPos.z, rightHandPositionMinLimits.z, rightHandPositionMaxLimits.z);
        }

        Vector3 handJointPos = transform.TransformPoint(localHandPos);
        
        // The offset is applied in the hand's own frame, and the result is then expressed relative
        // to the root so the clamp limits are body-relative.
        Quaternion targetHandRot = jointTransform.rotation * Quaternion.Euler(handRotationOffset);
        Quaternion relativeRot = Quaternion.Inverse(transform.rotation) * targetHandRot;

        Vector3 clampedEuler = relativeRot.eulerAngles;
        clampedEuler.x = (clampedEuler.x > 180) ? clampedEuler.x - 360 : clampedEuler.x;
        clampedEuler.y = (clampedEuler.y > 180) ? clampedEuler.y - 360 : clampedEuler.y;
        clampedEuler.z = (clampedEuler.z > 180) ? clampedEuler.z - 360 : clampedEuler.z;

        if (hand == leftHandObj)
        {
            clampedEuler.x = Mathf.Clamp(clampedEuler.x, leftHandRotationMinLimits.x, leftHandRotationMaxLimits.x);
            clampedEuler.y = Mathf.Clamp(clampedEuler.y, leftHandRotationMinLimits.y, leftHandRotationMaxLimits.y);
            clampedEuler.z = Mathf.Clamp(clampedEuler.z, leftHandRotationMinLimits.z, leftHandRotationMaxLimits.z);
        }
        else
        {
            clampedEuler.x = Mathf.Clamp(clampedEuler.x, rightHandRotationMinLimits.x, rightHandRotationMaxLimits.x);
            clampedEuler.y = Mathf.Clamp(clampedEuler.y, rightHandRotationMinLimits.y, rightHandRotationMaxLimits.y);
            clampedEuler.z = Mathf.Clamp(clampedEuler.z, rightHandRotationMinLimits.z, rightHandRotationMaxLimits.z);
        }

        Quaternion clampedHandRot = Quaternion.Euler(clampedEuler);
        // Multiplying back by the root rotation returns the clamped rotation to world space for
        // the IK goal.
        Quaternion rotWithOffset = transform.rotation * clampedHandRot;

        if (hand == leftHandObj)
        {
            leftIkActive = true;
            // Example: handLerpSpeed 12 at 60 fps moves the goal 20% of the way to the clamped
            // wrist each frame.
            leftHandPos = Vector3.Lerp(leftHandPos, handJointPos, Time.deltaTime * handLerpSpeed);
            leftHandRot = Quaternion.Slerp(leftHandRot, rotWithOffset, Time.deltaTime * handLerpSpeed);
            return;
        }

        rightIkActive = true;
        rightHandPos = Vector3.Lerp(rightHandPos, handJointPos, Time.deltaTime * handLerpSpeed);
        rightHandRot = Quaternion.Slerp(rightHandRot, rotWithOffset, Time.deltaTime * handLerpSpeed);
    }
        
    /// <summary>
    /// Draws 0.2 m spheres at the root plus the root-rotated hand offsets: green for the left hand,
    /// red for the right.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(transform.position + transform.rotation * leftHandPosOffset, 0.2f);

        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position + transform.rotation * rightHandPosOffset, 0.2f);
    }
    
    /// <summary>
    /// Nested lookup: the inner default returns the same-platform entry, and the outer default
    /// returns 0 for a value outside the enum; GetOffset(Holo, Quest) returns
    /// yHandOffsetHoloToQuest.
    /// </summary>
    float GetOffset(PlatformType from, PlatformType to)
    {
        switch (from)
        {
            case PlatformType.Quest:
                switch (to)
                {
                    case PlatformType.Holo: return yHandOffsetQuestToHolo;
                    case PlatformType.Normal: return yHandOffsetQuestToNormal;
                    case PlatformType.Android: return yHandOffsetQuestToAndroid;
                    case PlatformType.WebGL: return yHandOffsetQuestToWebGL;
                    default: return yHandOffsetQuestToQuest;
                }
            case PlatformType.Holo:
                switch (to)
                {
                    case PlatformType.Quest: return yHandOffsetHoloToQuest;
                    case PlatformType.Normal: return yHandOffsetHoloToNormal;
                    case PlatformType.Android: return yHandOffsetHoloToAndroid;
                    case PlatformType.WebGL: return yHandOffsetHoloToWebGL;
                    default: return yHandOffsetHoloToHolo;
                }
            case PlatformType.Normal:
                switch (to)
                {
                    case PlatformType.Quest: return yHandOffsetNormalToQuest;
                    case PlatformType.Holo: return yHandOffsetNormalToHolo;
                    case PlatformType.Android: return yHandOffsetNormalToAndroid;
                    case PlatformType.WebGL: return yHandOffsetNormalToWebGL;
                    default: return yHandOffsetNormalToNormal;
                }
            case PlatformType.Android:
                switch (to)
                {
                    case PlatformType.Quest: return yHandOffsetAndroidToQuest;
                    case PlatformType.Holo: return yHandOffsetAndroidToHolo;
                    case PlatformType.Normal: return yHandOffsetAndroidToNormal;
                    case PlatformType.WebGL: return yHandOffsetAndroidToWebGL;
                    default: return yHandOffsetAndroidToAndroid;
                }
            case PlatformType.WebGL:
                switch (to)
                {
                    case PlatformType.Quest: return yHandOffsetWebGLToQuest;
                    case PlatformType.Holo: return yHandOffsetWebGLToHolo;
                    case PlatformType.Normal: return yHandOffsetWebGLToNormal;
                    case PlatformType.Android: return yHandOffsetWebGLToAndroid;
                    default: return yHandOffsetWebGLToWebGL;
                }
            default: return 0f;
        }
    }

}
