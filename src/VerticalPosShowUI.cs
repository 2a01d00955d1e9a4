/*
 * Hides its own GameObject at Start when the linked SnapableObject is a stand.
 */
using UnityEngine;

public class VerticalPosShowUI : MonoBehaviour
{
    [SerializeField] private SnapableObject snapableObject;

    void Start()
    {

        if(snapableObject.isStand)
        {
           gameObject.SetActive(false);
        }
    }

    void Update()
    {
        
    }
}
