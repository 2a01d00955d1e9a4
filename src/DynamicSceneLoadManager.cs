/*
 * Builds one CustomSceneSelectButton per scene from CustomSceneManager and shows them a page at a
 * time. Start waits until the scene list is non-empty, refreshes it, waits one frame, then creates
 * the buttons and shows the first page. Paging only toggles which already-built buttons are
 * active, then updates the grid layout, the arrow buttons and an "n/total" label.
 */
using Microsoft.MixedReality.Toolkit.Utilities;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using TMPro;

public class DynamicSceneLoadManager : MonoBehaviour
{
    public static DynamicSceneLoadManager instance;

    [Header("Prefab ve Parent")]
    public CustomSceneSelectButton buttonPrefab;
    public Transform buttonsParent;

    public Interactable nextPageButton;
    public Interactable prevPageButton;

    [Header("Grid Layout (Opsiyonel)")]
    public GridObjectCollection gridCollection;

    [Header("Sayfa Göstergesi")]
    public TMP_Text pageIndicatorText;

    [Header("Paging Ayarları")]
    public int itemsPerPage = 6;

    int currentPage = 0;
    int pageCount = 0;

    readonly List<CustomSceneSelectButton> buttons = new List<CustomSceneSelectButton>();

    [Header("Large Image")]
    public CustomSceneSelectButton largeImage;
    public GameObject largeImageContainer;

    void Awake()
    {
        // Unlike CustomSceneObjectSpawner, a second instance destroys itself and the first one is
        // kept.
        if (instance != null && instance != this) { Destroy(gameObject); return; }
        instance = this;
        // The page buttons are wired in code, so they need no click handlers set in the Inspector.
        if (nextPageButton != null) nextPageButton.OnClick.AddListener(() => ChangePage(+1));
        if (prevPageButton != null) prevPageButton.OnClick.AddListener(() => ChangePage(-1));
    }

    void Start()
    {
        StartCoroutine(InitWhenScenesReady());
    }

    public void LoadScenesFromManager()
    {
        CustomSceneManager.instance.RefreshScenes();
    }

    IEnumerator InitWhenScenesReady()
    {
        // Polls once per frame; if scenes never arrive, this coroutine never finishes and no
        // buttons are built.
        while (CustomSceneManager.instance.scenesWrapper == null
               || CustomSceneManager.instance.scenesWrapper.scenes.Count == 0)
            yield return null;

        // extra wait for bugging
        CustomSceneManager.instance.RefreshScenes();
        yield return null;

        GenerateButtons();
        RefreshPageDisplay();
    }    

    void GenerateButtons()
    {
        // Destroy takes effect at the end of the frame, and clearing the list means only the
        // buttons created below are paged.
        foreach (Transform child in buttonsParent)
            Destroy(child.gameObject);
        buttons.Clear();

        var scenes = CustomSceneManager.instance.scenesWrapper.scenes;
        Debug.Log("Scenes Count : " + scenes.Count);

        for (int i = 0; i < scenes.Count; i++)
        {
            var sceneData = scenes[i].sceneId;
            // PREFAB SPAWN not setactive
            var btn = Instantiate(buttonPrefab, buttonsParent);
            btn.idx = i;
            btn.sceneData = sceneData;
            btn.largeImage = largeImage;
            btn.largeImageContainer = largeImageContainer;
            btn.grid = gridCollection;
            // UpdateInfo starts each tile's picture download as the tile is created.
            btn.UpdateInfo();
            // Load butonu varsa sceneIndex ata
            if (btn.TryGetComponent<CustomSceneLoadButton>(out var loader))
                loader.sceneIndex = i;

            buttons.Add(btn);
        }

        // Records on the manager that the URL scene list has been turned into buttons.
        CustomSceneManager.instance.isGetScenesFromUrl = true;
        gridCollection?.UpdateCollection();
    }


    void CalculatePageCount() =>
        pageCount = Mathf.Max(1, Mathf.CeilToInt((float)buttons.Count / itemsPerPage));

    void ShowPage()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            // With 6 per page, page 1 shows indexes 6 through 11.
            bool visible = i >= currentPage * itemsPerPage &&
                           i < (currentPage + 1) * itemsPerPage;

            buttons[i].gameObject.SetActive(visible);
        }

        if (prevPageButton != null)
            prevPageButton.gameObject.SetActive(currentPage > 0);
        if (nextPageButton != null)
            nextPageButton.gameObject.SetActive(currentPage < pageCount - 1);

        gridCollection?.UpdateCollection();
        UpdatePageIndicator();
    }

    void ChangePage(int direction)
    {
        // Clamping keeps the page between 0 and pageCount - 1, so pressing previous on the first
        // page changes nothing.
        currentPage = Mathf.Clamp(currentPage + direction,
                                  0, pageCount - 1);
        ShowPage();
    }

    public void RefreshPageDisplay()
    {
        currentPage = 0;
        CalculatePageCount();
        ShowPage();
        UpdatePageIndicator();
    }

    void UpdatePageIndicator()
    {
        if (pageIndicatorText == null) return;
        // Shown one-based: currentPage 1 of 3 pages reads 2/3.
        int displayPage = Mathf.Clamp(currentPage + 1, 1, pageCount);
        pageIndicatorText.text = $"{displayPage}/{pageCount}";
    }
}
