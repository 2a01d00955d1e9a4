/*
 * A persistent singleton that registers as a global pointer handler. While debugRaycast is on,
 * Update scans every pointer's focus hit once per 0.5 s. For hits carrying the interactable tag,
 * it raises HideOnFocusExit's ray-on-top flag, switches which object's QuadTransformActivate
 * target is enabled, and remembers both objects for the next pass. OnPointerDown spawns a loading
 * indicator on objects carrying both LoadingButtonTag and Interactable and gives them a
 * TemporaryHider. The other pointer events do nothing.
 */
using UnityEngine;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Physics;

public class PointerDebugger : MonoBehaviour, IMixedRealityPointerHandler
{
    public static PointerDebugger instance;

    /// <summary>
    /// Only hits whose GameObject has this tag get the hover handling below.
    /// </summary>
    [SerializeField] private string interactableTag = "Interactable";
    [Tooltip("Toggle to enable or disable pointer debugging.")]
    public bool debugRaycast = false;
    /// <summary>
    /// The scan interval in seconds; updateTimer builds up frame time until it reaches this value.
    /// </summary>
    private float updateInterval = 0.5f;

    private GameObject lastHitParent;
    private HideOnFocusExit hideOnFocusExit;

    private float updateTimer = 0f;


    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void OnEnable()
    {
        CoreServices.InputSystem?.RegisterHandler<IMixedRealityPointerHandler>(this);
    }

    void OnDisable()
    {
        CoreServices.InputSystem?.UnregisterHandler<IMixedRealityPointerHandler>(this);
    }

    void Update()
    {
        if (!debugRaycast) return;

        updateTimer += Time.deltaTime;
        if (updateTimer < updateInterval) return;
        // The timer is reset to zero rather than reduced, so any time over 0.5 s is dropped.
        updateTimer = 0f;

        foreach (var inputSource in CoreServices.InputSystem.DetectedInputSources)
        {
            foreach (var pointer in inputSource.Pointers)
            {
                // Pointers with no result yet are skipped.
                if (pointer == null || pointer.Result == null)
                    continue;

                var focus = pointer.Result.Details;
                if (focus.Object != null)
                {
                    if (debugRaycast)
                        Debug.Log($"[RaycastDebugger] Pointer '{pointer.PointerName}' hit: {focus.Object.name} at {focus.Point}");

                    GameObject hitObject = focus.Object;
                    if (hitObject.CompareTag(interactableTag))
                    {
                        // Try to get the hovered object's HideOnFocusExit.
                        if (focus.Object.TryGetComponent<HideOnFocusExit>(out var newHide))
                        {
                            // OnFocusEnterWebGL is called on every scan while the ray stays on the
                            // object, not only when it first arrives.
                            newHide.isRayOnTop = true;
                            newHide.OnFocusEnterWebGL();
                            // If previously exited focus on another object, remove its hold.
                            if (hideOnFocusExit != null && newHide != hideOnFocusExit)
                            {
                                // Moving to a different object clears the old one's flag and
                                // adopts the new one; hovering the same object again changes
                                // nothing.
                                hideOnFocusExit.isRayOnTop = false;
                                hideOnFocusExit = newHide;
                            }
                            else if (hideOnFocusExit == null)
                            {
                                hideOnFocusExit = newHide;
                            }
                            
                        }

                        // Debug: print that we're parsing an interactable.
                        Debug.Log("Tagler Eşleşti");
                        // Check if a previous object is active and differs from this hovered object.
                        if (lastHitParent != null && lastHitParent != hitObject)
                        {
                            // Only a change of hovered object disables the previous target;
                            // EnableTarget below runs on every scan, even for the same object.
                            Debug.Log("Değişiklik oldu");
                            // Call DisableTarget on the previously hovered parent
                            lastHitParent.GetComponent<QuadTransformActivate>().DisableTarget();
                        }
                        // Call EnableTarget on the current hovered parent.
                        hitObject.GetComponent<QuadTransformActivate>().EnableTarget();
                        // Update the lastHitParent.
                        lastHitParent = hitObject;
                    }
                }
            }
        }
    }


    public void OnPointerDown(MixedRealityPointerEventData eventData)
    {
        // Uses the pointer's current focus hit; a pointer with no result gives null and is
        // ignored.
        var hitObject = eventData.Pointer.Result?.Details.Object;
        if (hitObject != null)
        {
            var objName = hitObject.name;
            Debug.Log($"[PointerDebugger] Bastın: {objName}");

            // "LoadingButtonTag" bileşenini ve Interactable'ı arayalım
            if (hitObject.TryGetComponent<LoadingButtonTag>(out _) &&
                hitObject.TryGetComponent<Interactable>(out _))
            {
                Debug.Log($"[PointerDebugger] Uygun buton bulundu: {objName}");

                // LoadingButtonSpawner'ı çağır
                LoadingButtonSpawner.Instance.SpawnLoading(hitObject);

                // The hider is added only once, so repeated presses do not stack components.
                if(!hitObject.TryGetComponent<TemporaryHider>(out _))
                {
                    hitObject.AddComponent<TemporaryHider>(); // ilgilendiği objede bu component aktif edilir
                }
            }
        }
    }


    public void OnPointerUp(MixedRealityPointerEventData eventData)
    {
    }

    public void OnPointerClicked(MixedRealityPointerEventData eventData)
    {
    }

    public void OnPointerDragged(MixedRealityPointerEventData eventData)
    {
    }
}
