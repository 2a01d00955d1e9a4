/*
 * Loads a scene by name asynchronously in single mode, waits for it to finish, makes it active,
 * and then adjusts the UI for the destination. LoadScene stores the outgoing scene name before the
 * coroutine starts, and the coroutine checks it when entering MainPage. Arriving at
 * HandMenuLayoutExamples shows the MRTK3 components and re-enables tagged objects with their
 * descendants; any other scene hides the MRTK3 components through MRTK3ComponentManager. The
 * private helpers search by tag on each call and keep the last result in the array fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    /// <summary>
    /// Set before loading starts, so during and after the load it names the scene that was active
    /// when LoadScene was called.
    /// </summary>
    public string previousSceneName;
    private GameObject[] mrtk3Components;
    private GameObject[] roleMenuTagComponents;
    public static SceneLoader Instance;

    public void LoadScene(string sceneName)
    {
        previousSceneName = SceneManager.GetActiveScene().name;
        StartCoroutine(LoadSceneCoroutine(sceneName));

    }
     
    IEnumerator LoadSceneCoroutine(string sceneName)
    {
        Scene currentScene = SceneManager.GetActiveScene();

        
            if (!currentScene.IsValid())
            {
                Debug.LogError("Active scene is invalid, cannot unload it.");
                yield break;
            }

            Debug.Log("Active scene: " + currentScene.name);

            AsyncOperation loadOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
            // Single mode replaces the loaded scenes with the new one. The loop below logs
            // progress each frame until isDone is true.
            yield return null;

        while (!loadOp.isDone)
        {
            Debug.Log("Loading scene: " + sceneName + ", progress: " + loadOp.progress);
            yield return null;
        }

        // Looks up the loaded scene by name to make it active. An invalid result ends the
        // coroutine before any UI changes.
        Scene newScene = SceneManager.GetSceneByName(sceneName);
        if (!newScene.IsValid())
        {
            Debug.LogError("The scene '" + sceneName + "' couldn't be loaded.");
            yield break;
        }

        SceneManager.SetActiveScene(newScene);
        Debug.Log("Loaded Newscene: " + sceneName);

        if (sceneName == "HandMenuLayoutExamples")
        {
            Debug.LogError("Loaded Hand Menu Layout Examples Scene");

            MRTK3ComponentManager.Instance.ShowMRTK3Components();
            RestoreRoleMenuTagComponents();
        }
        else
        {
            MRTK3ComponentManager.Instance.HideMRTK3Components();
        }

        // Re-wires MainPage's buttons only when arriving from another scene; reloading MainPage
        // from itself skips this.
        if (sceneName == "MainPage" && previousSceneName != "MainPage")
        {
            MainPageController2 mainPageController2 = FindObjectOfType<MainPageController2>();
            if (mainPageController2 != null)
            {
                mainPageController2.AssignButtonEvents();
            }
        }

    }

    /// <summary>
    /// Activates each object tagged "MRTK3Component" that is itself switched off, together with
    /// every descendant.
    /// </summary>
    private void RestoreRoleMenuTagComponents()
    {
        roleMenuTagComponents = GameObject.FindGameObjectsWithTag("MRTK3Component");
        foreach (GameObject component in roleMenuTagComponents)
        {
            if (!component.activeSelf)
            {
                component.SetActive(true);

                // Tüm child objeleri de aktif tut
                RestoreChildComponents(component.transform);
            }
        }
    }

    /// <summary>
    /// Depth-first recursion that activates every descendant, not only direct children. The
    /// recursion goes as deep as the hierarchy below parent.
    /// </summary>
    private void RestoreChildComponents(Transform parent)
    {
        foreach (Transform child in parent)
        {
            child.gameObject.SetActive(true);

            if (child.childCount > 0)
            {
                // Eðer child'ýn de child objeleri varsa onlarý da kontrol et
                RestoreChildComponents(child);
            }
        }
    }
    /// <summary>
    /// Activates every object tagged "MRTK3Component" or "RoleMenu2Tag", reusing the array field
    /// for both searches.
    /// </summary>
    private void ResetMRTK3Components()
    {
        //MRTK3Component tagli tüm componentlarýn gameobjlerini aktif ediyoruz..
        mrtk3Components = GameObject.FindGameObjectsWithTag("MRTK3Component");
        foreach (GameObject component in mrtk3Components)
        {
            component.SetActive(true);
        }

        //RoleMenu2Tag taglýlarýn gameobjlerini de aktif ediyoruz..
        mrtk3Components = GameObject.FindGameObjectsWithTag("RoleMenu2Tag");
        foreach (GameObject component in mrtk3Components)
        {
            component.SetActive(true);
        }

    }

    /// <summary>
    /// Deactivates tagged objects but keeps any named InputField, NoneNativeKeyboard or
    /// NonNativeKeyboard, and anything nested below them.
    /// </summary>
    private void HideMRTK3Components()
    {
        //MRTK3 tagli GameObjlerini devre dýþý býrakýyoruz..
        mrtk3Components = GameObject.FindGameObjectsWithTag("MRTK3Component");

        foreach (GameObject component in mrtk3Components)
        {
            if (component.name != "InputField" && component.name != "NoneNativeKeyboard" && component.name != "NonNativeKeyboard")
            {
                bool IsUIChild = false;
                // Walks the parent chain up to the scene root, so an object nested at any depth
                // under one of those names stays active.
                for (Transform parent = component.transform.parent; parent != null; parent = parent.parent)
                {
                    if(parent.name == "InputField" || parent.name == "NoneNativeKeyboard" || parent.name == "NonNativeKeyboard")
                    {
                        IsUIChild = true;
                        break;
                    }
                }

                if (!IsUIChild)
                {
                    component.SetActive(false);
                }
            }
        }
    }
}
