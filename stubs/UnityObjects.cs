// Stand-in for Unity's object model (UnityEngine): Object with its destroyed-is-null rule, GameObject and
// the Transform hierarchy, components, scene searches, and the Time, Screen, Cursor and Application values
// the host sets. Real enough to run the mod's own objects; the engine itself is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model for tests. A destroyed object compares equal to null. Destroy
    /// only queues the object until FlushDestroyed runs. Each GameObject built with the constructor
    /// joins a static list, and the scene searches walk that list.
    /// </summary>
    [Flags]
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static readonly List<Object> Doomed = new();
        internal bool destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (!a && !b) || (a && ReferenceEquals(a, b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object u ? this == u : (o == null && !this);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Takes effect at the end of the frame (Host.EndFrame), as in the engine.</summary>
        public static void Destroy(Object o) { if (o) Doomed.Add(o); }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.keep = true;
        }

        /// <summary>
        /// Makes a shallow MemberwiseClone that never joins the scene list and shares the
        /// original's component and child lists, whereas Unity copies the whole object with its
        /// hierarchy and components.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object => (T)original.MemberwiseClone();

        /// <summary>
        /// The sort mode is ignored and only components are searched, so asking for GameObject
        /// finds nothing here, while Unity also returns GameObjects.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in GameObject.All.ToArray())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            T[] all = FindObjectsByType<T>(FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }

        internal virtual void DestroyNow() { destroyed = true; }

        internal static void FlushDestroyed()
        {
            foreach (Object o in Doomed.ToArray()) if (!o.destroyed) o.DestroyNow();
            Doomed.Clear();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new();
        internal readonly List<Component> components = new();
        internal bool keep;
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) Attach((Component)Activator.CreateInstance(t));
            All.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool v) { _active = v; }

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        private Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components) if (c is T t) return t;
            return null;
        }

        /// <summary>Finds an active object by its path from a root, such as "Hub/UIManager/Canvas".</summary>
        public static GameObject Find(string path)
        {
            // A name without a slash matches only an active root here, whereas Unity's
            // GameObject.Find then looks for an active object of that name anywhere.
            string[] parts = path.Split('/');
            foreach (GameObject root in All)
            {
                if (root.transform.parent != null || root.name != parts[0] || !root.activeSelf) continue;
                Transform t = root.transform;
                for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (Component c in components) c.destroyed = true;
            transform.SetParent(null);
            All.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found) where T : class
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components) if (c is T x) found.Add(x);
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>() where T : class
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }

        internal override void DestroyNow()
        {
            base.DestroyNow();
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>Position and rotation are world values set directly; children keep their order.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new();
        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>
        /// worldPositionStays is ignored, and since position and rotation are stored as world
        /// values, reparenting never moves an object here.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int i)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Mathf.Clamp(i, 0, parent.children.Count), this);
        }

        /// <summary>
        /// Only a direct child's name matches, while Unity's Transform.Find also follows paths such
        /// as a/b.
        /// </summary>
        public Transform Find(string childName)
        {
            foreach (Transform c in children) if (c.gameObject.name == childName) return c;
            return null;
        }

        /// <summary>Walks a copy, so children may be destroyed or added while enumerating.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    /// <summary>Set by the host's frame.</summary>
    public static class Time
    {
        public static float unscaledTime { get; set; }
        public static int frameCount { get; set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable, with 1920 by 1080 as defaults, while Unity's Screen.width and height are
        /// read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum SystemLanguage { English, Russian, Belarusian, Ukrainian, German, French }

    public static class Application
    {
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
    }
}
