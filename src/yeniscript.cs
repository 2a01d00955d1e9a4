using UnityEngine;

/// <summary>
/// This component is empty, so attaching it adds no behaviour.
/// </summary>
public class yeniscript : MonoBehaviour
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
