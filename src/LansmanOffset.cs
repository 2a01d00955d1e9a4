/*
 * Trigger zone that gives offsetAmount to the IKTargetFollowVRRig on the parent of an entering
 * OffsetTag collider, and resets it when that collider leaves.
 */
using UnityEngine;

public class LansmanOffset : MonoBehaviour
{
    public Vector3 offsetAmount;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("OffsetTag")) return;

        // The rig is looked up on the collider's parent, so a tagged collider must sit directly
        // under the rig object.
        var rig = other.transform.parent.GetComponent<IKTargetFollowVRRig>();
        if (rig != null)
        {
            rig.lansmanOffset = offsetAmount;
            Debug.Log(other.name + " offset ARTTIRILDI -> Yeni Değer: " + rig.lansmanOffset);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("OffsetTag")) return;

        var rig = other.transform.parent.GetComponent<IKTargetFollowVRRig>();
        if (rig != null)
        {
            // Exit writes zero rather than the earlier value, so leaving one zone clears the
            // offset even while still inside an overlapping zone.
            rig.lansmanOffset = Vector3.zero;
            Debug.Log(other.name + " offset DÜŞÜRÜLDÜ -> Yeni Değer: " + rig.lansmanOffset);
        }
    }
}
