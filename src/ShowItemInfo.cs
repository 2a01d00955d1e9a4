using TMPro;
using UnityEngine;

public class ShowItemInfo : MonoBehaviour
{
    public string itemName;
    [TextArea(15, 20)]
    public string itemDescription;
    public TextMeshPro buttonText;

    public TextMeshPro itemNameText;

    public TextMeshPro itemDescriptionText;

    public GameObject itemInfoPanel;

    private void Start()
    {
        // Set once, so later changes to itemName do not reach the button.
        buttonText.text = itemName;
    }

    /// <summary>
    /// Runs in the editor whenever values change, naming the object "Info: " plus itemName in the
    /// hierarchy.
    /// </summary>
    private void OnValidate()
    {
        transform.name = "Info: " + itemName;
    }


    /// <summary>
    /// Refills the panel with this item's text every time it is shown.
    /// </summary>
    public void OnShowInfo()
    {
        itemInfoPanel.SetActive(true);
        itemNameText.text = itemName;
        itemDescriptionText.text = itemDescription;
    }

    public void OnHideInfo()
    {
        itemInfoPanel.SetActive(false);
    }
}
