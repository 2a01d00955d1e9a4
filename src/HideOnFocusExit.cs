/*
 * Shows a set of child objects while the MRTK pointer focuses this object and hides them when
 * focus leaves. Start adds to the list any descendants named ModelInfo or rigRoot. On WebGL,
 * Update also hides them every frame unless isRayOnTop is true, so other code must keep that flag
 * set while they should stay visible. OnFocusEnterWebGL shows them without needing a focus event.
 */
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.Input;
using UnityEngine;

public class HideOnFocusExit : MonoBehaviour, IMixedRealityFocusHandler
{
    [Tooltip("List of objects to show on focus enter and hide on focus exit.")]
    public List<GameObject> objectsToHide;

    [HideInInspector] public bool isRayOnTop;

    void Update()
    {
        if (!isRayOnTop && GlobalVariables.instance.isWebGL)
        {
            foreach (GameObject obj in objectsToHide)
            {
                if (obj != null)
                {
                    obj.SetActive(false);
                }
            }
        }
    }

    void Start()
    {
        if (objectsToHide == null)
        {
            objectsToHide = new List<GameObject>();
        }

        // Passing true also finds inactive descendants, so objects that are already hidden are
        // still collected.
        Transform[] allChildren = GetComponentsInChildren<Transform>(true);
        foreach (var child in allChildren)
        {
            if (child.name == "ModelInfo" || child.name == "rigRoot")
            {
                // Skips objects that were already assigned in the Inspector, so none is listed
                // twice.
                if (!objectsToHide.Contains(child.gameObject))
                {
                    objectsToHide.Add(child.gameObject);
                }
            }
        }

        if (objectsToHide.Count == 0)
        {
            // Only a warning; the component keeps running with an empty list.
            Debug.LogWarning("No 'ModelInfo' or 'rigRoot' children found.");
        }
    }

    public void OnFocusEnter(FocusEventData eventData)
    {
        foreach (GameObject obj in objectsToHide)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }
    }

    public void OnFocusEnterWebGL()
    {
        foreach (GameObject obj in objectsToHide)
        {
            if (obj != null)
            {
                obj.SetActive(true);
            }
        }
    }

    public void OnFocusExit(FocusEventData eventData)
    {
        foreach (GameObject obj in objectsToHide)
        {
            if (obj != null)
            {
                obj.SetActive(false);
            }
        }
    }
}
