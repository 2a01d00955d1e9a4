/*
 * Sets up the BoundsControl on the same object at start. It enables activation by proximity and
 * pointer and bounds from renderers over colliders, and gives the handles a proximity effect that
 * grows them. It loads handle and box materials from Resources by name, then rebuilds the bounds
 * so the changes appear.
 */
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using BoundsControlTypes = Microsoft.MixedReality.Toolkit.UI.BoundsControlTypes;
using UnityEngine;

public class SetBoundsControlSettings : MonoBehaviour
{
    BoundsControl bounds;
    void Start()
    {
        // Start needs a BoundsControl on this object; because the reference is kept, SetSettings
        // can be called again later.
        bounds = GetComponent<BoundsControl>();
        SetSettings();
    }
    public void SetSettings()
    {
        bounds.BoundsControlActivation = BoundsControlTypes.BoundsControlActivationType.ActivateByProximityAndPointer;
        bounds.CalculationMethod = BoundsControlTypes.BoundsCalculationMethod.RendererOverCollider;
        // Handles scale to 0.5 when far, 2 inside 0.2 units and 4 inside 0.03 units of the
        // pointer, all growing at the same rate.
        bounds.HandleProximityEffectConfig = new ProximityEffectConfiguration
        {
            ProximityEffectActive = true,
            ObjectMediumProximity = 0.2f,
            ObjectCloseProximity = 0.03f,
            FarScale = 0.5f,
            MediumScale = 2f,
            CloseScale = 4f,
            FarGrowRate = 0.04f,
            MediumGrowRate = 0.04f,
            CloseGrowRate = 0.04f
        };

        var material = Resources.Load<Material>("BoundsControlMaterial");
        bounds.ScaleHandlesConfig.HandleMaterial = material;
        bounds.ScaleHandlesConfig.HandleGrabbedMaterial = material;
        bounds.RotationHandlesConfig.HandleMaterial = material;
        bounds.RotationHandlesConfig.HandleGrabbedMaterial = material;

        var boundingBoxMaterial = Resources.Load<Material>("Bounds Volume");
        bounds.BoxDisplayConfig.BoxMaterial = boundingBoxMaterial;

        bounds.UpdateBounds();
    }
}
