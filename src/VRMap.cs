using UnityEngine;

/// <summary>
/// Pairs a tracked VR transform with the IK target that follows it.
/// </summary>
[System.Serializable]
public class VRMap
{
    public Transform vrTarget;
    public Transform ikTarget;

    public void Map()
    {
        ikTarget.position = vrTarget.position;
        ikTarget.rotation = vrTarget.rotation;
    }
}
