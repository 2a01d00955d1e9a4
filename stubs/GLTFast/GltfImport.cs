// Stand-in for glTFast: fetches a glTF/GLB file over HTTP and checks it is one; instantiating
// makes a placeholder object, since nothing is rendered here.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GLTFast
{
    public class GltfImport
    {
        static readonly HttpClient client = new HttpClient();
        string loadedName;

        public async Task<bool> Load(string url)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, UnityEngine.Networking.UnityWebRequest.StandInTarget(new Uri(url), out string host));
                if (host != null)
                    request.Headers.TryAddWithoutValidation("X-Original-Host", host);
                using (HttpResponseMessage response = await client.SendAsync(request))
                {
                    byte[] data = await response.Content.ReadAsByteArrayAsync();
                    bool glb = data.Length >= 4 && data[0] == 'g' && data[1] == 'l' && data[2] == 'T' && data[3] == 'F';
                    bool json = data.Length > 0 && data[0] == '{';
                    if (!response.IsSuccessStatusCode || !(glb || json))
                        return false;
                    loadedName = System.IO.Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath);
                    return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogError("glTF load failed: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates one empty object named after the file, with a MeshFilter and MeshRenderer but no
        /// mesh, unlike glTFast, which builds the loaded scene's nodes, meshes and materials.
        /// </summary>
        public Task<bool> InstantiateMainSceneAsync(Transform parent, CancellationToken cancellationToken = default)
        {
            if (loadedName == null)
                return Task.FromResult(false);
            var scene = new GameObject(loadedName);
            scene.transform.SetParent(parent, false);
            scene.AddComponent<MeshFilter>();
            scene.AddComponent<MeshRenderer>();
            return Task.FromResult(true);
        }
    }
}
