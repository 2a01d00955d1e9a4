/*
 * Records whether a spawn button is for a small object and, when a front plate exists, sets its
 * material: GreenMat for small, BlueMat otherwise.
 */
using UnityEngine;

public class SpawnButtonType : MonoBehaviour
{
    public Material GreenMat;
    public Material BlueMat;


    [SerializeField] private GameObject FrontplateObject;
    [HideInInspector] public bool isSmallObject;

    public void ChangeButtonColor(bool isSmallobject)
    {
        isSmallObject = isSmallobject;

        if (FrontplateObject != null)
        {
          FrontplateObject.GetComponent<MeshRenderer>().material  = isSmallobject ? GreenMat: BlueMat;
          
        }
    }
}
