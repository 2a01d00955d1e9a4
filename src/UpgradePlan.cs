/*
 * Serializable data for one purchase plan: display texts, a teaser video and a plan type whose
 * name UpgradePlanPanel passes on as text.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

[Serializable]
public class UpgradePlan
{
    [TextArea] public string planName;
    [TextArea] public string planPrice;
    [TextArea(20, 200)] public string planDescription;
    public VideoClip planTeaserClip;
    public PlanType planType;

    [Serializable]
    public enum PlanType
    {
        Free,
        Weekly,
        Monthly,
        Yearly
    }
}
