/*
 * Spawns prefabs into the scene, each wrapped in a fresh instance of a shared base prefab placed
 * at SpawnedObjectsMainParent, and tracks the spawned CustomSceneObject components in a list.
 * Spawns come from a name lookup, a clamped index, or the F1 key with testSpawnIndex. Every frame
 * the controller copies the newest spawn into a second watch list and compares positions. Once a
 * lone watched object leaves the spawn point it stops being watched, and when two watched objects
 * sit within 0.1 units of each other the older one's base is destroyed. Manipulation start and end
 * events on spawned children toggle CustomSceneActivateSnappers.
 */
using Microsoft.MixedReality.Toolkit.UI;
using System.Collections.Generic;
using UnityEngine;

public class CustomSceneObjectSpawner : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, where a newer instance destroys the older one's GameObject and takes over.
    /// </summary>
    public static CustomSceneObjectSpawner instance;

    [Header("Base Obje Prefab")]
    [Tooltip("VR ile manipüle edeceðimiz temel obje prefab'ý.")]
    public GameObject baseObjectPrefab;

    [Header("Spawn Olabilecek Prefab'lar")]
    [Tooltip("Ýsimle veya index ile spawn edilecek prefab listesi.")]
    public List<GameObject> spawnablePrefabs;

    [Header("Test Parametreleri")]
    [Tooltip("Inspector'dan hangi indeksi test etmek istediðini ayarla.")]
    public int testSpawnIndex = 0;

    [Header("Spawn Edilen Objeler")]
    [Tooltip("Runtime'da spawnlanan CustomSceneObject'leri görebilmek için.")]
    public List<CustomSceneObject> spawnedObjects = new List<CustomSceneObject>();
    /// <summary>
    /// Holds spawns still being checked for overlap at the spawn point; entries drop out when they
    /// move away or are destroyed.
    /// </summary>
    public List<CustomSceneObject> spawnedObjectsControl = new List<CustomSceneObject>();

    public Transform SpawnedObjectsMainParent;

    void Awake()
    {
        // Unlike DynamicSceneLoadManager, here the existing instance is destroyed and the newest
        // one wins.
        if (instance != null && instance != this)
        {
            Destroy(instance.gameObject);
        }
        instance = this;
    }

    public void ClearNull()
    {
        spawnedObjects.RemoveAll(obj => obj == null);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            SpawnByIndex(testSpawnIndex);
        }

        SpawndedObjectController();
    }

    public void SpawnByName(string objectName)
    {
        // Matches the prefab asset name exactly; when names repeat, the first match in the list is
        // used.
        GameObject prefab = spawnablePrefabs.Find(p => p.name == objectName);
        if (prefab != null)
        {
            SpawnWithBase(prefab);
        }
        else
        {
            Debug.LogWarning($"[{name}] Prefab bulunamadý: {objectName}");
        }
    }

    float distance;

    void SpawndedObjectController()
    {
        // Destroyed objects compare equal to null in Unity, so these removals drop entries whose
        // base was destroyed, including by the overlap branch below on an earlier frame.
        spawnedObjects.RemoveAll(obj => obj == null);
        spawnedObjectsControl.RemoveAll(obj => obj == null);

        if (spawnedObjects.Count > 0)
        {
            // Only the newest spawn is added, and Contains keeps it from being added again on
            // later frames.
            if (!spawnedObjectsControl.Contains(spawnedObjects[spawnedObjects.Count - 1]))
            {
                spawnedObjectsControl.Add(spawnedObjects[spawnedObjects.Count - 1]);
            }
        }

        if (spawnedObjectsControl.Count == 1)
        {
            distance = Vector3.Distance(SpawnedObjectsMainParent.position, spawnedObjectsControl[0].transform.position);
            // A lone watched object that has been dragged more than 0.1 units from the spawn point
            // no longer needs watching.
            if (distance > 0.1f)
            {
                distance = 0.0f;
                spawnedObjectsControl.Remove(spawnedObjectsControl[0]);
                return;
            }
        }
        else if (spawnedObjectsControl.Count > 1)
        {
            // Two watched objects at nearly the same spot means a new spawn landed on one that was
            // never moved, so the older one at index 0 goes. Example: spawn A and leave it, then
            // spawn B; both sit at the main parent, the distance is 0, A's base is destroyed, and
            // the next frame's null cleanup drops A.
            distance = Vector3.Distance(spawnedObjectsControl[0].transform.position, spawnedObjectsControl[1].transform.position);
            if (distance >= -0.1 && distance < 0.1f)
            {
                // The base parent from SpawnWithBase goes with the child that holds
                // CustomSceneObject.
                Destroy(spawnedObjectsControl[0].transform.parent.gameObject);
            }
        }
    }

    public void SpawnByIndex(int index)
    {
        if (spawnablePrefabs == null || spawnablePrefabs.Count == 0)
        {
            Debug.LogWarning($"[{name}] Spawn listesi boþ!");
            return;
        }

        // Out-of-range indexes are pulled to the ends: with 5 prefabs, index 9 spawns entry 4 and
        // index -1 spawns entry 0.
        int cappedIndex = Mathf.Clamp(index, 0, spawnablePrefabs.Count - 1);
        GameObject prefab = spawnablePrefabs[cappedIndex];
        SpawnWithBase(prefab);
    }

    private void SpawnWithBase(GameObject prefab)
    {
        if (baseObjectPrefab == null)
        {
            Debug.LogError($"[{name}] BaseObjectPrefab atanmamış!");
            return;
        }

        // 1) Base objeyi main parent transform'un yerine spawn et
        GameObject baseObj = Instantiate(baseObjectPrefab, SpawnedObjectsMainParent.position, SpawnedObjectsMainParent.rotation);
        // Drops the "(Clone)" suffix that Instantiate appends.
        baseObj.name = baseObjectPrefab.name;

        // 2) Object manipulator çocuk objeye oraya takýlacak
        GameObject childObj = Instantiate(prefab, baseObj.transform);
        childObj.name = prefab.name;

        // Zeroing the local pose puts the child exactly on the base, so its world position equals
        // the spawn point, which the 0.1-unit checks in SpawndedObjectController depend on.
        childObj.transform.localPosition = Vector3.zero;
        childObj.transform.localRotation = Quaternion.identity;

        // 3) CustomSceneObject ekleyip initialize et
        CustomSceneObject cso = childObj.GetComponent<CustomSceneObject>();
        // The prefab must already carry CustomSceneObject; it is fetched, not added, and
        // initialized before being tracked.
        cso.Initialize();

        if (childObj.TryGetComponent<ObjectManipulator>(out var objectManipulator))
        {
            // manipülatör ile ilgili custom state için event eventleri kaydet
            if (CustomSceneActivateSnappers.instance != null)
            {
                // Listeners are wired only if the snapper singleton exists at spawn time, so
                // objects spawned before it exists never toggle it.
                objectManipulator.OnManipulationStarted.AddListener(OnManipulationStartedFunction);
                objectManipulator.OnManipulationEnded.AddListener(OnManipulationEndedFunction);
            }
        }
        else
        {
            Debug.Log($"Prefab {childObj.name} has no object manipulator");
        }

        // Added last, this becomes the newest entry, which SpawndedObjectController picks up on
        // the next Update.
        spawnedObjects.Add(cso);
    }

    public void OnManipulationStartedFunction(ManipulationEventData eventData)
    {
        Debug.Log($"Manipulation Started");
        CustomSceneActivateSnappers.instance.SetState(true);
    }

    public void OnManipulationEndedFunction(ManipulationEventData eventData)
    {
        Debug.Log($"Manipulation Ended");
        CustomSceneActivateSnappers.instance.SetState(false);
    }

    public void ClearAll()
    {
        // Iterates a copy because the loop destroys objects. Destroying the base parent takes the
        // child with it, and DestroyImmediate removes them at once rather than at the end of the
        // frame. The watch list is not cleared here; its now-null entries are dropped on the next
        // Update.
        foreach (var cso in new List<CustomSceneObject>(spawnedObjects))
        {
            if (cso != null && cso.transform.parent != null)
                DestroyImmediate(cso.transform.parent.gameObject);
        }
        spawnedObjects.Clear();
    }
}
