// Stand-in for the Unity engine (GameObject and the scene it lives in): see README.md.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;
        // Prefabs loaded from Resources: kept out of the scene, they get no messages.
        internal bool isAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { Scene.Add(this); }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            isAsset = asset;
            components.Add(new Transform { gameObjectRef = this });
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)components[0]; } }
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, and CompareTag only compares the strings;
        /// Unity throws when a tag that is not defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool CompareTag(string t) { return tag == t; }

        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || isAsset || !activeSelfValue) return false;
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue || destroyed) return;
            bool was = activeInHierarchy;
            if (!value) EngineLoop.SendDisable(this);
            activeSelfValue = value;
            if (!was && activeInHierarchy) Activate();
        }
        internal void SetActiveSilently(bool value) { activeSelfValue = value; }

        /// <summary>Awake and OnEnable for each behaviour of the hierarchy that is now active.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed) EngineLoop.Wake(mb);
            foreach (Transform child in transform.Children())
                if (child.gameObject.activeSelf) child.gameObject.Activate();
        }

        internal void SetAssetState(bool asset)
        {
            isAsset = asset;
            foreach (Transform child in transform.Children()) child.gameObject.SetAssetState(asset);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = AttachSilently(type);
            if (c is MonoBehaviour mb && activeInHierarchy) EngineLoop.Wake(mb);
            return c;
        }
        internal Component AttachSilently(Type type)
        {
            if (type == typeof(Transform)) return transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = this;
            components.Add(c);
            return c;
        }
        internal void Detach(Component c) { components.Remove(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (!c.destroyed && c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !isAsset) return;
            if (!includeInactive && isAsset && !activeSelfValue) return;
            list.AddRange(GetComponents<T>());
            foreach (Transform child in transform.Children()) child.gameObject.Collect(list, includeInactive);
        }
        /// <summary>
        /// This stub checks the object and every ancestor whether or not it is active. Unity's
        /// GetComponentInParent, when called without includeInactive, returns only components on
        /// active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            EngineLoop.Send(this, methodName, value, options);
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in transform.Children()) child.gameObject.BroadcastMessage(methodName, value, options);
        }

        /// <summary>An active object by name, or by a path of names from a root.</summary>
        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in Scene.Roots())
                    if (root.name == parts[0] && root.activeInHierarchy)
                    {
                        Transform t = root.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (GameObject go in Scene.AllObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal IEnumerable<Component> Components() { return components; }
    }

    /// <summary>The loaded scene: its root objects, in the order they were made.</summary>
    public static class Scene
    {
        static readonly List<GameObject> roots = new List<GameObject>();

        internal static void Add(GameObject go) { if (!roots.Contains(go)) roots.Add(go); }
        internal static void Remove(GameObject go) { roots.Remove(go); }

        public static GameObject[] Roots() { return roots.Where(r => !r.destroyed && !r.isAsset).ToArray(); }

        /// <summary>Every object of the scene, parents before children.</summary>
        public static IEnumerable<GameObject> AllObjects()
        {
            Stack<GameObject> stack = new Stack<GameObject>(Roots().Reverse());
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                yield return go;
                Transform[] children = go.transform.Children().ToArray();
                for (int i = children.Length - 1; i >= 0; i--) stack.Push(children[i].gameObject);
            }
        }

        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject go in AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.Components().ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        /// <summary>Empties the scene at once (a new scene load; tests start from here).</summary>
        public static void Clear()
        {
            foreach (GameObject go in roots.ToArray()) Object.DestroyImmediate(go);
            roots.Clear();
            EngineLoop.Reset();
        }
    }
}
