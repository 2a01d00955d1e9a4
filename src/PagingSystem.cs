/*
 * Builds one button per spawnable prefab, or one per marketplace product from ProductAPIManager,
 * under this object's transform, and shows them a page at a time with optional search, filter and
 * sort. Start chooses the source, builds the buttons and wires the search field and dropdowns.
 * Each builder records every button in buttons and stores its lowercase category in
 * buttonCategories. Paging reads either buttons or, after any search, filter or sort change,
 * filteredButtons, which holds the matching buttons in display order. currentPage and pageCount
 * are shared by both paging paths, and every rebuild of filteredButtons resets currentPage to 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro; // TextMeshPro için
using Microsoft.MixedReality.Toolkit.Utilities;
using Microsoft.MixedReality.Toolkit.UI;
using System;

public class PagingSystem : MonoBehaviour
{
    [Header("Spawner ve Prefab Ayarları")]
    [Tooltip("SpawnByIndex(int) metodunu içeren script")]
    public CustomSceneObjectSpawner spawner;
    
    [Tooltip("Spawn Button olarak kullanacağın prefab")]
    public GameObject spawnButtonPrefab;

    [Header("Grid Layout (isteğe bağlı)")]
    [Tooltip("Butonları otomatik yerleştiren MRTK GridObjectCollection")]
    public GridObjectCollection gridCollection;

    [Header("Sayfalama Ayarları")]
    [Tooltip("Her sayfada kaç buton gözüksün")]
    public int itemsPerPage = 9;

    [Tooltip("Geri sayfa butonu (Inspector’dan sürükle)")]
    public GameObject prevButton;

    [Tooltip("İleri sayfa butonu (Inspector’dan sürükle)")]
    public GameObject nextButton;

    [Header("Sayfa Bilgisi UI")]
    [Tooltip("“mevcut/total” formatında sayfa bilgisini gösteren TMP_Text")]
    public TMP_Text pageText;

    [Header("Arama Özelliği")]
    [Tooltip("Prefab isimlerinde ve kategorilerde arama yapılacak TMP_InputField")]
    public TMP_InputField searchInput;
    [Header("Filtre ve Sıralama Ayarları")]
    public TMP_Dropdown filterDropdown;
    public TMP_Dropdown sortDropdown;

    public enum FilterBy
    {
        All,
        SmallObjects,
        LargeObjects,
        Category,
    }
    public enum SortBy
    {
        NameAZ,
        NameZA,
    }

    private FilterBy currentFilter = FilterBy.All;
    private SortBy currentSort = SortBy.NameAZ;
    /// <summary>
    /// Every generated button in creation order; paging indexes into this list when no filtered
    /// view is active.
    /// </summary>
    private List<GameObject> buttons = new List<GameObject>();

    /// <summary>
    /// Zero-based page index. UpdatePageText shows it plus one, so currentPage 0 with 3 pages reads
    /// "1/3".
    /// </summary>
    int currentPage = 0;
    int pageCount = 0;

    /// <summary>
    /// Buttons that pass the current search and filter, sorted by name. Once this list is non-empty
    /// it takes over from buttons in ShowPage.
    /// </summary>
    private List<GameObject> filteredButtons = new List<GameObject>();
    /// <summary>
    /// Lowercased category for each button, or an empty string when there is none. Search and the
    /// Category filter compare it for exact equality with the search term.
    /// </summary>
    private Dictionary<GameObject, string> buttonCategories = new Dictionary<GameObject, string>();

    [Header("Marketplace Modu")]
    [Tooltip("Marketplace butonlarını göstermek için true yapılır")]
    public bool isMarketplace = false;

    [Tooltip("Marketplace butonları için özel prefab")]
    public GameObject marketplaceButtonPrefab;


    void Start()
    {
        // Falls back to a GridObjectCollection on this same GameObject. The field can still be
        // null afterwards, and every later use checks for that.
        if (gridCollection == null)
        {
            // Pagination’u grid üzerinden de kullanmak istersen:
            gridCollection = GetComponent<GridObjectCollection>();
        }

        if (isMarketplace)
        {
            // Starts the product request. GenerateMarketplaceButtons then polls
            // ProductAPIManager.instance.productList until it holds at least one product.
            ProductAPIManager.instance.GetCategoryProducts("");
            StartCoroutine(GenerateMarketplaceButtons());
          
        }
        else
        {
            GenerateButtons();


            
        }
        // In marketplace mode the coroutine may still be waiting for products at this point, so
        // these calls can page an empty list. The coroutine calls both methods again once it has
        // built the buttons.
        RefreshPaging();
        ShowPage();

        if (searchInput != null)
        {
            searchInput.onValueChanged.AddListener(OnSearchValueChanged);
        }


        if (filterDropdown != null)
        {
            filterDropdown.ClearOptions();
            // Option indices follow the enum's declaration order (All=0 … Category=3), so
            // OnFilterDropdownChanged can cast the dropdown index straight to FilterBy.
            filterDropdown.AddOptions(new List<string>(Enum.GetNames(typeof(FilterBy))));
            filterDropdown.onValueChanged.AddListener(OnFilterDropdownChanged);
        }
        if (sortDropdown != null)
        {
            sortDropdown.ClearOptions();
            sortDropdown.AddOptions(new List<string>(Enum.GetNames(typeof(SortBy))));
            sortDropdown.onValueChanged.AddListener(OnSortDropdownChanged);
        }
    }

   /// <summary>
   /// Coroutine that clears the old buttons and waits frame by frame until productList is
   /// non-empty. It then creates one marketplace button per product, wires each click to
   /// ModelButton.LoadModel, and repages. If the list never fills, it keeps yielding every frame.
   /// </summary>
   public IEnumerator GenerateMarketplaceButtons()
{
        Debug.Log("Fonksiyona girdi");

        // 1) Eski butonları temizle
        foreach (Transform child in transform)
            Destroy(child.gameObject);
        // Destroy takes effect only at the end of the frame, so old children may still sit under
        // the transform for now. The lists are cleared at once, so paging no longer sees those
        // children.
        buttons.Clear();
        buttonCategories.Clear();

        // 2) ProductAPIManager.productList dolana kadar bekle
        while (ProductAPIManager.instance.productList.Count <= 0)
        {
            yield return null;
        }

        // 3) Ürün listesini al
        List<Product> products = ProductAPIManager.instance.productList;
        Debug.Log("Products çekildi ve butonlar üretiliyor." + products.Count);

        for (int i = 0; i < products.Count; i++)
        {
            var product = products[i];
            // Prefab’dan buton oluştur
            var go = Instantiate(marketplaceButtonPrefab, transform);
            go.name = "MarketBtn_" + product.name;

            // MRTK ButtonConfigHelper üzerinden in-world UI kontrolü
            var helper = go.GetComponent<ButtonConfigHelper>();
            if (helper != null)
            {
                helper.MainLabelText = product.name;
            helper.OnClick.RemoveAllListeners();

            // The product data and click listener are wired only when both ButtonConfigHelper and
            // ModelButton exist. A button missing either one still gets a category and is paged,
            // but has no LoadModel listener.
            var modelButton = go.GetComponent<ModelButton>();
               
                if (modelButton != null)
                {
                    // Verinin ModelButton’a işlenmesi
                    modelButton.Initialize(product);

                    // helper üzerindeki OnClick’e LoadModel() çağrısı
                    helper.OnClick.AddListener(() => modelButton.LoadModel());
                    Debug.Log("butonlar üretildi ve initalize edildi.");
                }
            }
            // 1) Default boyut true: SmallObject = true
            bool isSmall = true;

            // 2) SpawnButtonType komponenti ekli mi?
            SpawnButtonType sbt;
            // Every marketplace item is treated as small, so the SmallObjects filter keeps it and
            // LargeObjects hides it. The flag is set only when the prefab carries SpawnButtonType.
            if (go.TryGetComponent<SpawnButtonType>(out sbt))
            {
                sbt.ChangeButtonColor(isSmall);
                sbt.isSmallObject = isSmall;
            }

            // 3) Kategori sözlüğü oluştur
            string category = product.category != null ? product.category.ToLower() : "";
            // The category is lowercased so the lowercased search term can match it exactly. A
            // product with a null category is stored with an empty string.
            buttonCategories.Add(go, category);
            buttons.Add(go);
        }

        // Grid düzeni güncelle
       

        if (gridCollection != null)
        gridCollection.UpdateCollection();

        RefreshPaging();
        ShowPage();
}



    /// <summary>
    /// Replaces all buttons with one per entry in spawner.spawnablePrefabs. Each button is labelled
    /// with the prefab name and spawns that prefab by list index when clicked. Its color follows
    /// SnapableObject.isSmallObject, and its category comes from CustomSceneObject. This method
    /// does not repage; Start calls RefreshPaging and ShowPage afterwards.
    /// </summary>
    void GenerateButtons()
{
    Debug.Log("=== GenerateButtons started ===");

    // Eski butonları sil
    Debug.Log($"Destroying existing buttons. Current child count: {transform.childCount}");
    foreach (Transform child in transform)
    {
        Debug.Log($"Destroying child: {child.gameObject.name}");
        Destroy(child.gameObject);
    }
    buttons.Clear();
    buttonCategories.Clear();
    Debug.Log("Cleared buttons list and buttonCategories dictionary.");

    // prefab sayısı
    Debug.Log($"Spawner: {spawner}, Spawnable prefab count: {spawner.spawnablePrefabs.Count}");

    // Her prefab için buton oluştur
    for (int i = 0; i < spawner.spawnablePrefabs.Count; i++)
    {
        var prefab = spawner.spawnablePrefabs[i];
        Debug.Log($"Creating button for prefab at index {i}: {prefab.name}");

        GameObject go = Instantiate(spawnButtonPrefab, transform);
        go.name = "SpawnBtn_" + prefab.name;
        Debug.Log($"Instantiated button: {go.name}");

        ButtonConfigHelper helper = go.GetComponent<ButtonConfigHelper>();
        if (helper != null)
        {
            helper.MainLabelText = prefab.name;
            Debug.Log($"Set button label text: {prefab.name}");

            helper.OnClick.RemoveAllListeners();
            Debug.Log("Removed all previous listeners from button.");

            // closure için yerel kopya
            int index = i;
            // The lambda captures index rather than the shared loop variable i, so each button
            // keeps its own list position; for example, the third button always calls
            // SpawnByIndex(2).
            helper.OnClick.AddListener(() =>
            {
                Debug.Log($"Button clicked. Spawning prefab at index {index}: {prefab.name}");
                spawner.SpawnByIndex(index);
            });
            Debug.Log("Added click listener to button.");
        }
        else
        {
            Debug.LogWarning($"ButtonConfigHelper component not found on button: {go.name}");
        }

        // The prefab's SnapableObject sets the button color and, through ChangeButtonColor, the
        // isSmallObject flag used by the size filters. Without it, the flag keeps whatever value
        // the button prefab has.
        SnapableObject snap = prefab.GetComponent<SnapableObject>();
        if (snap != null)
        {
            go.GetComponent<SpawnButtonType>().ChangeButtonColor(snap.isSmallObject);
            Debug.Log($"Changed button color based on isSmallObject: {snap.isSmallObject}");
        }
        else
        {
            Debug.LogWarning($"SnapableObject component not found on prefab: {prefab.name}");
        }

        CustomSceneObject cso = prefab.GetComponent<CustomSceneObject>();

        string categoryStr = "";
        if (cso != null && cso.category != null)
        {
            categoryStr = cso.category.ToLower();
            Debug.Log($"Prefab category found: {cso.category} (converted to: {categoryStr})");
        }
        else
        {
            Debug.Log("Prefab has no CustomSceneObject component or category is null, assigning empty category.");
        }

        // Stored lowercased, or empty when there is no CustomSceneObject or no category, so search
        // can compare it directly with the lowercased term.
        buttonCategories.Add(go, categoryStr);
        Debug.Log($"Added button to buttonCategories: {go.name} -> {categoryStr}");

        buttons.Add(go);
        Debug.Log($"Added button to buttons list: {go.name}");
    }

    Debug.Log($"Total buttons created: {buttons.Count}");

    // GridCollection varsa güncelle
    if (gridCollection != null)
    {
        Debug.Log("GridCollection found, updating collection layout.");
        gridCollection.UpdateCollection();
    }
    else
    {
        Debug.Log("GridCollection is null, skipping UpdateCollection.");
    }

    Debug.Log("=== GenerateButtons finished ===");
}


    // Sayfa sayısını hesapla
    void RefreshPaging()
    {
        // Guards the division below: a page size of zero or less is logged and replaced with 9.
        if (itemsPerPage <= 0)
        {
            Debug.LogError("itemsPerPage must be greater than zero.");
            itemsPerPage = 9;
        }

        // Counts pages over all buttons, ignoring any filter. For example, 20 buttons at 9 per
        // page gives ceil(2.22) = 3 pages, and 0 buttons gives 0.
        pageCount = Mathf.CeilToInt(buttons.Count / (float)itemsPerPage);

        UpdatePageText();
    }

    /// <summary>
    /// Shows only the slice of buttons for currentPage, then updates the prev/next arrows, the grid
    /// layout and the page label. Called by Start, the builders, NextPage and PrevPage.
    /// </summary>
    void ShowPage()
    {
        // Once a search, filter or sort has built the filtered list, ShowPageFiltered() pages it
        if (filteredButtons.Count > 0 || (searchInput != null && !string.IsNullOrWhiteSpace(searchInput.text)))
        {
            // While the search text is non-empty, the filtered view is kept even if it matched
            // nothing. An unmatched search therefore shows no buttons rather than falling back to
            // the full list.
            ShowPageFiltered();
            return;
        }

        // Normal pagination
        for (int i = 0; i < buttons.Count; i++)
        {
            // Page p covers indices p*itemsPerPage through (p+1)*itemsPerPage-1. With 9 per page,
            // page 1 shows indices 9 to 17 and hides the rest.
            bool isOnCurrentPage = (i >= currentPage * itemsPerPage && i < (currentPage + 1) * itemsPerPage);
            buttons[i].SetActive(isOnCurrentPage);
        }

        // “Next” ve “Prev” butonlarının aktif/inaktif durumlarını ayarla
        if (prevButton != null) prevButton.SetActive(currentPage > 0);
        // With pageCount 0 or 1 this condition is false, so Next is hidden whenever there is at
        // most one page.
        if (nextButton != null) nextButton.SetActive(currentPage < pageCount - 1);

        // Grid’i güncelle
        if (gridCollection != null)
            gridCollection.UpdateCollection();

        // Sayfa bilgisi metnini de güncelle
        UpdatePageText();
    }

    // Sayfa bilgisinin "mevcut/total" olarak görünmesi için yardımcı metot
    void UpdatePageText()
    {
        if (pageText != null)
        {
            // An empty list gives pageCount 0, so the label then reads "1/0".
            pageText.text = (currentPage + 1).ToString() + "/" + pageCount.ToString();
        }
    }

    /// <summary>
    /// Advances only while a later page exists, then redraws through ShowPage so the active view
    /// (full or filtered) is used.
    /// </summary>
    public void NextPage()
    {
        if (currentPage < pageCount - 1)
        {
            currentPage++;
            ShowPage();
        }
    }

    /// <summary>
    /// Stops at page 0. At either edge, currentPage stays unchanged and no redraw happens.
    /// </summary>
    public void PrevPage()
    {
        if (currentPage > 0)
        {
            currentPage--;
            ShowPage();
        }
    }

    /// <summary>
    /// Runs on every edit of the search field. It first matches the term against names or exact
    /// categories and sets pageCount. ApplySearchFilterSort then rebuilds filteredButtons from
    /// searchInput.text with the filter and sort applied, and that result is what gets shown.
    /// </summary>
    public void OnSearchValueChanged(string searchTerm)
    {
        searchTerm = searchTerm.ToLower().Trim();
        filteredButtons.Clear();

        foreach (GameObject btn in buttons)
        {
            string btnName = btn.name.ToLower();
            string btnCategory = "";

            if (buttonCategories.ContainsKey(btn))
                btnCategory = buttonCategories[btn];

            // Names include the "SpawnBtn_" or "MarketBtn_" prefix, so the term is matched against
            // that whole lowercased string. An empty term is contained in every name and matches
            // all buttons.
            bool matchesName = btnName.Contains(searchTerm);
            // The category must equal the term exactly: "chair" matches category "chair" but "cha"
            // does not, though "cha" can still match by name.
            bool matchesCategory = btnCategory.Equals(searchTerm);

            bool matches = matchesName || matchesCategory;

            btn.SetActive(matches);
            if (matches)
                filteredButtons.Add(btn);
        }

        pageCount = Mathf.CeilToInt(filteredButtons.Count / (float)itemsPerPage);
        currentPage = 0;
        
        ApplySearchFilterSort();

        ShowPageFiltered();
    }

    /// <summary>
    /// Pages filteredButtons the same way ShowPage pages buttons. Buttons outside the list were
    /// already deactivated by the pass that built it.
    /// </summary>
    void ShowPageFiltered()
    {
        // Her şeyi önce gizle
        foreach (var btn in filteredButtons)
        {
            btn.SetActive(false);
        }

        // Sonra sadece ilgili sayfadakileri göster
        for (int i = 0; i < filteredButtons.Count; i++)
        {
            // i is the position in the sorted filtered list, so under NameZA page 0 shows the nine
            // names that sort last.
            bool isOnCurrentPage = (i >= currentPage * itemsPerPage && i < (currentPage + 1) * itemsPerPage);
            filteredButtons[i].SetActive(isOnCurrentPage);
        }

        // “Next” ve “Prev” butonlarının görünürlüğü
        if (prevButton != null) prevButton.SetActive(currentPage > 0);
        if (nextButton != null) nextButton.SetActive(currentPage < pageCount - 1);

        // Grid’i güncelle
        if (gridCollection != null)
            gridCollection.UpdateCollection();

        // Sayfa bilgisi
        UpdatePageText();
    }

    /// <summary>
    /// The index maps to FilterBy because the options were built from the enum names. The full
    /// rebuild combines the new filter with the current search text and returns to page 0.
    /// </summary>
    void OnFilterDropdownChanged(int index)
    {
        currentFilter = (FilterBy)index;
        ApplySearchFilterSort();
    }

    /// <summary>
    /// Same mapping as the filter dropdown; the rebuild re-sorts and returns to page 0.
    /// </summary>
    void OnSortDropdownChanged(int index)
    {
        currentSort = (SortBy)index;
        ApplySearchFilterSort();
    }

    /// <summary>
    /// Rebuilds filteredButtons from all buttons. A button is kept when it passes both the search
    /// (an empty term passes all) and the dropdown filter; the others are deactivated. The result
    /// is sorted by GameObject name and paging restarts at page 0.
    /// </summary>
    void ApplySearchFilterSort()
    {
        string searchTerm = (searchInput != null) ? searchInput.text.ToLower().Trim() : "";
        filteredButtons.Clear();

        foreach (GameObject btn in buttons)
        {
            string btnName = btn.name.ToLower();
            string btnCategory = buttonCategories.ContainsKey(btn) ? buttonCategories[btn] : "";
            // The size filters read SpawnButtonType.isSmallObject, which was set when the button
            // was built.
            bool isSmall = btn.GetComponent<SpawnButtonType>().isSmallObject;

            // Öncelikle arama
            bool matchesSearch = string.IsNullOrWhiteSpace(searchTerm)
                                || btnName.Contains(searchTerm)
                                || btnCategory.Equals(searchTerm);

            // Sonra filtre
            bool matchesFilter = false;
            switch (currentFilter)
            {
                case FilterBy.All:
                    matchesFilter = true;
                    break;
                case FilterBy.SmallObjects:
                    matchesFilter = isSmall;
                    break;
                case FilterBy.LargeObjects:
                    matchesFilter = !isSmall;
                    break;
                // The Category filter reuses the search term. With an empty search box only
                // buttons with an empty category pass; typing "lamp" keeps only buttons whose
                // category is exactly "lamp".
                case FilterBy.Category:
                    // Aramadaki terime göre kategori filtreleme
                    matchesFilter = btnCategory.Equals(searchTerm);
                    break;
                default:
                    matchesFilter = true;
                    break;
            }

            bool matches = matchesSearch && matchesFilter;
            btn.SetActive(matches);
            if (matches)
                filteredButtons.Add(btn);
        }

        // Şimdi sıralama (Name A-Z / Name Z-A)
        filteredButtons.Sort((a, b) =>
        {
            string aName = a.name;
            string bName = b.name;
            // currentSort is read on each comparison, and NameZA simply swaps the arguments. For
            // example, "SpawnBtn_Chair" sorts before "SpawnBtn_Table" under NameAZ and after it
            // under NameZA.
            if (currentSort == SortBy.NameAZ)
                return string.Compare(aName, bName);
            else
                return string.Compare(bName, aName);
        });

        // Sayfa sayısını güncelle
        pageCount = Mathf.CeilToInt(filteredButtons.Count / (float)itemsPerPage);
        // Every rebuild returns to the first page, because the old page index can exceed the new
        // page count.
        currentPage = 0;

        // Sayfa göster
        ShowPageFiltered();
    }
}
