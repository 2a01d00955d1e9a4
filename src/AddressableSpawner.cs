/*
 * Loads and instantiates Addressable prefabs on request, and tracks each spawned instance so it
 * can be released later. Each SpawnReference first loads its asset asynchronously. On success it
 * instantiates the asset under its parent, records the instance and invokes the caller's callback;
 * on a load failure it logs and still invokes the callback. SpawnReferenceAtIndex starts a spawn
 * only for entries not yet marked spawned, and marks the entry once that chain completes. Awake
 * stores the component in a static field for global access.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Collections.Generic;
using System;
using Photon.Pun;

public class AddressableSpawner : MonoBehaviourPunCallbacks
{
    [System.Serializable]
    public class SpawnReference
    {
        public AssetReferenceGameObject spawnObject;
        public GameObject assetInstance; 
        [Space]
        public bool isSpawnAtStart;
        public bool bypassAndroid;
        public Transform parent;
        [HideInInspector] public bool hasSpawned = false;
        private GameObject loadedPrefab;
        public int index;
        private Action onLoadComplete;
        /// <summary>
        /// Only one pending callback is stored per entry, so a second call before completion
        /// replaces the first callback.
        /// </summary>
        public void LoadAndInstantiate(Action onComplete = null)
        {
            onLoadComplete = onComplete;
            spawnObject.LoadAssetAsync<GameObject>().Completed += handle =>
            {
                if (handle.Status == AsyncOperationStatus.Succeeded)
                {
                    loadedPrefab = handle.Result;
                    Instantiate();
                }
                else
                {
                    Debug.LogError($"Failed to load asset: {handle.OperationException}");
                    onLoadComplete?.Invoke(); // Notify completion
                }
            };
        }

        private void Instantiate()
        {
            // Passing false keeps the prefab's local position and rotation relative to parent,
            // rather than preserving a world-space pose.
            spawnObject.InstantiateAsync(parent, false).Completed += handle =>
            {
                OnAddressableInstantiated(handle);
                onLoadComplete?.Invoke(); // Notify completion
            };
        }

        private void OnAddressableInstantiated(AsyncOperationHandle<GameObject> handle)
        {
            // This is set before the status check, so a failed instantiation also counts as
            // spawned.
            hasSpawned = true;

            if (handle.Status == AsyncOperationStatus.Succeeded)
            {
                instanceReferences.Add(handle.Result);
            }
            else
            {
                Debug.LogError($"Instantiation failed: {handle.Status}");
            }
        }
        private List<GameObject> instanceReferences = new List<GameObject>();
        public void DestroyAllInstances()
        {
            foreach (GameObject instance in instanceReferences)
            {
                // ReleaseInstance destroys an instance made by InstantiateAsync and releases its
                // Addressables reference. The list is cleared after the loop because it can't be
                // modified while it is being enumerated.
                spawnObject.ReleaseInstance(instance);
            }
            instanceReferences.Clear();
        }


        /// <summary>
        /// Objects not in the tracked list are ignored rather than released.
        /// </summary>
        public void DestroyInstance(GameObject instance)
        {
            if (instanceReferences.Contains(instance))
            {
                spawnObject.ReleaseInstance(instance);
                instanceReferences.Remove(instance);
            }
        }


        public List<GameObject> GetInstances()
        {
            // Returns the live list, not a copy, so changes made by callers affect what
            // DestroyAllInstances releases.
            return instanceReferences;
        }
    }

    public static AddressableSpawner instance;
    public PhotonView pw;
    public List<SpawnReference> spawnReferences;
    public Transform sceneContent;
    private int _remainingToLoad;

    void Awake()
    {
        instance = this;
    }


    void Start()
    {

    }

    public void SpawnReferenceAtIndex(int idx)
    {
        // idx must be a valid index into spawnReferences, otherwise the indexer throws.
        if (!spawnReferences[idx].hasSpawned)
        {
            spawnReferences[idx].LoadAndInstantiate(() =>
            {
                // Runs after either a load failure or a finished instantiation, so the entry is
                // marked spawned either way and won't be started again.
                spawnReferences[idx].hasSpawned = true;
            });
        }
    }
}
