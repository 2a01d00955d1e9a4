using UnityEngine;

/// <summary>
/// Only holds an Avatar reference. Start and Update do nothing.
/// </summary>
public class OfflineManager : MonoBehaviour
{
    public GameObject Avatar;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
