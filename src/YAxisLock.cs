/*
 * Each frame while the object is unsnapped, a stand is held at its last recorded height, and a
 * non-stand records its current height as the new lock.
 */
using UnityEngine;

[RequireComponent(typeof(SnapableObject))]
public class YAxisLock : MonoBehaviour
{
    private SnapableObject snapable;
    private float lockedY;

    void Start()
    {
        snapable = GetComponent<SnapableObject>();
        lockedY = transform.position.y;
    }

    void Update()
    {
        // While snapped, the method returns early, so neither the height lock nor the recorded
        // value changes.
        if (snapable.cso != null && snapable.cso.hasSnapped)
            return;

        if (snapable.isStand)
        {
            Vector3 pos = transform.position;
            pos.y = lockedY;
            transform.position = pos;
        }
        else { lockedY = transform.position.y; }
    }
}
