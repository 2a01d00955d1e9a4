/*
 * Moves this object onto the object tagged BrushController every frame while CanFollow is true,
 * and calls ConvertToMesh every frame once CanFollow is false.
 */
using UnityEngine;

public class FollowBrushController : MonoBehaviour
{
    public bool CanFollow = true;
    public float sampleInterval = 0.1f;
    private GameObject brushController;
    private TrailRenderer trailRenderer;

    void Start()
    {
        trailRenderer = GetComponent<TrailRenderer>();
        // The lookup happens only once, in Start, so an object with this tag must already exist by
        // then.
        brushController = GameObject.FindGameObjectWithTag("BrushController");
        
    }
    
    // Update is called once per frame
    void Update()
    {
        if(CanFollow)
            transform.position = brushController.transform.position;
        if (!CanFollow)
        {
            ConvertToMesh();
        }
    }
    
     void ConvertToMesh()
    {
    }
}
