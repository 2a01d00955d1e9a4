/*
 * Holds the two button handlers for product browsing. Both do nothing while ProductAPIManager is
 * loading a model. A category press requests products by the label text, and a product press
 * checks the activity limit, clears the 3D models already shown and loads the models for the
 * assigned product.
 */
using TMPro;
using UnityEngine;

public class ProductCategoryButton : MonoBehaviour
{
    [Header("Only needed for category")]
    public TextMeshPro tmp;

    [HideInInspector] public Product product;
    public void OnPressed()
    {
        if (ProductAPIManager.instance.isLoadingModel)
        {
            return;
        }

        // The displayed label text is passed as the category key, so it must match the category
        // name exactly.
        ProductAPIManager.instance.GetCategoryProducts(tmp.text);
    }
    
    public void OnProductPressed()
    {
        if (ProductAPIManager.instance.isLoadingModel)
        {
            Debug.Log("Already loading models");
            return;
        }

        // The limit is enforced only when an ActivityLimitManager exists; without one, the press
        // always goes through.
        if (ActivityLimitManager.instance != null && !ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.productManager))
            return;

        // Existing models are destroyed before the new request, so only one product's models are
        // shown.
        ProductAPIManager.instance.Destroy3DModels();
        ProductAPIManager.instance.GetProductModels(product);
    }
}
