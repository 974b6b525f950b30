// Stand-in for the Unity engine (UnityEngine), which no registry serves: the scene's objects and
// their components, written from what src/ and the host call. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        // Every GameObject made and not destroyed, prefabs kept out of the scene included.
        internal static readonly List<GameObject> s_objects = new List<GameObject>();

        public string name { get; set; }

        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            var copy = Copy(original, parent);
            copy.Wake();
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            // Unity names the copy with (Clone) whether or not a parent is given; this stub adds
            // it only when there is none.
            var copy = new GameObject(parent == null ? original.name + "(Clone)" : original.name);
            copy.activeSelf = original.activeSelf;
            copy.transform.position = original.transform.position;
            copy.transform.SetParent(parent);
            foreach (var c in original.components.Where(c => !(c is Transform)))
            {
                var clone = c.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (var child in original.transform.children) Copy(child.gameObject, copy.transform);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Destruction here is immediate, with OnDestroy sent at once; Unity defers it until
            // after the current frame's update loop.
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                if (c.awake) c.Send("OnDestroy");
            }
            else if (obj is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
                go.transform.SetParent(null);
                s_objects.Remove(go);
                foreach (var comp in go.components.ToList()) Destroy(comp);
            }
        }

        // Only root objects outlive a scene load; the stand-in loads no other scene.
        public static void DontDestroyOnLoad(Object target)
        {
            (target as GameObject ?? ((Component)target).gameObject).transform.SetParent(null);
        }

        // Live objects only: components on active objects, enabled where they can be disabled.
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return s_objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>())
                .Where(c => !(c is Behaviour b) || b.enabled).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            s_objects.Add(this);
        }

        public Transform transform { get; }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            Wake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            activeSelf = value;
            Wake();
        }

        // Awake runs once per component, as soon as its object is active in the scene.
        internal void Wake()
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToList().Where(c => !c.awake))
            {
                c.awake = true;
                c.Send("Awake");
            }
            foreach (var child in transform.children.ToList()) child.gameObject.Wake();
        }
    }

    public class Component : Object
    {
        internal bool awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return Below(gameObject).Where(go => includeInactive || go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>()).FirstOrDefault();
        }

        /// <summary>
        /// Inactive objects are searched here too; Unity's GetComponentInParent skips them unless
        /// asked to include them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        private static IEnumerable<GameObject> Below(GameObject go)
        {
            return new[] { go }.Concat(go.transform.children.SelectMany(t => Below(t.gameObject)));
        }

        internal Component Clone()
        {
            var clone = (Component)MemberwiseClone();
            clone.awake = false;
            return clone;
        }

        // Calls one of Unity's messages (Awake, Update, OnGUI, OnDestroy) when the class has it.
        internal void Send(string message)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) { method.Invoke(this, null); return; }
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// A child's position is stored apart from its parent's, so moving a parent leaves its
        /// children where they were, unlike Unity.
        /// </summary>
        public Vector3 position { get; set; }
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }
}
