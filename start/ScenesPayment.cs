/*
 * Builds the plan upgrade scene from code: a camera, an event system and an UpgradeManager whose
 * fields are filled with the objects made under it. Each plan panel gets its own UpgradePlan and
 * text fields, and its upgrade and teaser buttons call that panel's own methods. The card form's
 * fields are shared by the manager and a PaymentInputFieldHandler on the form. The purchase button
 * calls MakePayment.
 */
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Video;

namespace Start
{
    public static partial class Scenes
    {
        // The plans on offer, each with its upgrade and teaser buttons, and the card form that
        // opens when a plan is picked.
        static void PlanUpgrade()
        {
            Camera();
            Root("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            UpgradeManager upgrade = Root("UpgradeManager").AddComponent<UpgradeManager>();
            upgrade.planTeaserPlayer = Child<VideoPlayer>(upgrade.transform, "PlanTeaserPlayer", false);
            // The plan types are listed one by one, so any other PlanType gets no panel; each name
            // also forms the child names, e.g. Weekly gives WeeklyPlan, WeeklyUpgradeButton and
            // the plan name "Weekly Plan".
            foreach (UpgradePlan.PlanType type in new[] { UpgradePlan.PlanType.Weekly, UpgradePlan.PlanType.Monthly, UpgradePlan.PlanType.Yearly })
            {
                UpgradePlanPanel plan = Child<UpgradePlanPanel>(upgrade.transform, type + "Plan");
                plan.upgradePlan = new UpgradePlan { planName = type + " Plan", planType = type };
                plan.planName = Child<TextMeshPro>(plan.transform, "PlanName");
                plan.planPrice = Child<TextMeshPro>(plan.transform, "PlanPrice");
                plan.planDescription = Child<TextMeshPro>(plan.transform, "PlanDescription");
                plan.upgradeButton = Clickable(plan.transform, type + "UpgradeButton", plan.OnUpgradePlan).GetComponent<ButtonConfigHelper>();
                Clickable(plan.transform, type + "TeaserButton", plan.OnPlayTeaser);
            }

            // The assignment in parentheses stores the panel on the manager and yields it, so its
            // transform becomes the parent of every form field below.
            Transform form = (upgrade.planPurchasePanel = Child(upgrade.transform, "PlanPurchasePanel", false)).transform;
            PaymentInputFieldHandler handler = form.gameObject.AddComponent<PaymentInputFieldHandler>();
            upgrade.fullNameInput = Field(form, "FullNameInput");
            // The chained assignments hand the same field objects to both the handler and the
            // manager; the full name field goes to the manager alone.
            upgrade.cardNumberInput = handler.cardNumberInput = Field(form, "CardNumberInput");
            upgrade.expiryDateInput = handler.expiryDateInput = Field(form, "ExpiryDateInput");
            upgrade.cvvInput = handler.cvvInput = Field(form, "CvvInput");
            upgrade.purchasePlanBCH = Clickable(form, "PurchaseButton", upgrade.MakePayment).GetComponent<ButtonConfigHelper>();
            upgrade.purchasedPanel = Child(upgrade.transform, "PurchasedPanel", false);
            ActivateRoots();
        }
    }
}
