using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;




/// <summary>
/// Stores the parent's children's local transforms at Start, scatters them to fixed offsets or
/// random sphere points, and eases them back on reset.
/// </summary>
public class ObjectFormRestarter : MonoBehaviour
{
    [SerializeField] private GameObject parent; // Parent object containing the child objects
    [SerializeField] private List<Vector3> initialPositions; // List to store initial positions
    [SerializeField] private List<Quaternion> initialRotations; // List to store initial rotations
    [SerializeField] private List<Vector3> initialScales; // List to store initial scales
    [SerializeField] private float resetDuration = 2f; // Duration for resetting transform
    public bool isCancelDepthMove;


    [Space] 
    public bool useParentOriginalLocation = false;
    public Vector3 parentOriginalRotation;
    public Vector3 parentOriginalPosition;

    [Space] 
    public Collider brainCollider;
    
    public Coroutine currentCoroutine;

    // Brain Parts
    
    [Space] 
    public Transform[] scatterParts;
    
    // Reset to Zero button
    public bool isResetToZero = false;
    

    // Start is called before the first frame update
    void Start()
    {
        // Initialize the lists to store initial transformation values of child objects
        initialPositions = new List<Vector3>();
        // initialScales is not recreated here, unlike the other two lists. It keeps any serialized
        // entries, and those come before the ones added in Start, so index i may not line up with
        // child i.
        initialRotations = new List<Quaternion>();

        // Store the initial transformation values of child objects
        foreach (Transform child in parent.transform)
        {
            initialPositions.Add(child.localPosition);
            initialRotations.Add(child.localRotation);
            initialScales.Add(child.localScale);
        }

        // Turns off collisions between layers 0 and 9, and within layer 9, for the whole physics
        // world, not just for this object.
        Physics.IgnoreLayerCollision(0, 9);
        Physics.IgnoreLayerCollision(9, 9);
    }

    public void ResetTransform()
    {
        // A reset is refused while a scatter is moving the parts, so two coroutines never write
        // the same transforms at once.
        if (BoneGameManager.instance != null && BoneGameManager.instance.isScattering)
        {
            return; // Scatter işlemi sürerken reset işlemini yapma
        }
        if (currentCoroutine != null)
            StopCoroutine(currentCoroutine);

        Debug.Log("reset coroutine başlatıldı");

        currentCoroutine = StartCoroutine(ResetTransformCoroutine());
    }

    public void ScatterObjects()
    {
        float moveDuration = 1.25f;
        
        // Scatter işlemi başladığında isScattering'i true yap
        if (BoneGameManager.instance != null)
        {
            // This flag is cleared by DisableScatteringCoroutine after moveDuration, which is 1.25
            // s.
            BoneGameManager.instance.isScattering = true;
        }
        

        List<Vector3> predefinedOffsets = new List<Vector3>();

        if (isCancelDepthMove)
        {
            // Y ekseninde hareketi olmayan pozisyonlar
            predefinedOffsets = new List<Vector3>
            {
                new Vector3(2.5f, 0, 0.42f),
                new Vector3(2.5f, 0, -0.78f),
                new Vector3(2.5f, 0, 0.15f),
                new Vector3(2.5f, 0, -0.93f),
                new Vector3(2.5f, 0, 0.68f),
                new Vector3(-2.5f, 0, -0.24f),
                new Vector3(-2.5f, 0, 0.89f),
                new Vector3(-2.5f, 0, -0.47f),
                new Vector3(-2.5f, 0, 0.31f),
                new Vector3(-2.5f, 0, -0.62f)

            };
        }
        else
        {
            // X ve Y ekseninde hareketi olan pozisyonlar
            predefinedOffsets = new List<Vector3>
            {
                new Vector3(2, 0, 0), new Vector3(2,1 , 0), new Vector3(2, 2, 0),
                new Vector3(2, -1, 0), new Vector3(2, -2, 0), new Vector3(-2, 0, 0),
                new Vector3(-2, 1, 0), new Vector3(-2, 2, 0), new Vector3(-2,-1, 0),new Vector3(-2,-2 , 0),
            };
        }

        // Her seferinde karışık sıraya getir
        ShuffleList(predefinedOffsets);

        // Listeyi karışık sırayla işle
        for (int i = 0; i < predefinedOffsets.Count; i++)
        {
            // In-place Fisher–Yates shuffle. This is the step that actually reorders the offsets.
            Vector3 temp = predefinedOffsets[i];
            int randomIndex = Random.Range(i, predefinedOffsets.Count);
            predefinedOffsets[i] = predefinedOffsets[randomIndex];
            predefinedOffsets[randomIndex] = temp;
        }

        // Children beyond the tenth offset are not moved. With fewer children, the leftover
        // offsets go unused.
        int offsetIndex = 0;
        Debug.LogError("parent's child count : " + parent.transform.childCount);
        foreach (Transform child in parent.transform)
        {
            Debug.Log("child's name: " + child.name + " local position : " + child.localPosition);
            if (offsetIndex < predefinedOffsets.Count)
            {
                // These movement coroutines are not tracked, so StopCoroutine on currentCoroutine
                // does not stop them.
                StartCoroutine(MoveToPosition(child, predefinedOffsets[offsetIndex], moveDuration));
                offsetIndex++;
            }
        }
    
        // Scatter bittikten sonra isScattering'i false yapmak için coroutine başlat
        if (currentCoroutine != null)
            StopCoroutine(currentCoroutine);

        // Tracked in currentCoroutine, so a reset started after this stops the pending flag-clear.
        // That can leave isScattering set to true.
        currentCoroutine = StartCoroutine(DisableScatteringCoroutine(moveDuration));
    }
    
    private void ShuffleList<T>(List<T> list)
    {
        System.Random rng = new System.Random();
        list = list.OrderBy(_ => rng.Next()).ToList();
    }



    /// <summary>
    /// Moves each scatter part to a random point up to 0.5 m from its current world position, after
    /// checking the activity limit.
    /// </summary>
    public void ScatterBrain()
    {
        // Check if the scatter activity is allowed
        if (ActivityLimitManager.instance != null && !ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.scatter))
        {
            return; // Do not scatter if the limit is exceeded
        }
        
        float moveDuration = 0.5f; // Duration for moving the objects
        float scatterRadius = 0.5f;
        if (brainCollider != null)
        {
            // The collider is turned off during scatter and turned back on at the start of a
            // reset.
            brainCollider.enabled = false;
        }

        // Every scatter part moves.
        int offsetIndex = 0;

        foreach (Transform child in scatterParts)
        {
            if (offsetIndex < scatterParts.Length)
            {
                // Generate a random position within a sphere of the specified radius
                Vector3 randomOffset = child.position + GetRandomPositionInSphere(scatterRadius);

                // Start moving the child to the random 3D position
                StartCoroutine(MoveToPositionBrain(child, randomOffset, 1.75f));
                offsetIndex++;
            }
        }
    }

// Generates a random position inside a sphere with the given radius
    Vector3 GetRandomPositionInSphere(float radius)
    {
        // Generate random angles for spherical coordinates
        float theta = Random.Range(0f, Mathf.PI * 2f); // Azimuthal angle
        // Sampling the polar angle uniformly puts the points on the sphere's surface, at exactly
        // the given radius, and bunches them near the poles. Example: phi = 0 gives (0, r, 0).
        float phi = Random.Range(0f, Mathf.PI); // Polar angle

        // Convert spherical coordinates to Cartesian coordinates
        float x = radius * Mathf.Sin(phi) * Mathf.Cos(theta);
        float y = radius * Mathf.Cos(phi);
        float z = radius * Mathf.Sin(phi) * Mathf.Sin(theta);

        return new Vector3(x, y, z);
    }
    
    /// <summary>
    /// Moves in local space, so the offsets are relative to the parent. Velocities are zeroed
    /// before and after so physics does not carry the object past the target.
    /// </summary>
    IEnumerator MoveToPosition(Transform obj, Vector3 targetPosition, float duration)
    {
        Debug.LogError("Moving object: " + obj.name + " to position: " + targetPosition + " from :" + obj.localPosition + " local position");

        Vector3 startPosition = obj.localPosition;
        float elapsedTime = 0;

        Rigidbody rb;
        if (obj.TryGetComponent(out rb))
        {
            rb.velocity = Vector3.zero; // Adjust to Vector3.zero for 3D
            rb.angularVelocity = Vector3.zero;
        }

        while (elapsedTime < duration)
        {
            // The last frame's t is below 1, so the assignment after the loop makes sure the
            // object lands exactly on the target.
            obj.localPosition = Vector3.Lerp(startPosition, targetPosition, (elapsedTime / duration));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        obj.localPosition = targetPosition;
        if (rb != null)
        {
            rb.velocity = Vector3.zero; // Adjust to Vector3.zero for 3D
            rb.angularVelocity = Vector3.zero;
        }
        
    }
    
    /// <summary>
    /// Same as MoveToPosition but in world space, to match the world-space target built in
    /// ScatterBrain.
    /// </summary>
    IEnumerator MoveToPositionBrain(Transform obj, Vector3 targetPosition, float duration)
    {
        

        Vector3 startPosition = obj.position;
        float elapsedTime = 0;

        Rigidbody rb;
        if (obj.TryGetComponent(out rb))
        {
            rb.velocity = Vector3.zero; // Adjust to Vector3.zero for 3D
            rb.angularVelocity = Vector3.zero;
        }

        while (elapsedTime < duration)
        {
            obj.position = Vector3.Lerp(startPosition, targetPosition, (elapsedTime / duration));
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        obj.position = targetPosition;
        if (rb != null)
        {
            rb.velocity = Vector3.zero; // Adjust to Vector3.zero for 3D
            rb.angularVelocity = Vector3.zero;
        }
    }


    /// <summary>
    /// Eases children back either to their stored local transforms or to the origin with identity
    /// rotation. The parent's own transform is eased too when useParentOriginalLocation is set.
    /// </summary>
    IEnumerator ResetTransformCoroutine()
    {
        if (BoneGameManager.instance != null && BoneGameManager.instance.isScattering)
        {
            yield break; // Scatter işlemi sürerken reset kodunu çalıştırma
        }

        Debug.Log("reset coroutine içi ilk if geçildi");
        float elapsedTime = 0f;
        List<Vector3> startPositions = new List<Vector3>();
        List<Quaternion> startRotations = new List<Quaternion>();
        List<Vector3> startScales = new List<Vector3>();

        if (brainCollider != null)
        {
            brainCollider.enabled = true;
        }

        // Store initial positions, rotations, and scales before resetting
        foreach (Transform child in parent.transform)
        {
            startPositions.Add(child.localPosition);
            startRotations.Add(child.localRotation);
            startScales.Add(child.localScale);
        }

        // A scatter starting mid-reset ends the easing early, but the snap after the loop still
        // runs and overrides it.
        while (elapsedTime < resetDuration && (BoneGameManager.instance == null || !BoneGameManager.instance.isScattering))
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / resetDuration;
            // Ease out quadratic function
            t = EaseOutQuad(t);

            if (useParentOriginalLocation)
            {
                // This lerps from the current value, not a saved start, so the approach is faster
                // than t alone suggests. The snap below does not include this transform.
                transform.localRotation = Quaternion.Slerp(transform.localRotation, Quaternion.Euler(parentOriginalRotation), t);
                transform.localPosition = Vector3.Lerp(transform.localPosition, parentOriginalPosition, t);
            }


            for (int i = 0; i < parent.transform.childCount; i++)
            {
                var child = parent.transform.GetChild(i);
                // Interpolate position, rotation, and scale over time
                if (isResetToZero)
                {
                    child.localPosition = Vector3.Lerp(startPositions[i], Vector3.zero, t);
                    child.localRotation = Quaternion.Slerp(startRotations[i], Quaternion.identity, t);
                    // Even in zero mode, scale goes back to the stored scale rather than to zero.
                    child.localScale = Vector3.Lerp(startScales[i], initialScales[i], t);
                }
                else
                {
                    child.localPosition = Vector3.Lerp(startPositions[i], initialPositions[i], t);
                    child.localRotation = Quaternion.Slerp(startRotations[i], initialRotations[i], t);
                    child.localScale = Vector3.Lerp(startScales[i], initialScales[i], t);
                }
            }

            yield return null;
        }
        // The indexes assume the child count and order have not changed since Start. Otherwise the
        // stored lists go out of range or mismatch.
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            var child = parent.transform.GetChild(i);
            // Set final position, rotation, and scale to initial values
            if (isResetToZero)
            {
                child.localPosition = Vector3.zero;
                child.localRotation = Quaternion.identity;
                child.localScale = initialScales[i];
            }
            else
            {
                child.localPosition = initialPositions[i];
                child.localRotation = initialRotations[i];
                child.localScale = initialScales[i];
            }
        }
    }

    
    // Ease out quadratic function
    private float EaseOutQuad(float t)
    {
        // Example: t = 0.5 gives 0.75. The result starts fast and reaches 1 at t = 1.
        return t * (2 - t);
    }
    /// <summary>
    /// Clears the scatter flag after the move time and turns on the BoneGameManager trigger parent
    /// if one is set.
    /// </summary>
    private IEnumerator DisableScatteringCoroutine(float duration)
    {
        yield return new WaitForSeconds(duration);
        if (BoneGameManager.instance != null)
            BoneGameManager.instance.isScattering = false;
        Debug.LogError("in Scattering disabled");
        
        if (BoneGameManager.instance != null && BoneGameManager.instance.triggerParent != null)
        {
            Debug.LogError("Trigger parent activated");
            BoneGameManager.instance.triggerParent.SetActive(true);
        }
    }

}
