/*
 * Hides its content panel at Start, then after a one-second delay mirrors toggle changes onto that
 * panel and the PIP manager's view-only content; callbacks arriving earlier are dropped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ClosePIPTestHandMenu : MonoBehaviour
{
    public static ClosePIPTestHandMenu instance;

    bool canTrigger;
    public GameObject content;

    private void Awake()
    {
        // The last instance to wake overwrites this static reference.
        instance = this;
    }

    private void Start()
    {
        content.SetActive(false);
        StartCoroutine(EnableValueChangedCalls());
    }

    public void OnValueChanged(bool value)
    {
        if (!canTrigger)
        {
            return;
        }

        Debug.LogError("view only hand menu active: " + value);
        content.SetActive(value);
        PIPManager.instance.SetViewOnlyContentActive(value);
    }

    IEnumerator EnableValueChangedCalls()
    {
        yield return new WaitForSeconds(1);
        canTrigger = true;
    }
}
