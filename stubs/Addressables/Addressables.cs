// Stand-in for Unity Addressables: an asset reference names a prefab of the start's prefab
// builders; loading and instantiating complete on the next frame, a missing prefab fails.
using System;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public class AsyncOperationHandle<TObject>
    {
        /// <summary>
        /// Because this is an event, a handler added after the posted work has run is never called.
        /// Unity Addressables still calls a handler added to a finished handle. The handle is also
        /// a class here, whereas in Addressables it is a struct.
        /// </summary>
        public event Action<AsyncOperationHandle<TObject>> Completed;
        public AsyncOperationStatus Status { get; private set; }
        public TObject Result { get; private set; }
        public Exception OperationException { get; private set; }

        internal AsyncOperationHandle(Func<TObject> operation)
        {
            UnityStandIn.Engine.Post(() =>
            {
                try
                {
                    Result = operation();
                    Status = Result != null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
                }
                catch (Exception e)
                {
                    OperationException = e;
                    Status = AsyncOperationStatus.Failed;
                }
                if (Status == AsyncOperationStatus.Failed && OperationException == null)
                    OperationException = new Exception("no asset for the key");
                Completed?.Invoke(this);
            });
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        public AssetReference(string guid)
        {
            RuntimeKey = guid;
        }

        public object RuntimeKey { get; private set; }

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>()
        {
            return new AsyncOperationHandle<TObject>(() => (TObject)(object)Resources.Load(RuntimeKey.ToString(), typeof(TObject)));
        }

        public AsyncOperationHandle<GameObject> InstantiateAsync(Transform parent = null, bool instantiateInWorldSpace = false)
        {
            return new AsyncOperationHandle<GameObject>(() =>
            {
                GameObject prefab = Resources.Load<GameObject>(RuntimeKey.ToString());
                return prefab == null ? null : Object.Instantiate(prefab, parent, instantiateInWorldSpace);
            });
        }

        public void ReleaseInstance(GameObject instance)
        {
            Object.Destroy(instance);
        }
    }

    public class AssetReferenceGameObject : AssetReference
    {
        public AssetReferenceGameObject(string guid) : base(guid)
        {
        }
    }
}
