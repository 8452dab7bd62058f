// Stand-in for UnityEngine.GameObject (Unity 6 engine API): a Transform tree of components.
using System;
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        bool _activeSelf = true;

        /// <summary>The scene a root object belongs to; children follow their root.</summary>
        internal SceneData OwnScene;

        public Transform transform { get; private set; }

        /// <summary>
        /// This stub accepts any int. Unity only allows layers 0 to 31 and reports an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// This stub accepts any string. Unity throws when the tag is not defined in the project's
        /// tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Array.Empty<Type>())
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            Components.Add(transform);
            SceneData.AddRoot(this, SceneData.CreationTarget);
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform) && type != typeof(Transform))
                    AddComponent(type);
            }
        }

        /// <summary>Creates an object with no scene: a prefab asset, cloned by Instantiate.</summary>
        internal GameObject(string name, Transform existing)
        {
            this.name = name;
            transform = existing;
            transform.Attach(this);
            Components.Add(transform);
        }

        public GameObject gameObject => this;

        public bool activeSelf => _activeSelf;

        /// <summary>Active itself and through all its parents.</summary>
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Scene scene => new Scene(transform.root.gameObject.OwnScene);

        /// <summary>Whether the engine runs this object's scripts: active and in a loaded scene.</summary>
        internal bool IsLive
        {
            get
            {
                if (IsDestroyed || !activeInHierarchy)
                    return false;
                SceneData scene = transform.root.gameObject.OwnScene;
                return scene != null && scene.IsLive;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            bool wasLive = IsLive;
            _activeSelf = value;
            Engine.OnLiveChanged(this, wasLive);
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
                return EnsureTransform(type);
            if (type.GetCustomAttribute<DisallowMultipleComponent>(true) != null && GetComponent(type) != null)
                return null;
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type required in require.Types)
                {
                    if (required != null && GetComponent(required) == null)
                        AddComponent(required);
                }
            }
            Component component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            Components.Add(component);
            Engine.OnComponentAdded(component);
            return component;
        }

        /// <summary>Adds a component with no life-cycle call: used by Instantiate before the clone goes live.</summary>
        internal Component AddComponentSilently(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.Attach(this);
            Components.Add(component);
            return component;
        }

        Component EnsureTransform(Type type)
        {
            if (type == typeof(Transform) || transform is RectTransform)
                return transform;
            transform.ReplaceWith(new RectTransform());
            return transform;
        }

        internal void ReplaceTransform(Transform replacement)
        {
            int index = Components.IndexOf(transform);
            Components[index] = replacement;
            transform = replacement;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in Components)
            {
                if (type.IsInstanceOfType(c) && !c.IsDestroyed)
                    return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in Components)
            {
                if (c is T t && !c.IsDestroyed)
                    results.Add(t);
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
                return default;
            T own = GetComponent<T>();
            if (own != null)
                return own;
            foreach (Transform child in transform.Children)
            {
                T found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null)
                    return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            CollectInChildren(results, includeInactive);
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (Component c in Components)
            {
                if (c is T t && !c.IsDestroyed)
                    list.Add(t);
            }
            foreach (Transform child in transform.Children)
                child.gameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                    list.AddRange(t.gameObject.GetComponents<T>());
            }
            return list.ToArray();
        }

        /// <summary>
        /// This stub only compares each active object's own name. Unity also treats a name that
        /// contains '/' as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in SceneData.AllLoadedObjects())
            {
                if (go.activeInHierarchy && go.name == name)
                    return go;
            }
            return null;
        }
    }
}
