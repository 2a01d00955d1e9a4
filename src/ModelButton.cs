/*
 * Holds one product's data and asks the shared ProductAPIManager instance to place its model at
 * this button's position. That happens automatically shortly after Initialize, or on demand
 * through LoadModel. Both paths call InitalizeBase before InstantiateProductModel and check
 * isLoadingModel so that loads don't overlap.
 */
using UnityEngine;

public class ModelButton : MonoBehaviour
{
    /// <summary>
    /// Initialize must run before LoadModel, because LoadModel reads the name and URLs from this
    /// field.
    /// </summary>
    private Product product;
    public Transform modelParent;

    // ModelButton prefabını oluşturan ProductAPIManager tarafından çağırılır.
    public void Initialize(Product productData)
    {
        product = productData;
        Debug.Log("Name : " + product.name + " - Url :" + product.url + " - WebUrl " + product.webUrl + " - Texture: " + product.texture);
        Debug.Log("Buton initalize edildi : " + productData.name);

        StartCoroutine(WaitandPlace());
    }

    System.Collections.IEnumerator WaitandPlace()
    {
        yield return new WaitForSeconds(2f); // İki saniye bekle

        if (ProductAPIManager.instance.isLoadingModel)
        {
            Debug.Log("Already Loading GLTF Model");
            // Places the model once the running load has finished.
            yield return new WaitWhile(() => ProductAPIManager.instance.isLoadingModel);
        }

        //Instantiate prefab
        ProductAPIManager.instance.InitalizeBase(transform.position);
        ProductAPIManager.instance.InstantiateProductModel(product.webUrl, product.texture, product.name);
    }

    public void LoadModel()
    {
        // Unlike the delayed path, a click during a running load is dropped rather than queued.
        if (ProductAPIManager.instance.isLoadingModel)
        {
            Debug.Log("Already Loading GLTF Model");
            return;
        }

        Debug.Log(("Model yükleniyor: " + product.name));
        ProductAPIManager.instance.InitalizeBase(this.transform.position);
        ProductAPIManager.instance.InstantiateProductModel(product.webUrl, product.texture, product.name);
    }

 
}
