using UnityEngine;

/// <summary>
/// Copies position only; rotation is unchanged. transformToFollow must be assigned.
/// </summary>
public class ObjectTransformFollow : MonoBehaviour
{
    public Transform transformToFollow;

    // Update is called once per frame
    void Update()
    {
        transform.position = transformToFollow.position;
    }
}
