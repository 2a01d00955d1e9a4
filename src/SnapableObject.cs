/*
 * Holds snapping data set in the Inspector only, with a vertical offset limited to -1 to 1.
 */
using UnityEngine;

public class SnapableObject : MonoBehaviour
{
    public bool isSmallObject;
    public bool isStand;
    public CustomSceneObject cso;
    [Range(-1,1)] public float offsetY = 0;
    public GameObject childSnapperParent;
    public GameObject enableMoveButton;
}
