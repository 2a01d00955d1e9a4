using UnityEngine;

/// <summary>
/// Empty component. Start and Update do nothing.
/// </summary>
public class LoadingButtonTag : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
