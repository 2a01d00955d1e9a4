/*
 * Registers as a global MRTK pointer handler at Start and unregisters on destroy, so the input
 * system holds no reference to a destroyed object. All four pointer callbacks are empty, so
 * pointer events reach it without effect.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ClickQuery : MonoBehaviour, IMixedRealityPointerHandler
{
    public TMP_InputField tmpInputField;


    public InputField unityInputField;

    private string targetGameObjectName = "GPT Tahta";

    void Start()
    {
        CoreServices.InputSystem?.RegisterHandler<IMixedRealityPointerHandler>(this);

        GameObject target = GameObject.Find(targetGameObjectName);
        
    }

    void OnDestroy()
    {
        CoreServices.InputSystem?.UnregisterHandler<IMixedRealityPointerHandler>(this);
    }

    public void OnPointerDown(MixedRealityPointerEventData eventData) { }
    public void OnPointerClicked(MixedRealityPointerEventData eventData) { }
    public void OnPointerDragged(MixedRealityPointerEventData eventData) { }
    public void OnPointerUp(MixedRealityPointerEventData eventData) { }
}
