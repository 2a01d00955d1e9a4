/*
 * Keeps a single instance alive across scene loads and can switch on all of its direct child
 * objects at once through ShowMRTK3Components.
 */
using UnityEngine;

public class MRTK3ComponentManager : MonoBehaviour
{
    public static MRTK3ComponentManager Instance;

    void Awake()
    {
        // The first instance to wake registers itself and survives scene changes. Any later copy,
        // for example one from reloading the same scene, destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void ShowMRTK3Components()
    {
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }
    }

    public void HideMRTK3Components()
    {
        foreach (Transform child in transform)
        {
        }
    }
}
