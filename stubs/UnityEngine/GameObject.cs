// Stand-in for UnityEngine.GameObject, Component, Behaviour and MonoBehaviour: a real
// hierarchy of objects with components, activation and the lifecycle calls Unity makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool persistent;
        internal bool isAsset;
        internal int sceneHandle;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Engine.BuildingAsset;
            sceneHandle = Engine.ActiveSceneHandle;
            AddComponentInternal(typeof(Transform));
            Engine.Register(this);
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws a UnityException when
        /// the tag is not defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>
        /// Any int is stored as the layer in this stub, while Unity takes only layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset)
                    return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.gameObject.activeSelfValue)
                        return false;
                return true;
            }
        }

        public Scene scene
        {
            get { return new Scene(transform.root.gameObject.persistent ? Engine.PersistentHandle : sceneHandle); }
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value)
                return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            bool now = activeInHierarchy;
            if (was != now)
                Engine.ActivationChanged(this, now);
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = AddComponentInternal(type);
            if (activeInHierarchy)
                Engine.Awaken(c);
            return c;
        }

        internal Component AddComponentInternal(Type type)
        {
            if (type == typeof(Transform) && components.Count > 0 && components[0] is RectTransform)
                return components[0];
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectValue = this;
            if (typeof(Transform).IsAssignableFrom(type) && components.Count > 0)
            {
                var old = (Transform)components[0];
                ((Transform)c).CopyFrom(old);
                components[0] = c;
                old.destroyed = true;
            }
            else
            {
                components.Add(c);
            }
            if (c is MonoBehaviour)
                Engine.FillSerializedDefaults(c);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed)
                    return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            return components.FirstOrDefault(c => c.GetType().Name == type && !c.destroyed);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null && !(component is Object o && o == null);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy && !t.gameObject.isAsset)
                return;
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach (Transform child in t.children.ToArray())
                Collect(child, includeInactive, found);
        }

        /// <summary>
        /// This stub ignores includeInactive and searches the components of inactive objects as
        /// well, unlike Unity, which skips inactive objects unless includeInactive is true.
        /// </summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null)
                    return c;
            }
            return default(T);
        }

        /// <summary>
        /// This stub ignores includeInactive and collects from inactive objects as well, unlike
        /// Unity, which leaves out components on inactive objects unless includeInactive is true.
        /// </summary>
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split('/');
                foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy))
                {
                    if (root.name != parts[0])
                        continue;
                    Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
                return null;
            }
            return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectWithTag(tag);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return Engine.SceneObjects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.SceneObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }

    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;

        public GameObject gameObject
        {
            get { return gameObjectValue; }
        }

        public Transform transform
        {
            get { return gameObjectValue.transform; }
        }

        public override string name
        {
            get { return gameObjectValue.name; }
            set { gameObjectValue.name = value; }
        }

        public string tag
        {
            get { return gameObjectValue.tag; }
            set { gameObjectValue.tag = value; }
        }

        public bool CompareTag(string tag)
        {
            return gameObjectValue.tag == tag;
        }

        public T GetComponent<T>()
        {
            return gameObjectValue.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObjectValue.GetComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            return gameObjectValue.TryGetComponent(out component);
        }

        public T[] GetComponents<T>()
        {
            return gameObjectValue.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentInParent<T>(includeInactive);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentsInParent<T>(includeInactive);
        }

    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                if (gameObject != null && gameObject.activeInHierarchy)
                    Engine.EnabledChanged(this, value);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Engine.FindMethod(GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            Engine.StopCoroutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopCoroutine(this, routine);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.StopCoroutine(this, methodName);
        }

        public void StopAllCoroutines()
        {
            Engine.StopAllCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Invoke(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.Invoke(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Engine.CancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.CancelInvoke(this, methodName);
        }

        public bool IsInvoking(string methodName)
        {
            return Engine.IsInvoking(this, methodName);
        }

        public bool IsInvoking()
        {
            return Engine.IsInvoking(this, null);
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
