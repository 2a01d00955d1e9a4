using Photon.Pun;
using UnityEngine;

/// <summary>
/// Keeps the children of "Anchors" within maxLength of each other and draws a line through them in
/// child order.
/// </summary>
public class ElasticSystemController : MonoBehaviourPunCallbacks
{
    [SerializeField] private float maxLength = 1f;
    private Transform[] anchors;
    private LineRenderer lineRenderer;
    private PhotonView photonView;

    void Awake()
    {
        photonView = GetComponent<PhotonView>();
    }

    void Start()
    {
        Transform anchorsParent = transform.Find("Anchors");
        if (anchorsParent == null)
        {
            Debug.LogError("Anchors parent not found in the object: " + gameObject.name);
            return;
        }

        anchors = new Transform[anchorsParent.childCount];
        for (int i = 0; i < anchorsParent.childCount; i++)
        {
            anchors[i] = anchorsParent.GetChild(i);
            if (anchors[i] == null)
            {
                Debug.LogError("Null anchor found at index: " + i);
            }
            else
            {
                Debug.Log("Anchor added at index: " + i + ", name: " + anchors[i].name);
            }
        }

        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer == null)
        {
            Debug.LogError("LineRenderer not found on the object: " + gameObject.name);
            return;
        }

        // One line point per anchor, following the order of the Anchors children.
        lineRenderer.positionCount = anchors.Length;
    }

    void Update()
    {
        // Only the owning client draws and constrains the anchors here.
        if (photonView.IsMine)
        {
            for (int i = 0; i < anchors.Length; i++)
            {
                if (anchors[i] == null)
                {
                    Debug.LogError("Null anchor found at index: " + i + " in Update()");
                    return;
                }
                // The point is set before the constraint below, so the line shows anchor i where
                // it was before this frame's correction.
                lineRenderer.SetPosition(i, anchors[i].position);

                for (int j = i + 1; j < anchors.Length; j++)
                {
                    if (anchors[j] == null)
                    {
                        Debug.LogError("Null anchor found at index: " + j + " in Update()");
                        break;
                    }
                    // Only anchor i moves, pulled to exactly maxLength from anchor j along the
                    // same direction. For example, 3 units apart with maxLength 1 leaves it 1 unit
                    // from j. A later pair can stretch an earlier one again within the same frame.
                    if (Vector3.Distance(anchors[i].position, anchors[j].position) > maxLength)
                    {
                        Vector3 direction = (anchors[i].position - anchors[j].position).normalized;
                        anchors[i].position = anchors[j].position + direction * maxLength;
                    }
                }
            }
        }
    }
}
