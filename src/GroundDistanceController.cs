/*
 * Keeps this object at a set height above the ground. Each frame it casts a ray straight down from
 * the object's position against groundLayers and records the hit distance. It then moves the Y
 * position toward the height where that distance equals targetGroundDistance. When the ray hits
 * nothing within raycastDistance, the height is left unchanged.
 */
using UnityEngine;

/// <summary>
/// Bu script, her zaman belirlenen bir mesafe kadar zemine yakın kalır.
/// Rayleri aşağı doğru atarak zemin altında kalmayı önler.
/// VR cihazlarında zemin yüksekliğini sabit tutmak için idealdir.
/// </summary>
public class GroundDistanceController : MonoBehaviour
{
    [Header("Ray Settings")]
    [SerializeField, Tooltip("Zemine olan hedef mesafe")]
    private float targetGroundDistance = 0.5f;

    [SerializeField, Tooltip("Ray'in maksimum mesafesi")]
    private float raycastDistance = 10f;

    [SerializeField, Tooltip("Zemin olarak kabul edilecek layer'lar")]
    private LayerMask groundLayers = -1;

    [Header("Movement Settings")]
    [SerializeField, Tooltip(" Y pozisyonu ayarlama hizi")]
    private float heightAdjustSpeed = 5f;

    [SerializeField, Tooltip("Yumusak gecis faktoru")]
    private float smoothingFactor = 0.1f;

    [SerializeField, Tooltip("Yumusak gecis aktif mi?")]
    private bool enableSmoothing = true;

    [Header("Debug")]
    [SerializeField, Tooltip("Debug ray'ini göster")]
    private bool showDebugRay = true;

    [SerializeField, Tooltip("Debug ray rengi")]
    private Color rayColor = Color.red;

    [SerializeField, Tooltip("Hit noktası rengi")]
    private Color hitPointColor = Color.green;

    /// <summary>
    /// SmoothDamp's velocity state, which must persist between frames for the smoothing to stay
    /// continuous.
    /// </summary>
    private float currentYVelocity;
    private bool isGrounded;
    private float lastValidHeight;

    // Mevcut zemin mesafesini dışarıdan görüntülemek/değiştirmek için
    public float CurrentGroundDistance { get; private set; }
    public bool IsGrounded => isGrounded;

    private void Start()
    {
        lastValidHeight = transform.position.y;
    }

    /// <summary>
    /// The ground check runs first so that AdjustHeight uses this frame's distance.
    /// </summary>
    private void Update()
    {
        PerformGroundCheck();
        AdjustHeight();
    }

    /// <summary>
    /// Runs in the editor only while the object is selected. A hit draws the ray up to the hit
    /// point plus a 0.3-unit marker going up from it; a miss draws the full ray in yellow.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (!showDebugRay)
            return;

        Vector3 rayStart = transform.position;
        Vector3 rayDirection = Vector3.down;

        // Raycast'i görselleştir
        if (Physics.Raycast(
            rayStart,
            rayDirection,
            out RaycastHit hit,
            raycastDistance,
            groundLayers))
        {
            // Hit ray
            Debug.DrawRay(rayStart, rayDirection * hit.distance, rayColor);

            // Hit noktası
            Debug.DrawRay(hit.point, Vector3.up * 0.3f, hitPointColor);
        }
        else
        {
            // Missed ray
            Debug.DrawRay(rayStart, rayDirection * raycastDistance, Color.yellow);
        }
    }

    private void PerformGroundCheck()
    {
        Vector3 rayStart = transform.position;
        Vector3 rayDirection = Vector3.down;

        if (Physics.Raycast(
            rayStart,
            rayDirection,
            out RaycastHit hit,
            raycastDistance,
            groundLayers))
        {
            isGrounded = true;
            CurrentGroundDistance = hit.distance;
        }
        else
        {
            isGrounded = false;
            // The large value is never used to move the object, because AdjustHeight returns early
            // when nothing was hit.
            CurrentGroundDistance = float.MaxValue;
        }
    }

    private void AdjustHeight()
    {
        if (!isGrounded)
            return;

        // Hedef Y pozisyonunu hesapla
        // Zemin mesafesi fazlaysa aşağı in, azsa yukarı çık
        float heightDifference = targetGroundDistance - CurrentGroundDistance;
        // The distance is measured from the object's pivot. With a target of 0.5 and a hit at 0.8,
        // the difference is -0.3, so targetY is 0.3 below the current Y.
        float targetY = transform.position.y + heightDifference;

        Vector3 currentPosition = transform.position;

        if (enableSmoothing)
        {
            // smoothingFactor acts as SmoothDamp's smooth time in seconds; heightAdjustSpeed is
            // not used in this branch.
            currentPosition.y = Mathf.SmoothDamp(
                currentPosition.y,
                targetY,
                ref currentYVelocity,
                smoothingFactor
            );
        }
        else
        {
            // Ani kontrol
            currentPosition.y = Mathf.Lerp(
                currentPosition.y,
                targetY,
                heightAdjustSpeed * Time.deltaTime
            );
        }

        // Lerp clamps its factor to 1. At 5 per second and a 0.02 s frame, the factor is 0.1, so
        // the object covers 10 % of the remaining gap each frame.
        transform.position = currentPosition;
        lastValidHeight = currentPosition.y;
    }

    // Dışarıdan zemin mesafesini değiştirmek için yardımcı metodlar
    public void SetTargetDistance(float newDistance)
    {
        // Values below 0.1 are raised to 0.1, so SetTargetDistance(0) gives 0.1.
        targetGroundDistance = Mathf.Max(0.1f, newDistance);
    }

    public void SetAdjustmentSpeed(float newSpeed)
    {
        // Speeds below 0.1 are raised to 0.1. This speed only matters when smoothing is off.
        heightAdjustSpeed = Mathf.Max(0.1f, newSpeed);
    }
}
