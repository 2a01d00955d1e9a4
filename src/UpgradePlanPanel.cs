/*
 * Fills one plan card's texts from its UpgradePlan at start and routes the card's buttons to the
 * shared UpgradeManager, which owns the teaser player and the purchase panel.
 */
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

public class UpgradePlanPanel : MonoBehaviour
{
    public TextMeshPro planName;
    public TextMeshPro planPrice;
    public TextMeshPro planDescription;
    public ButtonConfigHelper upgradeButton;
    public UpgradePlan upgradePlan;

    private void Start()
    {
        planName.text = upgradePlan.planName;
        planPrice.text = upgradePlan.planPrice;
        planDescription.text = upgradePlan.planDescription;
        upgradeButton.MainLabelText = "Upgrade to " + upgradePlan.planName;
    }

    public void OnPlayTeaser()
    {
        // Reuses the one shared video player, so playing a teaser replaces any clip another card
        // started.
        var planTeaserPlayer = UpgradeManager.instance.planTeaserPlayer;
        planTeaserPlayer.gameObject.SetActive(true);
        planTeaserPlayer.clip = upgradePlan.planTeaserClip;
        planTeaserPlayer.Play();
    }

    public void OnUpgradePlan()
    {
        // Clears earlier input before the purchase panel opens.
        UpgradeManager.instance.ClearInputTexts();
        UpgradeManager.instance.planPurchasePanel.SetActive(true);
        // Passes the enum member's name as text, for example Monthly, so renaming enum members
        // changes what the manager receives.
        UpgradeManager.instance.planType = upgradePlan.planType.ToString();
        UpgradeManager.instance.purchasePlanBCH.MainLabelText = "Upgrade to " + upgradePlan.planType.ToString();
    }
}
