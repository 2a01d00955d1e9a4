using System;
using UnityEngine;

public class CustomSceneObject : MonoBehaviour
{
    [HideInInspector]public string objectName;
    [HideInInspector]public Vector3 position;
    [HideInInspector]public Quaternion rotation;
    [HideInInspector]public Vector3 scale;
    [Header("Kategori Bilgisi")]
    [Tooltip("Bu objenin kategorisini buraya girin.")]
    public string category;
    public bool hasSnapped = false;

    public bool isClassModule = false;

    private void Start()
    {
        // Class modules fill their cached name and transform at Start, because they are placed
        // rather than spawned.
        if (isClassModule)
        {
            this.GetData();
            Initialize();
        }
    }

    public ObjectData GetData() => new ObjectData
    {
        objectName = objectName,
        position = transform.position,
        rotation = transform.rotation,
        scale = transform.lossyScale
    };

    public void Initialize()
    {
        objectName = this.gameObject.name;

        position = transform.position;
        rotation = transform.rotation;
        scale = transform.lossyScale;
    }

    [Serializable]
    public class ObjectData
    {
        public string objectName;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }
}
