/*
 * Shows a snap point's mesh and optional arrow while the point is free, and hides them while an
 * object is assigned. AssignObjectTransform adds a DestroyNotifier to the assigned object and
 * listens for its destruction; when that fires, the assignment is cleared and the visuals return.
 * One notifier is tracked at a time: reassigning, assigning null, or destroying this component
 * first unsubscribes from the previous notifier and removes it.
 */
using System;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;


public class DestroyNotifier : MonoBehaviour
{
    public event Action OnDestroyed;

    void OnDestroy()
    {
        OnDestroyed ?.Invoke();
    }
}



public class SnapPointChildControl : MonoBehaviour
{
    private MeshRenderer _meshRenderer;

    [SerializeField]
    private Transform arrowTransform;

    private Transform assignedObject;
    private DestroyNotifier destroyNotifier;

    void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    void Start()
    {
        _meshRenderer.enabled = true;
        if (arrowTransform != null)
            arrowTransform.gameObject.SetActive(true);
    }

    public void AssignObjectTransform(Transform obj)
    {
        UnsubscribeFromDestroy();

        assignedObject = obj;
        if (assignedObject == null)
        {
            ShowVisuals();
            return;
        }

        HideVisuals();

        // Each assignment adds its own notifier. UnsubscribeFromDestroy has already unsubscribed
        // from the previous one and queued it for destruction.
        destroyNotifier = assignedObject.gameObject.AddComponent<DestroyNotifier>();
        destroyNotifier.OnDestroyed += OnAssignedObjectDestroyed;
    }

    void OnAssignedObjectDestroyed()
    {
        assignedObject = null;
        destroyNotifier.OnDestroyed -= OnAssignedObjectDestroyed;
        destroyNotifier = null;
        ShowVisuals();
    }

    void UnsubscribeFromDestroy()
    {
        if (destroyNotifier != null)
        {
            destroyNotifier.OnDestroyed -= OnAssignedObjectDestroyed;
            Destroy(destroyNotifier);
            destroyNotifier = null;
        }
    }

    void ShowVisuals()
    {
        _meshRenderer.enabled = true;
        if (arrowTransform != null)
            arrowTransform.gameObject.SetActive(true);
    }

    void HideVisuals()
    {
        _meshRenderer.enabled = false;
        if (arrowTransform != null)
            arrowTransform.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        UnsubscribeFromDestroy();
    }
}
