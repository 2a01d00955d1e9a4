using UnityEngine;

/// <summary>
/// Keeps this object across scene loads.
/// </summary>
public class ObjectPersistence : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
}
