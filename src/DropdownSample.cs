/*
 * Writes both dropdowns' selected indices to a label on button click, or an error while the
 * placeholder dropdown has no selection.
 */
using UnityEngine;
using TMPro;

public class DropdownSample : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text = default;
    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder = default;
    [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder = default;

    public void OnButtonClick()
    {
        // An index of -1 means the placeholder still shows; choosing options 0 and 2 prints "0 -
        // 2".
        text.text = dropdownWithPlaceholder.value > -1 ?
            "Selected values:\n" + dropdownWithoutPlaceholder.value.ToString() + " - " + dropdownWithPlaceholder.value.ToString() :
            "Error: Please make a selection";
    }
}
