/*
 * Pages the scene list held by CustomSceneManager across a fixed set of load buttons, four scenes
 * per page. Each refresh recomputes the last page index and gives every button the scene index
 * currentPage × perPageCount + i along with that scene's name. Buttons past the end of the list
 * are hidden, and the previous and next controls appear only when a page exists in that direction.
 */
using TMPro;
using UnityEngine;

public class CustomSceneWebLoadManager : MonoBehaviour
{
    public static CustomSceneWebLoadManager instance;
    public System.Collections.Generic.List<CustomSceneLoadButton> loadButtons;

    private int perPageCount = 4;
    private int maxPage = 10;
    public int currentPage = 0;

    public GameObject nextPageButton;
    public GameObject previousPageButton;

    /// <summary>
    /// There is no duplicate check: the last instance to wake becomes the static reference.
    /// </summary>
    void Awake() => instance = this;

    void Start() => RefreshPage();

    public void SetLoadButtons()
    {
        if (perPageCount <= 0)
        {
            Debug.LogError("perPageCount must be greater than zero.");
            perPageCount = 4;
        }

        // The offset per page comes from perPageCount, while the number of buttons filled comes
        // from loadButtons.Count.
        int startIndex = currentPage * perPageCount;

        int sceneCount = CustomSceneManager.instance.scenesWrapper != null ? CustomSceneManager.instance.scenesWrapper.scenes.Count : 0;
        Debug.Log($"CustomSceneManager.instance.scenesWrapper.scenes.Count: {sceneCount}");

        for (int i = 0; i < loadButtons.Count; i++)
        {
            int sceneIndex = startIndex + i;
            CustomSceneLoadButton button = loadButtons[i];
            button.sceneIndex = sceneIndex;

            if (CustomSceneManager.instance.scenesWrapper != null &&
                sceneIndex < CustomSceneManager.instance.scenesWrapper.scenes.Count)
            {
                button.sceneName.text = CustomSceneManager.instance.scenesWrapper.scenes[sceneIndex].sceneId.name;
                button.gameObject.SetActive(true);
            }
            else
            {
                button.sceneName.text = "N/A";
                button.gameObject.SetActive(false);
            }
        }

        // Last page index: 9 scenes give (9-1)/4 = 2, so pages 0 to 2; with 0 scenes, -1/4
        // truncates to 0, so one empty page remains.
        maxPage = Mathf.Max(0, (sceneCount - 1) / perPageCount);
        UpdatePageUI();
    }

    public void ChangePage(bool isIncrement)
    {
        if (perPageCount <= 0)
        {
            Debug.LogError("perPageCount must be greater than zero.");
            perPageCount = 4;
        }

        // Stays put at either end, using the maxPage from the previous refresh.
        if (isIncrement && currentPage < maxPage)
            currentPage += 1;
        else if (!isIncrement && currentPage > 0)
            currentPage -= 1;

        RefreshPage();
    }

    private void UpdatePageUI()
    {
        previousPageButton.SetActive(currentPage > 0);
        nextPageButton.SetActive(currentPage < maxPage);
    }

    private void RefreshPage()
    {
        if (CustomSceneManager.instance.scenesWrapper != null)
        {
            int totalScenes = CustomSceneManager.instance.scenesWrapper.scenes.Count;
            maxPage = Mathf.Max(0, (totalScenes - 1) / perPageCount);
        }
        else
        {
            maxPage = 0;
        }

        SetLoadButtons();
        UpdatePageUI();
    }

}
