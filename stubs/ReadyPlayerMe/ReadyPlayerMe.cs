// Stand-in for the Ready Player Me SDK: the avatar loader fetches the model file over HTTP and
// builds a placeholder avatar with the bones the code reads; nothing is rendered here.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace ReadyPlayerMe.Core
{
    public class AvatarConfig : ScriptableObject
    {
    }

    public class CompletionEventArgs : EventArgs
    {
        public GameObject Avatar { get; set; }
        public string Url { get; set; }
    }

    public class FailureEventArgs : EventArgs
    {
        public string Url { get; set; }
        public string Message { get; set; }
    }

    public class AvatarObjectLoader
    {
        /// <summary>
        /// Ignores useEyeAnimations, unlike the SDK, which then adds eye animation to the loaded
        /// avatar.
        /// </summary>
        public AvatarObjectLoader(bool useEyeAnimations = false)
        {
        }

        public AvatarConfig AvatarConfig { get; set; }
        public event EventHandler<CompletionEventArgs> OnCompleted;
        public event EventHandler<FailureEventArgs> OnFailed;

        public void LoadAvatar(string url)
        {
            // A bare avatar id stands for its model on the avatar host, as the SDK's URL processing does.
            if (!url.Contains("/"))
                url = "https://models.readyplayer.me/" + url + ".glb";
            Runner.Run(Load(url));
        }

        IEnumerator Load(string url)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    OnFailed?.Invoke(this, new FailureEventArgs { Url = url, Message = request.error });
                    yield break;
                }
            }
            // The response body is never read: each success builds the same placeholder bones and
            // an empty mesh named after the URL, unlike the SDK, which builds the avatar from the
            // model and applies AvatarConfig.
            var avatar = new GameObject("Avatar");
            Transform hips = Child(avatar.transform, "Armature/Hips");
            Transform head = Child(hips, "Spine/Spine1/Spine2/Neck/Head");
            Child(head, "LeftEye").localPosition = new Vector3(-0.03f, 0.06f, 0.08f);
            Child(head, "RightEye").localPosition = new Vector3(0.03f, 0.06f, 0.08f);
            var renderer = avatar.AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = new Mesh { name = url };
            OnCompleted?.Invoke(this, new CompletionEventArgs { Avatar = avatar, Url = url });
        }

        static Transform Child(Transform parent, string path)
        {
            foreach (string part in path.Split('/'))
            {
                var go = new GameObject(part);
                go.transform.SetParent(parent, false);
                parent = go.transform;
            }
            return parent;
        }

        // Runs the loader's coroutine on a hidden persistent object, as the SDK does.
        class Runner : MonoBehaviour
        {
            static Runner instance;

            public static void Run(IEnumerator routine)
            {
                if (instance == null)
                {
                    var go = new GameObject("AvatarLoaderRunner");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<Runner>();
                }
                instance.StartCoroutine(routine);
            }
        }
    }

    public static class AvatarBoneHelper
    {
        /// <summary>
        /// Ignores isFullBody and searches the whole tree by name, unlike the SDK, which picks the
        /// eye bone's path by it.
        /// </summary>
        public static Transform GetLeftEyeBone(Transform avatarRoot, bool isFullBody)
        {
            return Find(avatarRoot, "LeftEye");
        }

        public static Transform GetRightEyeBone(Transform avatarRoot, bool isFullBody)
        {
            return Find(avatarRoot, "RightEye");
        }

        static Transform Find(Transform t, string name)
        {
            if (t.name == name)
                return t;
            foreach (Transform c in t)
            {
                Transform found = Find(c, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    public static class AvatarMeshHelper
    {
        // Moves the loaded avatar's meshes onto the target's renderers.
        public static void TransferMesh(GameObject source, GameObject target)
        {
            SkinnedMeshRenderer[] from = source.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            SkinnedMeshRenderer[] to = target.GetComponentsInChildren<SkinnedMeshRenderer>(true);
            for (int i = 0; i < from.Length && i < to.Length; i++)
            {
                to[i].sharedMesh = from[i].sharedMesh;
                to[i].sharedMaterials = from[i].sharedMaterials;
            }
        }
    }
}

namespace ReadyPlayerMe.PhotonSupport
{
    // LoadAvatar.cs imports this namespace and uses none of its members.
    internal static class PhotonSupportNamespace
    {
    }
}
