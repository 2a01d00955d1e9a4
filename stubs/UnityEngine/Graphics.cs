// Stand-in for Unity's rendering, physics and audio components: plain data holders, since
// nothing is drawn, simulated or played here (Physics.cs answers queries and sends contact
// messages from the colliders' boxes); trails keep the points their objects move through, and
// the camera casts rays through screen points. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32, R8, RFloat, RGBAFloat, R16, RHalf }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
        {
            this.format = format;
        }

        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[Math.Max(0, w * h)];
        }

        // Reads a PNG's size from its header; the pixels stay blank.
        public bool LoadImage(byte[] data)
        {
            // Only a PNG signature is accepted here, so JPEG data returns false. Unity's LoadImage
            // decodes JPEG as well as PNG.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                Resize(8, 8);
                return false;
            }
            Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
            return true;
        }

        /// <summary>
        /// This is always true here. In Unity, a texture imported from an asset is readable only
        /// when Read/Write is enabled in its import settings.
        /// </summary>
        public bool isReadable { get { return true; } }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void SetPixels32(Color32[] colors) { SetPixels(Array.ConvertAll(colors, c => (Color)c)); }
        public Color32[] GetPixels32() { return Array.ConvertAll(pixels, c => (Color32)c); }
        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        /// <summary>
        /// Both overloads are empty because there is no GPU copy here. Unity's Apply uploads the
        /// changed pixels to the graphics card, and rendering shows the old pixels until then.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        // Nothing is rendered, so the read pixels stay blank.
        public void ReadPixels(Rect source, int destX, int destY) { }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = Mathf.Clamp(u * width - 0.5f, 0, width - 1), y = Mathf.Clamp(v * height - 0.5f, 0, height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1);
            Color bottom = Color.Lerp(pixels[y0 * width + x0], pixels[y0 * width + x1], x - x0);
            Color top = Color.Lerp(pixels[y1 * width + x0], pixels[y1 * width + x1], x - x0);
            return Color.Lerp(bottom, top, y - y0);
        }

        // A PNG of the pixels: 8-bit RGBA, top row first, unfiltered rows, zlib-compressed.
        public byte[] EncodeToPNG()
        {
            var rows = new System.IO.MemoryStream();
            using (var zlib = new System.IO.Compression.ZLibStream(rows, System.IO.Compression.CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = height - 1; y >= 0; y--)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color c = pixels[y * width + x];
                        row[1 + x * 4] = (byte)(Mathf.Clamp01(c.r) * 255f);
                        row[2 + x * 4] = (byte)(Mathf.Clamp01(c.g) * 255f);
                        row[3 + x * 4] = (byte)(Mathf.Clamp01(c.b) * 255f);
                        row[4 + x * 4] = (byte)(Mathf.Clamp01(c.a) * 255f);
                    }
                    zlib.Write(row, 0, row.Length);
                }
            }
            var png = new System.IO.MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", new byte[] { (byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
                (byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 6, 0, 0, 0 });
            Chunk(png, "IDAT", rows.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(System.IO.Stream png, string type, byte[] data)
        {
            byte[] body = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            crc = ~crc;
            int n = data.Length;
            png.Write(new byte[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n }, 0, 4);
            png.Write(body, 0, body.Length);
            png.Write(new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }, 0, 4);
        }
    }

    public class Texture3D : Texture
    {
        readonly Color[] pixels;
        readonly TextureFormat format;

        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain)
        {
            this.format = format;
            this.width = width;
            this.height = height;
            this.depth = depth;
            pixels = new Color[Math.Max(0, width * height * depth)];
        }

        public int depth { get; private set; }

        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void Apply() { }

        // One channel a voxel, kept in red. The array's bytes are copied as they are, as Unity does,
        // so a half texture reads each float as two halves.
        public void SetPixelData(float[] data, int mipLevel)
        {
            var bytes = new byte[data.Length * 4];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);
            int size = format == TextureFormat.RHalf ? 2 : 4;
            for (int i = 0; i < Math.Min(bytes.Length / size, pixels.Length); i++)
                pixels[i] = new Color(size == 2 ? (float)BitConverter.ToHalf(bytes, i * 2) : data[i], 0f, 0f, 1f);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot, and the pixelsPerUnit of the overload below, are dropped here. A Unity sprite
        /// keeps both and reports them through its pivot and pixelsPerUnit properties.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot);
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Any name gives a new shader here. Unity's Shader.Find returns null when no shader of
            // that name exists.
            return new Shader { name = name };
        }

    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();

        // A blank material, as Resources.Load gives for missing art.
        Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            foreach (var prop in source.props)
                props[prop.Key] = prop.Value;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public bool enableInstancing { get; set; }

        public void SetColor(string name, Color value) { props[name] = value; }
        public Color GetColor(string name) { return props.TryGetValue(name, out object v) ? (Color)v : Color.white; }
        public void SetFloat(string name, float value) { props[name] = value; }
        public float GetFloat(string name) { return props.TryGetValue(name, out object v) ? (float)v : 0f; }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public Texture GetTexture(string name) { return props.TryGetValue(name, out object v) ? (Texture)v : null; }
        /// <summary>
        /// This is always true here. Unity answers true only when the material's shader declares
        /// that property.
        /// </summary>
        public bool HasProperty(string name) { return true; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }

        // No vertices are kept, so the bounds stay as set.
        public void RecalculateBounds()
        {
        }
    }

    public class Renderer : Component
    {
        Material[] materialsValue = { new Material((Shader)null) };

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Here, material and sharedMaterial are the same object, so a change shows through both.
        /// In Unity, reading material makes a copy of the shared material for this renderer alone,
        /// and materials gives copies rather than the stored array.
        /// </summary>
        public Material material { get { return materialsValue[0]; } set { materialsValue[0] = value; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return materialsValue; } set { materialsValue = value; } }
        public Material[] sharedMaterials { get { return materialsValue; } set { materialsValue = value; } }
        /// <summary>
        /// This is a box at the object's position, as big as its scale. Unity's Renderer.bounds is
        /// the world-space box around the actual mesh or sprite.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class LineRenderer : Renderer
    {
        List<Vector3> points = new List<Vector3>();

        public int positionCount { get { return points.Count; } set { while (points.Count < value) points.Add(Vector3.zero); while (points.Count > value) points.RemoveAt(points.Count - 1); } }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
        public void SetPositions(Vector3[] positions) { points.Clear(); points.AddRange(positions); }
    }

    public class TrailRenderer : Renderer
    {
        readonly List<Vector3> points = new List<Vector3>();

        public int positionCount { get { return points.Count; } }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
        public float time { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float minVertexDistance { get; set; } = 0.1f;
        public void Clear() { points.Clear(); start = null; }

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Count);
            points.CopyTo(0, positions, 0, n);
            return n;
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < Math.Min(positions.Length, points.Count); i++)
                points[i] = positions[i];
        }

        // Each frame after LateUpdate: a trail whose object has moved more than minVertexDistance
        // from its last point gets a point there (the first move also keeps where it started).
        Vector3? start;

        internal static void Step()
        {
            foreach (TrailRenderer t in FindObjectsOfType<TrailRenderer>())
            {
                Vector3 p = t.transform.position;
                Vector3 last = t.points.Count > 0 ? t.points[t.points.Count - 1] : t.start ?? p;
                t.start = t.start ?? p;
                if (Vector3.Distance(last, p) <= t.minVertexDistance)
                    continue;
                if (t.points.Count == 0)
                    t.points.Add(last);
                t.points.Add(p);
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; } = new Mesh();
        public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
    }

    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled)
                        return c;
                }
                return null;
            }
        }

        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            cullingMask = other.cullingMask;
            targetTexture = other.targetTexture;
            rect = other.rect;
            transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
        }

        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        /// <summary>
        /// This draws nothing, so a targetTexture keeps whatever it held. Unity's Render draws the
        /// camera's view into it.
        /// </summary>
        public void Render() { }
        public Ray ScreenPointToRay(Vector3 p)
        {
            float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((2f * p.x / Screen.width - 1f) * h * Screen.width / Screen.height, (2f * p.y / Screen.height - 1f) * h, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider?.transform; } }
        public Rigidbody rigidbody { get { return collider?.attachedRigidbody; } }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
        /// <summary>
        /// Every name gives layer 0 here. Unity returns the layer's index, and -1 for a name that
        /// is not defined.
        /// </summary>
        public static int NameToLayer(string name) { return 0; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        public Vector3 ClosestPoint(Vector3 p) { Bounds b = bounds; return Vector3.Min(Vector3.Max(p, b.min), b.max); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Abs(Vector3.Scale(transform.lossyScale, size))); } }

        static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }

    public class Collision
    {
        public GameObject gameObject { get; set; }
        public Collider collider { get; set; }
        public Transform transform { get { return gameObject?.transform; } }
        public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float drag { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = (float)lengthSamples / frequency };
        }

        /// <summary>
        /// Both return true without copying any samples. Unity's GetData fills the array from the
        /// clip, and SetData writes the array into the clip.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples) { return true; }
        public bool SetData(float[] data, int offsetSamples) { return true; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; }
        public bool isPlaying { get; private set; }
        public float time { get; set; }
        public void Play()
        {
            isPlaying = clip != null;
            if (isPlaying)
                UnityStandIn.Engine.Log($"[audio] {name} plays {clip.name} ({clip.length:0.00} s)");
        }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class AudioListener : Behaviour
    {
    }

    // The headset's one microphone.
    public static class Microphone
    {
        public static string[] devices { get { return new[] { "Headset Microphone" }; } }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public Avatar avatar { get; set; }
        public float speed { get; set; } = 1f;
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) ? (float)v : 0f; }
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { }
        /// <summary>
        /// This is always null here. Unity returns the bone's transform when the avatar is
        /// humanoid.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones bone) { return null; }

        // IK goals are kept, as the IK pass of a real animator would read them.
        readonly Dictionary<AvatarIKGoal, Vector3> ikPositions = new Dictionary<AvatarIKGoal, Vector3>();
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPositions[goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return ikPositions.TryGetValue(goal, out Vector3 p) ? p : Vector3.zero; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { }
    }

    public enum AvatarIKGoal { LeftFoot, RightFoot, LeftHand, RightHand }

    public enum AvatarIKHint { LeftKnee, RightKnee, LeftElbow, RightElbow }

    public enum HumanBodyBones { Hips, Spine, Chest, Neck, Head, LeftHand, RightHand, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm }

    public class Avatar : Object
    {
    }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Play always reports success here, and isPlaying stays false. Unity's Play returns false
        /// when there is no clip to play, and its isPlaying is true while a clip runs.
        /// </summary>
        public bool Play() { return true; }
        public bool Play(string name) { return true; }
        public bool isPlaying { get { return false; } }
    }
}
