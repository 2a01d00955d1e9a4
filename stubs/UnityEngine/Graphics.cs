// Stand-in for Unity's rendering, physics and audio components: plain data holders, since
// nothing is drawn, simulated or played here (Physics.cs answers queries and sends contact
// messages from the colliders' boxes). Missing art is a blank placeholder.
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
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                Resize(8, 8);
                return false;
            }
            Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
            return true;
        }

        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public class Texture3D : Texture
    {
        readonly Color[] pixels;

        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            pixels = new Color[Math.Max(0, width * height * depth)];
        }

        public int depth { get; private set; }

        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
        public Color[] GetPixels() { return (Color[])pixels.Clone(); }
        public void Apply() { }

        // One channel a voxel, kept in red.
        public void SetPixelData(float[] data, int mipLevel)
        {
            for (int i = 0; i < Math.Min(data.Length, pixels.Length); i++)
                pixels[i] = new Color(data[i], 0f, 0f, 1f);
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
        public bool HasProperty(string name) { return true; }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Renderer : Component
    {
        Material[] materialsValue = { new Material((Shader)null) };

        public bool enabled { get; set; } = true;
        public Material material { get { return materialsValue[0]; } set { materialsValue[0] = value; } }
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public Material[] materials { get { return materialsValue; } set { materialsValue = value; } }
        public Material[] sharedMaterials { get { return materialsValue; } set { materialsValue = value; } }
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
        readonly List<Vector3> points = new List<Vector3>();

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
        public void Clear() { points.Clear(); }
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

        public float fieldOfView { get; set; } = 60f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public void Render() { }
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(transform.position, transform.forward); }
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

        public bool GetData(float[] data, int offsetSamples) { return true; }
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
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
        public void UnPause() { isPlaying = clip != null; }
        public void PlayOneShot(AudioClip c, float volumeScale = 1f) { }
    }

    public class AudioListener : Behaviour
    {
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
        public bool Play() { return true; }
        public bool Play(string name) { return true; }
        public bool isPlaying { get { return false; } }
    }
}
