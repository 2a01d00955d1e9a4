/*
 * Holds Inspector references to the main menu, the MR menu, a close and a minimize button, plus
 * offset, rotation and scale vectors. Its only behaviour is writing two debug lines in Awake.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;


public class MRMenuManager : MonoBehaviour
{
    public GameObject mainMenu; // Ana menü
    public GameObject mrMenu; // MR menüsü
    public GameObject closeButton; // Close butonu
    public GameObject minimizeButton; // Minimize etme butonu

    public Vector3 additionalOffset;
    /// <summary>
    /// Rotation and scale both default to all zeros unless set in the Inspector.
    /// </summary>
    public Vector3 additionalRotation = new Vector3(0, 0, 0);
    public Vector3 additionalScale = new Vector3(0, 0, 0);


    void Awake()
    {
        Debug.Log("OS SECILIYOR");
          Debug.Log("ANDROIDDDDD DEGILLL");

        
    }


}
