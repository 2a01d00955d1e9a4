/*
 * Fetches product categories and products from a web API, or from a fixed demo endpoint, and fills
 * fixed pools of MRTK buttons with them. Pressing a product button creates a base prefab and loads
 * a glTF model into its "GLTF" child, then fits, centers and textures that model. The base goes
 * through photonPrefabInstance: InitalizeBase, PhotonNetwork.Instantiate or RPC_LoadGLTF must set
 * it before InstantiateProductModel runs, and isLoadingModel blocks a second load while one is
 * running. In serverless mode, models come from the serverlessModels list, and while a spawned
 * model exists the master client sends its pose to the other clients every frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking; // For making network requests (Web APIs)
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using Photon.Pun;
using Newtonsoft.Json;
using UnityEngine.XR.ARFoundation;
using Photon.Pun.UtilityScripts;
using GLTFast;
using System.Linq;
using Unity.Profiling;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine.UI;

public class ProductAPIManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference. Awake assigns it only while it is still null, so a later copy of this
    /// component never replaces the first one.
    /// </summary>
    public static ProductAPIManager instance;
    /// <summary>
    /// Built in Start from GlobalVariables.serverURL plus "company/". Only the non-demo,
    /// non-environment-kit requests use it.
    /// </summary>
    private string serverURL;
    [SerializeField] GameObject InstanceContainer;
    /// <summary>
    /// Category names in the same order as the category buttons that show them. Each successful
    /// category request clears and refills it, and categories beyond the size of the button pool
    /// are not added.
    /// </summary>
    public List<string> categoryList;
    /// <summary>
    /// Fixed pool of category buttons. Each fill resets every button to the placeholder text
    /// "Product Name X", and any button still showing that placeholder afterwards is hidden.
    /// </summary>
    public List<GameObject> categoryButtons;
    /// <summary>
    /// Fixed pool of product buttons. At most productButtons.Count products are shown, however many
    /// the server returns.
    /// </summary>
    public List<GameObject> productButtons;
    public Transform backgroundImage;

    public List<ProductAPIAndroidButton> categoryButtonsAndroid;
    public List<ProductAPIAndroidButton> productButtonsAndroid;

    [SerializeField] private GameObject ModelInfoPrefab;
    public PhotonView view;

    /// <summary>
    /// Switches both requests to the "scene/" endpoints keyed by user ID. It also skips the PIP
    /// camera calls and doubles the root scale of a loaded model.
    /// </summary>
    public bool isEnvironmentKit;
    public GameObject destroyButton;

    /// <summary>
    /// Products from the last successful product request. In demo mode this holds only the products
    /// matching the chosen category.
    /// </summary>
    public List<Product> productList;

    private bool isLoadTexture = false;
    /// <summary>
    /// While false, Update searches every frame for the serverless model that another client
    /// spawned. RPC_SearchModel clears it; Start sets it, and so does the search once it finds the
    /// model.
    /// </summary>
    private bool isServerlessModelParentSet = false;
    private Transform item;

    public GameObject productBase; // Base prefab that will be spawned
    /// <summary>
    /// Base object that the next glTF load fills. InitalizeBase, the product button handlers and
    /// RPC_LoadGLTF assign it, and InstantiateProductModel reads it again after each await.
    /// </summary>
    private GameObject photonPrefabInstance;
    /// <summary>
    /// True from the start of a model load until its end. Button handlers, GetProductModels,
    /// RPC_LoadGLTF and ModelsDestroyCall all return early while it is set.
    /// </summary>
    [HideInInspector] public bool isLoadingModel = false;

    [Space]
    [SerializeField] public List<GameObject> serverlessModels;

    /// <summary>
    /// Prefab name used to find the networked serverless model. Unity names instantiated copies
    /// "&lt;name&gt;(Clone)", and the search looks for exactly that name.
    /// </summary>
    private string spawnedModelNameServerless;
    /// <summary>
    /// Current serverless model. RPC_ServerlessLoadModel replaces it, and SyncTransform and
    /// RPC_SyncTransform read and write its pose.
    /// </summary>
    private GameObject spawnedProduct;

    [Space]
    [SerializeField] public GameObject categoryPanel;
    [SerializeField] public GameObject categoryPanelServerless;

    /// <summary>
    /// Background height added for each visible button row in SetBackgroundHeight.
    /// </summary>
    public float backgroundSizeScale;
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    /// <summary>
    /// serverURL must be built before the category coroutine starts, because the non-demo branch
    /// uses it to form its URL.
    /// </summary>
    void Start()
    {
        serverURL = GlobalVariables.serverURL + "company/";

        categoryList = new List<string>();
        StartCoroutine(GetCategoryListPost());

        // Setting this to true keeps Update from searching for a serverless model until
        // RPC_SearchModel asks for one.
        isServerlessModelParentSet = true;
    }

    /// <summary>
    /// Runs once per frame. On the master client this sends a pose RPC every frame while a
    /// serverless model exists, then checks for a pending serverless model.
    /// </summary>
    void Update()
    {
        SyncTransform();
        SetServerlessModelParent();
        if (isLoadTexture)
        {
            isLoadTexture = false;
        }
    }

    /// <summary>
    /// Other clients receive the networked serverless model some time after the RPC that names it,
    /// so this polls GameObject.Find every frame until it appears. For a prefab named X, it
    /// searches for "X(Clone)", parents it under InstanceContainer without keeping its world pose,
    /// zeroes its local position and rotation, and stops polling.
    /// </summary>
    void SetServerlessModelParent()
    {
        if(isServerlessModelParentSet)
            return;
        Debug.LogError($"Trying Search Model {spawnedModelNameServerless}(Clone)");
        GameObject model = GameObject.Find($"{spawnedModelNameServerless}(Clone)");
        if (model != null)
        {
            spawnedProduct = model;
            model.transform.SetParent(InstanceContainer.transform, false);
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;
            isServerlessModelParentSet = true;
        }
    }

    /// <summary>
    /// Fills the category buttons. In demo mode it derives categories from the demo product list;
    /// otherwise it asks the category endpoint. Each listener it adds starts
    /// GetCategoryProductsPost for its own category.
    /// </summary>
    IEnumerator GetCategoryListPost()
    {
        string url = "https://demo-server.example/company/get-demo-objects";

        // The demo endpoint returns products rather than categories, so categories are taken from
        // each product's category field.
        if (GlobalVariables.instance.IsDemo)
        {
            // Demo API'den veri çekiliyor
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                Debug.Log($"Demo Category URL: {url}");
                yield return webRequest.SendWebRequest();

                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    Debug.LogError(webRequest.error);
                }
                else
                {
                    Debug.Log(webRequest.downloadHandler.text);
                    Product[] productArray = JsonConvert.DeserializeObject<Product[]>(webRequest.downloadHandler.text);
                    Debug.Log("Response Data Count: " + productArray.Length);

                    // The list is cleared before refilling, so it never keeps names from an
                    // earlier request.
                    categoryList.Clear();
                    
                    // Keeps each non-empty category once. For products with categories "A", "",
                    // "B", "A", the result is "A" and "B".
                    List<string> distinctCategories = productArray
                        .Select(p => p.category)
                        .Where(c => !string.IsNullOrEmpty(c))
                        .Distinct().ToList();

                    // Every button is reset to active, placeholder text and no PressableButton
                    // listeners. Buttons not reused below keep the placeholder, and the last loop
                    // hides them.
                    foreach (var t in categoryButtons)
                    {
                        t.SetActive(true);
                        t.transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = $"Product Name X";
                        t.GetComponent<PressableButton>().ButtonPressed.RemoveAllListeners();
                    }
                

                    Debug.Log("distinctCategories Count: " + distinctCategories.Count);

                    // One button per category. The loop stops at the size of the pool, so extra
                    // categories get no button and do not enter categoryList.
                    for (int i = 0; i < distinctCategories.Count; i++)
                    {
                        if (i >= categoryButtons.Count)
                            break;
                        categoryButtons[i].SetActive(true);
                        // Declared inside the loop, so each listener captures its own category
                        // name and not the last one.
                        string categoryName = distinctCategories[i];
                        Debug.Log("Category Name: " + categoryName);

                        categoryList.Add(categoryName);

                        categoryButtons[i].transform.Find("IconAndText/TextMeshPro")
                            .GetComponent<TextMeshPro>().text = categoryName;

                        if (categoryButtons[i].GetComponent<PressableButton>() != null)
                        {
                            Debug.Log("Found PressableButton on category button: " + categoryName);
                        }

                        // In this branch the press goes through the Interactable component's
                        // OnClick.
                        categoryButtons[i].GetComponent<Interactable>()
                            .OnClick.AddListener(() =>
                            {
                                StartCoroutine(GetCategoryProductsPost(categoryName));
                            });
                    }
                
                    // Any button still showing placeholder text was not assigned a category and is
                    // hidden. With five buttons and three categories, the last two are hidden.
                    foreach (var t in categoryButtons)
                    {
                        if (t.transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text.StartsWith("Product Name"))
                        {
                            t.SetActive(false);
                        }
                    }
                }
            }

            // Ends the coroutine so the non-demo request below does not also run.
            yield break; // Coroutine'i burada bitiriyoruz.
        }

        // Normal API isteği
        url = serverURL + "get-categories/"+ UsersInRoomServerSync.instance.courseID;
        
        
        // The environment kit asks for scene categories by user ID instead of company categories
        // by course ID.
        if (isEnvironmentKit)
        {
            url = GlobalVariables.serverURL +"scene/get-categories/"+UsersInRoomServerSync.instance.userID;
            
        }

        Debug.Log(url);
        using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.LogError(webRequest.error);
            }
            else
            {
                Debug.Log(webRequest.downloadHandler.text);
                // Each element's name field is taken as a category name.
                Product[] categories = JsonConvert.DeserializeObject<Product[]>(webRequest.downloadHandler.text);

                categoryList.Clear();

                foreach (var t in categoryButtons)
                {
                    t.SetActive(true);
                    t.transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = $"Product Name X";
                    t.GetComponent<PressableButton>().ButtonPressed.RemoveAllListeners();
                }

                // Same filling as the demo branch, but names come from the name field and presses
                // go through PressableButton.ButtonPressed.
                for (int i = 0; i < categories.Length; i++)
                {
                    if (i >= categoryButtons.Count)
                        break;
                    categoryButtons[i].SetActive(true);
                    string categoryName = categories[i].name;
                    categoryList.Add(categoryName);
                    
                    categoryButtons[i].transform.Find("IconAndText/TextMeshPro")
                        .GetComponent<TextMeshPro>().text = categoryName;

                    // This lookup only produces a log line; the listener below calls GetComponent
                    // again.
                    if (categoryButtons[i].TryGetComponent(out PressableButton frontBtn))
                    {
                        Debug.Log("Found PressableButton on category button: " + categoryName);
                    }
                    
                    categoryButtons[i].GetComponent<PressableButton>()
                        .ButtonPressed.AddListener(() =>
                        {
                            StartCoroutine(GetCategoryProductsPost(categoryName));
                        });
                }
                
                // Hides every button that kept the placeholder text, as in the demo branch.
                foreach (var t in categoryButtons)
                {
                    if (t.transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text.StartsWith("Product Name"))
                    {
                        t.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Public entry point for UI events, which cannot start a coroutine directly. The default is an
    /// empty category name.
    /// </summary>
    public void GetCategoryProducts(string categoryName = "")
    {
        StartCoroutine(GetCategoryProductsPost(categoryName));
    }

    /// <summary>
    /// Fills the product buttons for a category. Demo mode filters the full demo list on the
    /// client; otherwise the server filters by course and category. Each button's handler then
    /// spawns and loads that product's model.
    /// </summary>
    IEnumerator GetCategoryProductsPost(string categoryName)
    {
        // Demo mode downloads every demo product again and keeps those whose category matches with
        // a case-sensitive ==.
        if (GlobalVariables.instance.IsDemo)
        {
            string url = "https://demo-server.example/company/get-demo-objects";
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                Debug.Log("Category Products URL: " + url);
                yield return webRequest.SendWebRequest();

                if (webRequest.result == UnityWebRequest.Result.Success)
                {
                    try
                    {
                        Debug.Log(webRequest.downloadHandler.text);
                        List<Product> allProducts = JsonConvert.DeserializeObject<List<Product>>(webRequest.downloadHandler.text);
                        List<Product> filteredProducts = new List<Product>();

                        // Kategoriye göre filtrele
                        for (int i = 0; i < allProducts.Count; i++)
                        {
                            Debug.Log($"Product category: {allProducts[i].category} - Filter category: {categoryName}");
                            if (allProducts[i].category == categoryName)
                            {
                                filteredProducts.Add(allProducts[i]);
                            }
                        }

                        // Replaces productList with only the matching subset.
                        productList = filteredProducts;
                        
                        Debug.Log("filtered product count: " + productList.Count);        
                        
                        // This branch hides all product buttons first and turns on only those it
                        // fills, instead of using placeholder text.
                        for (int i = 0; i < productButtons.Count; i++)
                        {
                            productButtons[i].SetActive(false);
                        }

                        Debug.Log($"{filteredProducts.Count} products found for category: {categoryName}");

                        // Bounded by both lists. With three matches and eight buttons, buttons 0–2
                        // are shown and 3–7 stay hidden.
                        for (int i = 0; i < filteredProducts.Count && i < productButtons.Count; i++)
                        {
                            // Each iteration has its own local, so each click handler loads its
                            // own product.
                            Product product = filteredProducts[i];

                            productButtons[i].transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = "Load Model";
                            productButtons[i].transform.Find("Quad/ProductName").GetComponent<TextMeshPro>().text = product.name;
                            // Hands the product to the button's ProductCategoryButton component.
                            productButtons[i].GetComponent<ProductCategoryButton>().product = product;

                            productButtons[i].gameObject.SetActive(true);

                            // Old listeners are removed first, so choosing a category again does
                            // not stack handlers on the same button.
                            productButtons[i].GetComponent<Interactable>().OnClick.RemoveAllListeners();
                            productButtons[i].GetComponent<Interactable>()
                                .OnClick.AddListener(() =>
                                {
                                    Debug.Log("Product butonuna basıldı (DEMO): " + product.webUrl);

                                    if (isLoadingModel)
                                    {
                                        return;
                                    }
                                    
                                    // Demo loads are local only. InitalizeBase must set
                                    // photonPrefabInstance before InstantiateProductModel reads
                                    // it.
                                    InitalizeBase(InstanceContainer.transform.position);

                                    InstantiateProductModel(product.webUrl, product.texture, product.name);
                                });

                            Debug.Log($"Product Button {i} set active with name: {product.name} and URL: {product.webUrl}");
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Catches parse errors and failed child lookups. Buttons filled before the
                        // exception keep the state they were given.
                        Debug.LogError("Demo product JSON parse error: " + ex.Message);
                    }
                }
                else
                {
                    Debug.LogError("Failed to load demo products: " + webRequest.error);
                }
            }
            yield break;
        }

        // Normal API isteği
        string normalUrl = serverURL + "get-by-category/"+ UsersInRoomServerSync.instance.courseID +"/" + categoryName;
        // The environment kit ignores categoryName and asks for all scene objects for the user.
        if (isEnvironmentKit)
        {
            normalUrl = GlobalVariables.serverURL +"scene/get-objects/"+UsersInRoomServerSync.instance.userID;
            
        }
        Debug.Log("s");
        Debug.Log(normalUrl);
        using (UnityWebRequest webRequest = UnityWebRequest.Get(normalUrl))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.LogError(webRequest.error);
            }
            else
            {
                Debug.Log(webRequest.downloadHandler.text);
                List<Product> productArray = JsonConvert.DeserializeObject<List<Product>>(webRequest.downloadHandler.text);
                
                // productList is replaced only when the request succeeds; a failed request leaves
                // the previous list in place.
                productList = productArray;
                Debug.Log("Product List Amount : " + productList.Count);
                
                // Resets every button. Unlike the category pool, the placeholder goes on the
                // "Quad/ProductName" label, which the hiding loop below checks.
                foreach (var t in productButtons)
                {
                    t.SetActive(true);
                    t.transform.Find("Quad/ProductName").GetComponent<TextMeshPro>().text = $"Product Name X";
                    t.GetComponent<PressableButton>().ButtonPressed.RemoveAllListeners();
                }
                
                                
                // Fills min(product count, button count) buttons. The action label is set to "Load
                // Model" and the product label to the product name.
                for (int i = 0; i < productArray.Count && i < productButtons.Count; i++)
                {            
                    Product product = productArray[i];
                    productButtons[i].transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = $"Load Model";
                    productButtons[i].transform.Find("Quad/ProductName").GetComponent<TextMeshPro>().text = product.name;
                    productButtons[i].GetComponent<ProductCategoryButton>().product = product;
                    
                    // On press, one base is created through Photon so every client gets a copy.
                    // The RPC to All, sender included, passes its view ID, so each client loads
                    // the glTF into its own copy of that base.
                    productButtons[i].GetComponent<PressableButton>().ButtonPressed.AddListener(() =>
                    {
                        Debug.Log("Product butonuna basıldı: " + product.webUrl);
                        
                        if (isLoadingModel)
                        {
                            Debug.Log("Still loading Model: " + product.webUrl);
                            return;
                        }

                        // Prefab'ý oluþtur
                        photonPrefabInstance = PhotonNetwork.Instantiate(productBase.name, InstanceContainer.transform.position, Quaternion.identity);
                        PhotonView photonView = photonPrefabInstance.GetComponent<PhotonView>();
        
                        // Prefab ID'sini RPC ile gönder
                        view.RPC("RPC_LoadGLTF", RpcTarget.All, photonView.ViewID, product.webUrl, product.texture);
                    });
                }
                
                // Buttons that still show the placeholder name were not filled and are hidden.
                foreach (var t in productButtons)
                {
                    if (t.transform.Find("Quad/ProductName").GetComponent<TextMeshPro>().text.StartsWith("Product Name"))
                    {
                        t.SetActive(false);
                    }
                }
            }
        }   
    }
    
    /// <summary>
    /// Loads one product by one of three paths. Demo mode loads locally. A connected client that is
    /// not loading uses the networked base plus RPC. Anything else loads locally, unless a load is
    /// already running.
    /// </summary>
    public void GetProductModels(Product product)
    {
        if (GlobalVariables.instance.IsDemo)
        {
            if (isLoadingModel)
            {
                return;
            }

            InitalizeBase(InstanceContainer.transform.position);

            InstantiateProductModel(product.webUrl,product.texture, product.name);
        }
        else
        {
            // Checks only the connection, not room membership, before calling
            // PhotonNetwork.Instantiate.
            if (PhotonNetwork.IsConnected && (!isLoadingModel))
            {
                photonPrefabInstance = PhotonNetwork.Instantiate(productBase.name, InstanceContainer.transform.position, Quaternion.identity);
                PhotonView photonView = photonPrefabInstance.GetComponent<PhotonView>();
            
                view.RPC("RPC_LoadGLTF", RpcTarget.All, photonView.ViewID, product.webUrl,product.texture);
            }
            else
            {
                if (!isLoadingModel)
                {
                    InitalizeBase(InstanceContainer.transform.position);

                    InstantiateProductModel(product.webUrl, product.texture, product.name);
                }
                else
                {
                    Debug.Log("isLoadingModel True");
                }
            }
        }
    }

    /// <summary>
    /// Creates a local, non-networked base and stores it in photonPrefabInstance for the following
    /// InstantiateProductModel call. Snapper hooks are added only if a CustomSceneActivateSnappers
    /// instance exists when the base is created.
    /// </summary>
    public void InitalizeBase(Vector3 spawnPos)
    {
        photonPrefabInstance = Instantiate(productBase, spawnPos, Quaternion.identity);
        if (photonPrefabInstance.TryGetComponent(out ObjectManipulator objectManipulator))
        {
            if (CustomSceneActivateSnappers.instance != null)
            {
                objectManipulator.OnManipulationStarted.AddListener(OnManipulationStartedFunction);
                objectManipulator.OnManipulationEnded.AddListener(OnManipulationEndedFunction);
            }
        }
        else
        {
            Debug.Log("Prefab " + photonPrefabInstance.name + " has no object manipulator");
        }
    }
    
    /// <summary>
    /// Turns snapping on while the base is grabbed; the end handler below turns it off again.
    /// </summary>
    public void OnManipulationStartedFunction(ManipulationEventData eventData)
    {
        Debug.Log("Manipulation Started");
        CustomSceneActivateSnappers.instance.SetState(true);
    }

    public void OnManipulationEndedFunction(ManipulationEventData eventData)
    {
        Debug.Log("Manipulation Ended");
        CustomSceneActivateSnappers.instance.SetState(false);
    }

    /// <summary>
    /// Clears models on this client first, then asks every other client in the room to do the same.
    /// </summary>
    public void Destroy3DModels()
    {
        ModelsDestroyCall();
        view.RPC("RPC_Destroy3DModels", RpcTarget.Others);
    }

    /// <summary>
    /// Removes loaded products and the children of "ProductSpawner". It does nothing while a model
    /// is loading, or when no object named "ProductSpawner" exists.
    /// </summary>
    void ModelsDestroyCall()
    {
        if (isLoadingModel) return;

        GameObject spawner = GameObject.Find("ProductSpawner");
        if (spawner == null)
        {
            Debug.LogWarning("ProductSpawner not found!");
            return;
        }

        Transform spawnerTransform = spawner.transform;
        List<GameObject> toDestroy = new List<GameObject>();

        // Passing true includes inactive objects, so hidden products are removed too.
        GameObject[] allObjects = Object.FindObjectsOfType<GameObject>(true);
        foreach (GameObject obj in allObjects)
        {
            if (obj.name.Equals("GLTF", System.StringComparison.OrdinalIgnoreCase))
            {
                // A "GLTF" object is the container inside a base, so its parent (the whole base)
                // is destroyed. A root-level "GLTF" is destroyed by itself.
                if (obj.transform.parent != null)
                {
                    toDestroy.Add(obj.transform.parent.gameObject);
                }
                else
                {
                    toDestroy.Add(obj);
                }
            }
        }


        foreach (Transform child in spawnerTransform)
        {
            toDestroy.Add(child.gameObject);
        }


        // Everything is collected first and destroyed afterwards. Unity's Destroy takes effect at
        // the end of the frame, so the lookups above still see the full hierarchy.
        foreach (GameObject obj in toDestroy)
        {
            Destroy(obj);
        }
    }

    [PunRPC]
    void RPC_Destroy3DModels()
    {
        ModelsDestroyCall();
    }

    /// <summary>
    /// Loads a glTF from productUrl into the "GLTF" child of photonPrefabInstance, then fits the
    /// model, rotates it, sets the info labels and starts the texture download. It is async void,
    /// so callers return at the first await, and isLoadingModel is what marks a load in progress.
    /// </summary>
    public async void InstantiateProductModel(string productUrl, string productTexture, string productName = "Model")
    {

        if (isLoadingModel)
        {
            Debug.Log("Already Loading GLTF Model");
            return;
        }

        // Set before the first await, so any call made while the download runs sees the flag and
        // returns.
        isLoadingModel = true;
             
        Debug.Log("Product URL :  " + productUrl);

        // Gives each loaded base a distinct name.
        photonPrefabInstance.name = System.Guid.NewGuid().ToString();

        // Prefab'in içindeki "GLTF" container'ýný bul
        Transform gltfContainer = photonPrefabInstance.transform.Find("GLTF");
        if (gltfContainer == null)
        {
            Debug.LogError("GLTF container not found in Photon prefab!");
            return;
        }
        if (!isEnvironmentKit)
        {
            PIPManager.instance.TogglePIP(true);
        }
        // Load the GLTF model
        var gltf = new GltfImport();
        // Control returns to Unity's main loop while the file downloads, so Update and other
        // handlers keep running during the load.
        bool success = await gltf.Load(productUrl);
        Debug.LogError("ANCHOR");
        
        if (success && gltfContainer != null)
        {
            // Instantiate the GLTF model directly under the GLTF container
            await gltf.InstantiateMainSceneAsync(gltfContainer, CancellationToken.None);

            Transform productParentTransform = InstanceContainer.transform.GetComponentInChildren<Transform>();

            // Changes only the root object's layer; child objects keep theirs.
            photonPrefabInstance.gameObject.layer = LayerMask.NameToLayer("PIPCameraRepel");
            // Only the first MeshCollider found in the hierarchy is made convex.
            MeshCollider productCollider = photonPrefabInstance.gameObject.GetComponentInChildren<MeshCollider>();
            
            
            if (productCollider != null)
            {
                productCollider.convex = true;
            }
            
            
            // Turns the base 90° about Y on top of its current rotation.
            photonPrefabInstance.transform.localRotation *= Quaternion.Euler(0,90,0);

            if (!isEnvironmentKit)
            {
                PIPManager.instance.SetCameraToPinPoint(2);
            }
            else
            {
                // Fitting happens in the container's own space, so this doubling remains. The
                // model's largest side becomes 0.3 × 2 = 0.6 times any scale above the root.
                photonPrefabInstance.transform.localScale *= 2;
            }
            // Scales the container so its largest side measures 0.3 in the parent's space, and
            // shifts it so the model is centered on the base.
            ResizeModelInstance(photonPrefabInstance.transform, gltfContainer);

            // Expects a "ModelInfo" child on the base prefab.
            GameObject modelInfo = photonPrefabInstance.transform.Find("ModelInfo").gameObject;
                     
            // Must run after the resize. The coroutine saves the container's scale and restores it
            // at the end, so starting it before the resize would bring back the unfitted scale.
            LoadTextureDeferred(productTexture, gltfContainer);
            if (PIPManager.instance != null)
            {
                // On every grab of the base, a follow point for the PIP camera is created at 0.5.
                if(photonPrefabInstance.TryGetComponent(out ObjectManipulator objectManipulator))
                {
                    objectManipulator.OnManipulationStarted.AddListener((eventData) =>
                    {
                        PIPManager.instance.CreateFollowPoint(photonPrefabInstance.transform, 0.5f);
                    });
                }
            }

            if (modelInfo != null)
            {
                // Shows the source URL and the product name on the info panel.
                modelInfo.transform.Find("Quad/URL").GetComponent<TextMeshPro>().text = productUrl;
                modelInfo.transform.Find("Quad/ModelName").GetComponent<TextMeshPro>().text = productName;
            }
            else
            {
                Debug.LogError("Couldn't find modelInfo");
            }            
        }
        else
        {
            Debug.LogError("Loading glTF failed!");
        }
        
        // Loading process complete
        isLoadingModel = false;

    }

    /// <summary>
    /// Starts the texture coroutine and returns at once, without waiting for the download.
    /// </summary>
    private void LoadTextureDeferred(string textureUrl, Transform container)
    {
        Debug.Log("Loading Textures...");

        StartCoroutine(LoadTextureFromURL(textureUrl, container));
    }

    /// <summary>
    /// Looks up a networked object by view ID, moves it to InstanceContainer's world position and
    /// sets its local scale to 1.5 on every axis, without changing its parent.
    /// </summary>
    [PunRPC]
    void SetParentAndScale(int viewID)
    {
        PhotonView targetPhotonView = PhotonView.Find(viewID);
        GameObject manipulatorHandler = targetPhotonView.gameObject;
        manipulatorHandler.transform.position = InstanceContainer.transform.position;
        manipulatorHandler.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
    }
    
    /// <summary>
    /// Fits a model into a 0.3 cube in the container's parent space and centers it. For combined
    /// bounds of size (2, 1, 0.5) and center (0, 0.5, 0), the scale is 0.3 / 2 = 0.15, and
    /// localPosition moves by -(0, 0.075, 0).
    /// </summary>
    private void ResizeModelInstance(Transform item, Transform gltfContainer)
    {
        Debug.Log("Resizing " + gltfContainer.name + " of " + item.name);
        
        float maxSize = 0.3f;
        // Includes inactive renderers, so hidden parts still count toward the size.
        global::UnityEngine.Renderer[] renderers = gltfContainer.GetComponentsInChildren<global::UnityEngine.Renderer>(true); ;

        // With no renderers nothing is measured, and the container keeps its scale and position.
        if (renderers.Length == 0)
        {
            Debug.LogWarning("No Renderers found in glTF container.");
            return;
        }

        // Recalculates bounds from vertex data so renderer bounds are current. These are shared
        // meshes, so any other object using the same mesh sees the new bounds too.
        foreach (MeshFilter mf in gltfContainer.GetComponentsInChildren<MeshFilter>(true))
        {
            if (mf.sharedMesh != null)
            {
                mf.sharedMesh.RecalculateBounds();
            }
        }

        // Use the first renderer's center to create a base bounds in local space.
        UnityEngine.Bounds combinedBounds = new UnityEngine.Bounds(gltfContainer.InverseTransformPoint(renderers[0].bounds.center), UnityEngine.Vector3.zero);

        // Convert each renderer's world-space bounds to the gltfContainer's local space and encapsulate them.
        foreach (UnityEngine.Renderer renderer in renderers)
        {
            // renderer.bounds is a world-axis box; converting it into container space lets all
            // parts be joined in one frame.
            UnityEngine.Bounds localBounds = TransformBoundsToLocal(renderer.bounds, gltfContainer);
            combinedBounds.Encapsulate(localBounds);
        }

        // Handle edge cases with zero-sized bounds.
        if (combinedBounds.size == UnityEngine.Vector3.zero)
        {
            // Used only when all three sizes are zero, which keeps the division below finite; the
            // scale then becomes 0.3. A flat model with one zero side still works, because the
            // largest side is used.
            combinedBounds.size = UnityEngine.Vector3.one;
        }

        Debug.Log($"Combined Local Bounds Center: {combinedBounds.center}, Size: {combinedBounds.size}");

        // Compute the scale factor from the largest of the three dimensions.
        float maxDimension = UnityEngine.Mathf.Max(combinedBounds.size.x, combinedBounds.size.y, combinedBounds.size.z);
        // The largest side decides the factor, so the other sides end up at or below 0.3.
        float scaleFactor = maxSize / maxDimension;
        Debug.Log($"Scale Factor: {scaleFactor}");

        // The bounds are in the container's own local units, so parent-space size equals local
        // size times this scale. For example, 2 × 0.15 = 0.3.
        gltfContainer.localScale = UnityEngine.Vector3.one * scaleFactor;

        // Compute the offset to center the model. Use the entire centerOffset in gltfContainer’s local space.
        UnityEngine.Vector3 centerOffset = combinedBounds.center;
        // Subtracts the scaled bounds center, so the center of the model lands at the base's
        // origin.
        gltfContainer.localPosition -= centerOffset * scaleFactor;

        Debug.Log($"Final Scale: {gltfContainer.localScale}, Offset Applied: {-centerOffset * scaleFactor}, New Local Position: {gltfContainer.localPosition}");

        // Update your ObjectScaler component (if it exists) with the new scale.
        if (photonPrefabInstance.TryGetComponent<ObjectScaler>(out var scalerTry))
        {
            // Updates the ObjectScaler's originalScale to the fitted scale, if the base has that
            // component.
            scalerTry.originalScale = gltfContainer.transform.localScale;
        }
    }
    
    /// <summary>
    /// Converts a world-axis box into a box aligned with localSpace's axes. Each world half-extent
    /// is carried into local space as a vector, and the absolute components are summed, which
    /// always encloses the original box. Example: world extents (1, 1, 1) with a local space turned
    /// 45° about Y give local extents of about (1.414, 1, 1.414).
    /// </summary>
    private UnityEngine.Bounds TransformBoundsToLocal(UnityEngine.Bounds worldBounds, Transform localSpace)
    {
        // Transform the center into local space
        Vector3 localCenter = localSpace.InverseTransformPoint(worldBounds.center);

        // Get the world-space extents
        Vector3 worldExtents = worldBounds.extents;

        // Transform extents vectors into local space using their appropriate directions
        Vector3 localExtentX = localSpace.InverseTransformVector(worldExtents.x * Vector3.right);
        Vector3 localExtentY = localSpace.InverseTransformVector(worldExtents.y * Vector3.up);
        Vector3 localExtentZ = localSpace.InverseTransformVector(worldExtents.z * Vector3.forward);

        // Combine the absolute values to build a new approximate bounds in local space
        Vector3 localExtents = new Vector3(
            Mathf.Abs(localExtentX.x) + Mathf.Abs(localExtentY.x) + Mathf.Abs(localExtentZ.x),
            Mathf.Abs(localExtentX.y) + Mathf.Abs(localExtentY.y) + Mathf.Abs(localExtentZ.y),
            Mathf.Abs(localExtentX.z) + Mathf.Abs(localExtentY.z) + Mathf.Abs(localExtentZ.z)
        );

        // Bounds takes a full size, so the half-extents are doubled.
        return new UnityEngine.Bounds(localCenter, localExtents * 2f);
    }

    /// <summary>
    /// Sets the tag on obj and on every descendant, inactive ones included. GetComponentsInChildren
    /// also returns obj's own Transform, so the root is set twice. A null obj is ignored.
    /// </summary>
    private void SetTagRecursively(GameObject obj, string tag)
    {
        if (obj == null)
        {
            return;
        }

        obj.tag = tag;

        foreach (Transform child in obj.GetComponentsInChildren<Transform>(true))
        {
            child.gameObject.tag = tag;
            Debug.Log("Tagged handle: " + child.name + " as " + tag);
        }
    }
    
    /// <summary>
    /// Downloads one texture and sets it as the main texture of every renderer on obj or below it.
    /// obj is shrunk to zero scale during the download and its previous scale is restored
    /// afterwards, whether or not the download succeeds.
    /// </summary>
    public IEnumerator LoadTextureFromURL(string url, Transform obj)
    {
        List<UnityEngine.Renderer> renderers = new List<UnityEngine.Renderer>();

        UnityEngine.Renderer parentRenderer = obj.GetComponent<UnityEngine.Renderer>();
        if (parentRenderer != null)
        {
            renderers.Add(parentRenderer);
            Debug.Log("Found renderer on object: " + obj.name);
        }
        
        // Children are searched only when obj has direct children. GetComponentsInChildren also
        // returns obj's own renderer, so that renderer can be listed twice.
        if (obj.childCount > 0)
        {
            foreach (UnityEngine.Renderer childRenderer in obj.GetComponentsInChildren<UnityEngine.Renderer>())
            {
                renderers.Add(childRenderer);
                Debug.Log("Found renderer on child: " + childRenderer.name);
            }
        }
        else 
        {
            Debug.Log("Found NO renderer on child for: " + obj.name);
        }
        
        // With no renderers, the coroutine ends before changing the scale or sending a request.
        if (renderers.Count == 0)
        {
            Debug.LogError("No renderer found on " + obj.name + " or its children.");
            yield break;
        }

        Vector3 originalScale = obj.transform.localScale;
        // Hides the model until its texture arrives.
        obj.transform.localScale = Vector3.zero;
        
        // Percent-encodes characters that are not allowed in a URI, such as a space, which becomes
        // "%20".
        string safeUrl = System.Uri.EscapeUriString(url);
        UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(safeUrl);
        yield return uwr.SendWebRequest();

        if (uwr.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError($"[Texture Load Error] {uwr.error}\nURL: {safeUrl}\nResponse Code: {uwr.responseCode}");
        }
        else
        {
            // Returns the decoded texture from the download handler.
            Texture2D texture = DownloadHandlerTexture.GetContent(uwr);
            if (texture != null)
            {
                Debug.Log("Texture loaded successfully from: " + safeUrl);
                foreach (UnityEngine.Renderer r in renderers)
                {
                    if (r != null && r.material != null)
                    {
                        // Reading r.material gives this renderer its own material instance, so the
                        // texture does not touch the shared material asset.
                        r.material.mainTexture = texture;
                        Debug.Log("Texture applied to renderer: " + r.name);
                    }
                }
            }
            else
            {
                Debug.LogError("Texture is null after successful download.");
            }
        }

        // Reached on both success and failure, so the model always reappears with its saved scale.
        obj.transform.localScale = originalScale;
    }

    
    
    /// <summary>
    /// Runs on every client for a networked product press. It takes the base with the given view ID
    /// as photonPrefabInstance, then loads the glTF into it. A view ID of -1 skips the lookup and
    /// uses whatever photonPrefabInstance already holds.
    /// </summary>
    [PunRPC]
    public void RPC_LoadGLTF(int viewID, string productUrl, string productTexture)
    {
        // A client that is already loading ignores this RPC, so that client does not get the new
        // model.
        if (isLoadingModel)
        {
            Debug.Log("Already Loading GLTF Model");
            return;
        }
        
        PhotonView targetPhotonView = PhotonView.Find(viewID);
        if (targetPhotonView != null || viewID == -1)
        {
            if (viewID != -1)
            {
                photonPrefabInstance = targetPhotonView.gameObject;
            }
            InstantiateProductModel(productUrl, productTexture,"Model");
        }
        else
        {
            Debug.LogError($"PhotonView with ID {viewID} not found.");
        }


    }

    /// <summary>
    /// Spawns serverless model number index, and does so only when GlobalVariables reports
    /// serverless mode. In a room, this client creates the networked copy, and a buffered RPC makes
    /// the others, including players who join later, search for it by name. Outside a room it
    /// spawns locally.
    /// </summary>
    public void ServerlessLoadModel(int index)
    {
        if (GlobalVariables.instance != null)
        {
            if (GlobalVariables.instance.isServerless)
            {
                spawnedModelNameServerless = serverlessModels[index].name;
                if (PhotonNetwork.InRoom)
                {
                    // Targeting LocalPlayer runs the spawn on this client only, through Photon.
                    view.RPC("RPC_ServerlessLoadModel", PhotonNetwork.LocalPlayer, index);
                    view.RPC("RPC_SearchModel", RpcTarget.OthersBuffered, index);
                }
                else
                {
                    RPC_ServerlessLoadModel(index);
                }
            }
        }
    }
    
    /// <summary>
    /// Sets up the per-frame search in SetServerlessModelParent for a model another client spawned.
    /// </summary>
    [PunRPC]
    public void RPC_SearchModel(int index)
    {
        spawnedModelNameServerless = serverlessModels[index].name;
        isServerlessModelParentSet = false;
    }

    /// <summary>
    /// Replaces spawnedProduct with serverless model number index. Offline it instantiates the list
    /// entry under InstanceContainer. In a room it uses PhotonNetwork.Instantiate on the path
    /// "Serverless/Organs/&lt;name&gt;", so a prefab with the same name must exist at that path.
    /// </summary>
    [PunRPC]
    public void RPC_ServerlessLoadModel(int index)
    {
        if (spawnedProduct != null)
        {
            // Outside a room the old model is destroyed only locally; in a room
            // PhotonNetwork.Destroy is used.
            if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
                Destroy(spawnedProduct);
            else
                PhotonNetwork.Destroy(spawnedProduct);
        }
        string serverlessObjectResourcePath = $"Serverless/Organs/{serverlessModels[index].name}";

        if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
        {
            spawnedProduct = Instantiate(serverlessModels[index], Vector3.zero, Quaternion.identity, InstanceContainer.transform);
        }
        else
        {
             spawnedProduct = PhotonNetwork.Instantiate(serverlessObjectResourcePath, Vector3.zero, Quaternion.identity);
        }
        
        // Parents the model without keeping its world pose and zeroes its local pose, so it sits
        // exactly at InstanceContainer.
        spawnedProduct.transform.SetParent(InstanceContainer.transform, false);

        spawnedProduct.transform.localPosition = Vector3.zero;
        spawnedProduct.transform.localRotation = Quaternion.identity;
        spawnedProduct.TryGetComponent<PhotonView>(out PhotonView photonView);

        // Assumes the prefab has an ObjectManipulator. On each grab it creates a PIP follow point
        // at 0.5.
        spawnedProduct.GetComponent<ObjectManipulator>().OnManipulationStarted.AddListener((eventData) =>
        {
            PIPManager.instance.CreateFollowPoint(spawnedProduct.transform, 0.5f);
        });
        
        PIPManager.instance.SetCameraToPinPoint(2);
    }

    #region Master Client Sync

    /// <summary>
    /// Receiver side of the master's per-frame sync. It writes the world pose directly and ignores
    /// the call if this client has no spawned model.
    /// </summary>
    [PunRPC]
    public void RPC_SyncTransform(Vector3 position, Quaternion rotation)
    {
        if (spawnedProduct == null) return;

        // Update object locally for non-Master Clients
        spawnedProduct.transform.position = position;
        spawnedProduct.transform.rotation = rotation;
    }

    // Call this when you want to sync the object
    public void SyncTransform()
    {
        // Update calls this every frame. Only the master client sends a pose, so the master sends
        // one RPC per frame while a model exists.
        if (spawnedProduct == null) return;

        // Only the Master Client sends synchronization data
        if (PhotonNetwork.IsMasterClient)
        {
            // nameof ties the RPC name to the method, so renaming the method cannot break the
            // call.
            view.RPC(nameof(RPC_SyncTransform), RpcTarget.Others, spawnedProduct.transform.position, spawnedProduct.transform.rotation);
        }
    }

    #endregion
    
    /// <summary>
    /// In a room only the master client may open the panel; outside a room anyone can. Exactly one
    /// of the two panels is shown, depending on serverless mode.
    /// </summary>
    public void OnOpenCategoryPanel()
    {
        if (PhotonNetwork.InRoom)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }
        }

        bool isServerless = GlobalVariables.instance != null && GlobalVariables.instance.isServerless;

        categoryPanel.SetActive(!isServerless);
        categoryPanelServerless.SetActive(isServerless);
    }

    /// <summary>
    /// Sizes the background to the taller of the two button pools. It counts the active buttons in
    /// each pool, sets the height to count × backgroundSizeScale + 0.0725, and moves the background
    /// down by half the change so its top edge stays in place. Example: with a scale of 0.05, 4
    /// active categories and 6 active products, the height becomes 0.3725; from 0.2725 the change
    /// is 0.1, so it moves down 0.05.
    /// </summary>
    public void SetBackgroundHeight()
    {
        Vector3 originaSize = backgroundImage.localScale;
        Vector3 originalPos = backgroundImage.localPosition;
        int count = 0;
        int tempCount = 0;

        foreach (var button in categoryButtons)
        {
            if (!button.activeSelf)
                continue;
            tempCount++;
        }
        
        count = tempCount;
        tempCount = 0;
        
        foreach (var button in productButtons)
        {
            if (!button.activeSelf)
                continue;
            tempCount++;
        }
        
        Debug.Log($"Button count: {categoryButtons.Count} and {productButtons.Count} current max: {tempCount}");

        // The larger of the two counts wins, so whichever pool is taller sets the height.
        if (tempCount > count)
        {
            count = tempCount;
        }

        float newSize = count * backgroundSizeScale;
        newSize += 0.0725f;
        float deltaSize = newSize - originaSize.y;
        
        backgroundImage.localScale = new Vector3(originaSize.x, newSize, originaSize.z);
        backgroundImage.localPosition = new Vector3(originalPos.x, originalPos.y - (deltaSize / 2), originalPos.z);
    }
}
