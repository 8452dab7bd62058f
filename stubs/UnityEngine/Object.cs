// Stand-in for UnityEngine.Object (Unity 6 engine API): identity, the destroyed-equals-null rule,
// Instantiate, Destroy and the Find calls the game makes.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public class Object
    {
        static int s_NextId;

        readonly int _id = ++s_NextId;
        string _name = string.Empty;

        /// <summary>True once the object is destroyed: it then compares equal to null.</summary>
        internal bool IsDestroyed;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => _name;

        internal virtual void SetName(string value) => _name = value ?? string.Empty;

        public int GetInstanceID() => _id;

        public override string ToString() => $"{name} ({GetType().Name})";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNullOrDestroyed(this);

        public override int GetHashCode() => _id;

        static bool IsNullOrDestroyed(Object o) => ReferenceEquals(o, null) || o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNullOrDestroyed(a);
            bool bNull = IsNullOrDestroyed(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNullOrDestroyed(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Serializer.Instantiate(original, null, false, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Serializer.Instantiate(original, parent, false, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => (T)Serializer.Instantiate(original, parent, worldPositionStays, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Serializer.Instantiate(original, null, false, (position, rotation));

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Serializer.Instantiate(original, parent, false, (position, rotation));

        public static Object Instantiate(Object original) => Serializer.Instantiate(original, null, false, null);

        /// <summary>Destroys at the end of the frame, or after <paramref name="t"/> seconds.</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj == null)
                return;
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null)
                return;
            SceneData.MoveRoot(go.transform.root.gameObject, SceneData.DontDestroy);
        }

        /// <summary>
        /// The InstanceID sort mode is passed on but ignored, so this gives the first match in
        /// scene order, whereas Unity takes the first one by instance ID.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.InstanceID).FirstOrDefault();

        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object
            => FindAll<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();

        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();

        /// <summary>
        /// sortMode is ignored in this stub and results come in scene order, whereas Unity sorts
        /// them by instance ID when InstanceID is asked for.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindAll<T>(false).ToArray();

        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => FindAll<T>(inactive == FindObjectsInactive.Include).ToArray();

        static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in SceneData.AllLoadedObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                if (go is T asGameObject)
                {
                    yield return asGameObject;
                    continue;
                }
                foreach (Component c in go.Components)
                {
                    if (c is T t && (includeInactive || !(c is Behaviour b) || b.enabled))
                        yield return t;
                }
            }
        }
    }

    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }
}
