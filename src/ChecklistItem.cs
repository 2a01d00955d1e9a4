/*
 * Keeps the child label struck through while the toggle is on, applying the current state once in
 * Awake and again on each change.
 */
using TMPro;
using UnityEngine;

public class ChecklistItem : MonoBehaviour
{
    private UnityEngine.UI.Toggle toggle;
    private TMP_Text label;

    private void Awake()
    {
        toggle = GetComponent<UnityEngine.UI.Toggle>();
        label = transform.Find("Text").GetComponent<TMP_Text>();
        toggle.onValueChanged.AddListener(OnToggleChanged);
        ApplyStrikeThrough(toggle.isOn);
    }

    private void OnToggleChanged(bool isOn)
    {
        ApplyStrikeThrough(isOn);
    }

    private void ApplyStrikeThrough(bool enable)
    {
        // The or and and-not change only the strikethrough flag, so other label styles survive.
        if (enable)
            label.fontStyle |= FontStyles.Strikethrough;
        else
            label.fontStyle &= ~FontStyles.Strikethrough;
    }
}
