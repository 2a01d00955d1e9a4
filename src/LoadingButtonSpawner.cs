using UnityEngine;

public class LoadingButtonSpawner : MonoBehaviour
{
    public static LoadingButtonSpawner Instance;
    public GameObject loadingPrefab;
    void Awake()
    {
        // The first instance survives scene loads. Later copies destroy themselves.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Method to spawn loading prefab based on the position of the target
    public void SpawnLoading(GameObject target)
    {

        // target must not be null.
        Vector3 spawnPosition = target.transform.position;
        Quaternion spawnRotation = target.transform.rotation;
        Vector3 spawnScale = target.transform.lossyScale;


        // Instantiate the loading prefab at the spawn position
        GameObject loadingInstance = Instantiate(loadingPrefab, spawnPosition, spawnRotation);
        // The instance has no parent, so local scale equals world scale and it matches the
        // target's visible size.
        loadingInstance.transform.localScale = spawnScale;
    }
}
