/*
 * Maps classroom module identifiers to scene objects and lets callers enable and place them by
 * identifier. Awake registers the singleton and hides every module when a scene ID is already
 * selected on the scene manager. It then builds the lookup from the serialized list and subscribes
 * to scene loads, and OnDestroy removes that subscription. Each load of the scene named Class 1
 * hands off to the scene manager's classroom loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

public class CustomSceneClassroomModuleManager : MonoBehaviour
{
    public static CustomSceneClassroomModuleManager instance;
    [System.Serializable]
    public class ModuleData
    {
        public ClassroomModule module;
        public GameObject gameObject;
    }

    [Header("Module Objects")]
    public List<ModuleData> modules = new List<ModuleData>();
    private Dictionary<ClassroomModule, GameObject> _moduleDict;

    private void Awake()
    {
        instance = this;
        // Depends on CustomSceneManager.instance existing before this Awake runs.
        if (!String.IsNullOrEmpty(CustomSceneManager.instance.selectedSceneID))
        {
            foreach (var module in modules)
            {
                module.gameObject.SetActive(false);
            }
        }
        _moduleDict = new Dictionary<ClassroomModule, GameObject>();
        for (var i = 0; i < modules.Count; i++)
        {
            var data = modules[i];
            // When a module appears twice in the list, the first entry wins and later ones are
            // ignored.
            if (!_moduleDict.ContainsKey(data.module))
            {
                _moduleDict.Add(data.module, data.gameObject);
            }
        }
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if(scene.name == "Class 1")
        {
            Debug.Log("Scene is class 1");
            CustomSceneManager.instance.LoadSceneClassroom();
        }
        else
        {
            Debug.Log("Scene isn't class 1");
        }
    }

    /// <summary>
    /// Sets the active state, position, and rotation of a module by its classroom module type.
    /// </summary>
    /// <param name="module">The module identifier.</param>
    /// <param name="active">Should the module be enabled or disabled?</param>
    /// <param name="position">Target world position.</param>
    /// <param name="rotationEuler">Euler angles for rotation.</param>
    public void SetModule(ClassroomModule module, bool active, Vector3 position, Vector3 rotationEuler)
    {
        // Unknown modules or destroyed objects are skipped silently, with nothing moved.
        if (!_moduleDict.TryGetValue(module, out var moduleObject) || moduleObject == null)
        {
            return;
        }

        moduleObject.SetActive(active);
        moduleObject.transform.position = position;
        moduleObject.transform.rotation = Quaternion.Euler(rotationEuler);
    }
}
