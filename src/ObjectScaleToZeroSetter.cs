/*
 * Configures once at start which scene parts are usable on the current platform, using
 * GlobalVariables' platform flags and Photon's room state. Objects are hidden either by shrinking
 * their scale to zero, which leaves them active, or by deactivating them. The Android check comes
 * before the isHololens one, so at most one of those two branches runs.
 */
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Input.Utilities;
using Photon.Pun;
using UnityEngine;

public class ObjectScaleToZeroSetter : MonoBehaviour
{
    public List<Transform> mrtkTransforms;
    public List<Transform> nonHololensTransforms;
    public List<Transform> webGLActive;
    public List<Transform> webGLInactive;
    public List<GameObject> androidOnly;
    public List<GameObject> questOnly;
    public List<GameObject> multiplayerOnly;

    [Header("Make Input Field Work Outside MRTK")]
    public List<CanvasUtility> canvasUtilities;

    public List<NearInteractionTouchableUnityUI> nearInteractionTouchableUnityUIs;

    void Start()
    {
        if (GlobalVariables.instance.isAndroid)
        {
            // Zero scale hides these while keeping their scripts running.
            foreach (var t in mrtkTransforms)
            {
                t.localScale = Vector3.zero;
            }

            // These are switched on only here and are never switched off on other platforms.
            foreach (var androidObj in androidOnly)
            {
                androidObj.SetActive(true);
            }
        }
        else if(GlobalVariables.instance.isHololens)
        {
            foreach (var t in nonHololensTransforms)
            {
                t.localScale = Vector3.zero;
            }
        }
        
        // Each is set active or inactive explicitly, so these are off on every platform except the
        // isMetaQuest one.
        foreach (var questObj in questOnly)
        {
            questObj.SetActive(GlobalVariables.instance.isMetaQuest);
        }
        
        if (GlobalVariables.instance.isWebGL)
        {
            foreach(var t in webGLInactive)
                t.localScale = Vector3.zero;
        }

        // Turned on only on WebGL and off everywhere else.
        foreach (var t in webGLActive)
            t.gameObject.SetActive(GlobalVariables.instance.isWebGL);


        // Disables these UI helpers on WebGL and Android and leaves them as they are elsewhere.
        foreach (var canvasUtility in canvasUtilities)
        {
            if (GlobalVariables.instance.isWebGL || GlobalVariables.instance.isAndroid)
            {
                canvasUtility.enabled = false;
            }
        }
        foreach (var touchable in nearInteractionTouchableUnityUIs)
        {
            if (GlobalVariables.instance.isWebGL || GlobalVariables.instance.isAndroid)
            {
                touchable.enabled = false;
            }
        }

        // Deactivates only when not in a Photon room; inside a room these are left as they were.
        foreach (var obj in multiplayerOnly)
        {
            if (!PhotonNetwork.InRoom)
            {
                obj.SetActive(false);
            }
        }
    }
}
