/*
 * Keeps one showroom controller that survives scene loads. It spawns one organ model at a time
 * under a spawner, shows the organ's name and description, fades an information panel in and out,
 * and switches scenes. Because currentOrgan is static, the organ on display is shared across the
 * class.
 */
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ShowroomManager : MonoBehaviour
{
    public float duration = 5f;

    [Header("Organ Objects")]
    public GameObject[] organObjects;
    [Space]
    public Transform organSpawner;

    [Space]
    public GameObject organShowroom;

    [Space]
    public TextMeshPro InfoTitle;
    public TextMeshPro InfoDescription;

    [Space]
    public static GameObject currentOrgan;
    public CanvasGroup InformationCanvasGroup;


    public static ShowroomManager Instance { get; private set; }

    void Awake()
    {
        // Singleton kontrolü
        if (Instance != null && Instance != this)
        {
            // A second copy, such as one in a reloaded scene, destroys itself, so Instance keeps
            // pointing at the first.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject); // Sahne değiştirilirken de korunur
    }

    private void Start()
    {
        FadeOut();
    }

    public void FadeOut()
    {
        StartCoroutine(FadeCanvasGroupAlpha(InformationCanvasGroup, 1, 0, duration));        
    }

    public void FadeIn()
    {
        StartCoroutine(FadeCanvasGroupAlpha(InformationCanvasGroup, 0f, 1f, duration));
    }

    private IEnumerator FadeCanvasGroupAlpha(CanvasGroup cg, float start, float end, float duration)
    {
        // Waits one second before fading, then lerps linearly: from 1 to 0 over 5 seconds, alpha
        // is 0.5 at 2.5 s. The last assignment sets the exact end value, even when a zero duration
        // skips the loop.
        yield return new WaitForSeconds(1);

        float elapsedTime = 0f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            cg.alpha = Mathf.Lerp(start, end, elapsedTime / duration);
            yield return null;
        }
        cg.alpha = end;
    }

    public void InstantiateOrganByIndex(int index)
    {
        // Clones the prefab at its own world position and rotation under organSpawner. The new
        // clone exists before the old one is destroyed, and the prefab must carry an OrganObject
        // for the text lookups.
        GameObject organ = Instantiate
            (
                organObjects[index],
                organObjects[index].transform.position,
                organObjects[index].transform.rotation,
                organSpawner
            );

        if (currentOrgan != null)
        {
            Destroy(currentOrgan);
            currentOrgan = null;
        }
        currentOrgan = organ;
        InfoTitle.text = organ.GetComponent<OrganObject>().OrganName;
        InfoDescription.text = organ.GetComponent<OrganObject>().Description;
    }

    public void LoadMiniGame()
    {
        SceneManager.LoadScene("Minigame", LoadSceneMode.Single);
    }

    public void LoadGameManager()
    {
        Debug.LogError("GameManager Loaded");

        if (RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null)
        {
            // Sets preventLoad on the session tracker before the scene switch, so the tracker can
            // see the flag during the load.
            RoomSessionTracker.Instance.preventLoad = true;
        }

        SceneManager.LoadScene("GameManager");
    }

    public void ToggleOrgans()
    {
        organShowroom.SetActive(!organShowroom.activeSelf);
    }
}
