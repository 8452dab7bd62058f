// Stand-in for the Unity 6 serializer: which fields a scene or asset holds, Instantiate's copy of
// an object tree (references inside it point at the clones), and the JSON data assets of Resources.
using System;
using Object = UnityEngine.Object;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Events;

namespace StandIn
{
    public static class Serializer
    {
        static readonly Assembly s_StubAssembly = typeof(Serializer).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// The fields the engine serializes: public or [SerializeField], not static, readonly or
        /// [NonSerialized], of a type it can hold. Stand-in components keep every field that is not
        /// [NonSerialized], an event or a delegate.
        /// </summary>
        public static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out FieldInfo[] cached))
                return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool stub = t.Assembly == s_StubAssembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType) || typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                        continue;
                    if (stub || f.IsDefined(typeof(Sirenix.Serialization.OdinSerializeAttribute))
                        || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializableType(f.FieldType)))
                        list.Add(f);
                }
            }
            cached = list.ToArray();
            s_Fields[type] = cached;
            return cached;
        }

        static bool IsSerializableType(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return true;
            // Arrays or lists of arrays or lists, and 2D arrays, pass when their innermost element
            // type does, though Unity serializes none of these.
            if (type.IsArray)
                return IsSerializableType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(type.GetGenericArguments()[0]);
            if (type.IsGenericType || type.IsInterface || type.IsAbstract)
                return false;
            // Every struct passes here, while Unity needs [Serializable] on structs it does not
            // define itself.
            return type.IsValueType || type.IsDefined(typeof(SerializableAttribute));
        }

        /// <summary>Copies the serialized fields of <paramref name="source"/> into <paramref name="target"/>.</summary>
        public static void CopySerialized(object source, object target, Func<Object, Object> remap)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
                f.SetValue(target, CloneValue(f.GetValue(source), remap));
        }

        static object CloneValue(object value, Func<Object, Object> remap)
        {
            switch (value)
            {
                // A null field stays null in the clone. Unity fills a null field of a
                // [Serializable] class with a new instance.
                case null:
                    return null;
                case Object unityObject:
                    return remap(unityObject);
                case string _:
                    return value;
                case Array grid when grid.Rank == 2:
                {
                    // A 2D array, which only Odin serializes ([OdinSerialize]).
                    var copy = Array.CreateInstance(grid.GetType().GetElementType(), grid.GetLength(0), grid.GetLength(1));
                    for (int x = 0; x < grid.GetLength(0); x++)
                        for (int y = 0; y < grid.GetLength(1); y++)
                            copy.SetValue(CloneValue(grid.GetValue(x, y), remap), x, y);
                    return copy;
                }
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        copy.SetValue(CloneValue(array.GetValue(i), remap), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        copy.Add(CloneValue(item, remap));
                    return copy;
                }
            }
            Type type = value.GetType();
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute)))
                return value;
            object clone = Activator.CreateInstance(type, true);
            CopySerialized(value, clone, remap);
            return clone;
        }

        /// <summary>Clones a GameObject tree, a component's tree, or an asset; the clone then goes live.</summary>
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, (Vector3, Quaternion)? placement)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
                CopySerialized(original, asset, o => o);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            var map = new Dictionary<Object, Object>();
            GameObject cloneRoot = CloneTree(sourceRoot, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
            {
                if (pair.Key is Transform sourceTransform)
                {
                    var cloneTransform = (Transform)pair.Value;
                    cloneTransform.CopyLocalFrom(sourceTransform);
                    if (sourceTransform is RectTransform sourceRect)
                        ((RectTransform)cloneTransform).CopyRectFrom(sourceRect);
                }
                else if (pair.Key is Component)
                {
                    CopySerialized(pair.Key, pair.Value, o => map.TryGetValue(o, out Object mapped) ? mapped : o);
                }
            }
            cloneRoot.name = sourceRoot.name + "(Clone)";

            if (parent != null)
            {
                cloneRoot.transform.SetParentSilently(parent);
                // Only the world position is restored here. Unity with worldPositionStays keeps
                // the original's world rotation and scale as well.
                if (worldPositionStays)
                    cloneRoot.transform.position = sourceRoot.transform.position;
            }
            else
            {
                SceneData.AddRoot(cloneRoot, SceneData.CreationTarget);
                cloneRoot.transform.localPosition = sourceRoot.transform.position;
            }
            if (placement.HasValue)
            {
                cloneRoot.transform.position = placement.Value.Item1;
                cloneRoot.transform.rotation = placement.Value.Item2;
            }
            Engine.OnLiveChanged(cloneRoot, false);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            Transform transform = source.transform is RectTransform ? new RectTransform() : new Transform();
            var clone = new GameObject(source.name, transform);
            clone.SetActiveSilently(source.activeSelf);
            clone.layer = source.layer;
            clone.tag = source.tag;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (Component c in source.Components)
            {
                if (c is Transform || c.IsDestroyed)
                    continue;
                Component copy = clone.AddComponentSilently(c.GetType());
                if (c is Behaviour behaviour)
                    ((Behaviour)copy).SetEnabledSilently(behaviour.enabled);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.Children)
            {
                if (child.gameObject.IsDestroyed)
                    continue;
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParentSilently(clone.transform);
            }
            return clone;
        }

        // ---- JSON data assets -------------------------------------------------------------------

        /// <summary>Fills an asset's fields from JSON: fields by their serialized names, references by path.</summary>
        internal static void Populate(object target, JsonElement json)
        {
            FieldInfo[] fields = SerializedFields(target.GetType());
            foreach (JsonProperty property in json.EnumerateObject())
            {
                if (property.Name == "$type")
                    continue;
                FieldInfo field = fields.FirstOrDefault(f => f.Name == property.Name);
                if (field == null && property.Name == "name" && target is Object named)
                {
                    named.name = property.Value.GetString();
                    continue;
                }
                if (field == null)
                    throw new InvalidDataException($"{target.GetType().Name} has no serialized field '{property.Name}'");
                field.SetValue(target, ReadValue(property.Value, field.FieldType));
            }
        }

        static object ReadValue(JsonElement json, Type type)
        {
            if (json.ValueKind == JsonValueKind.Null)
                return null;
            if (typeof(Object).IsAssignableFrom(type))
                return Resources.Load(json.GetString(), type);
            if (type == typeof(string))
                return json.GetString();
            if (type == typeof(bool))
                return json.GetBoolean();
            if (type.IsEnum)
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt32());
            if (type.IsPrimitive)
                return Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type.IsArray && type.GetArrayRank() == 2)
            {
                // A 2D array ([OdinSerialize]) as an array of columns: json[x][y].
                Type cellType = type.GetElementType();
                JsonElement[] columns = json.EnumerateArray().ToArray();
                int height = columns.Length == 0 ? 0 : columns[0].GetArrayLength();
                Array grid = Array.CreateInstance(cellType, columns.Length, height);
                for (int x = 0; x < columns.Length; x++)
                    for (int y = 0; y < height; y++)
                        grid.SetValue(ReadValue(columns[x][y], cellType), x, y);
                return grid;
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                JsonElement[] items = json.EnumerateArray().ToArray();
                Array array = Array.CreateInstance(elementType, items.Length);
                for (int i = 0; i < items.Length; i++)
                    array.SetValue(ReadValue(items[i], elementType), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in json.EnumerateArray())
                    list.Add(ReadValue(item, type.GetGenericArguments()[0]));
                return list;
            }
            Type concrete = json.TryGetProperty("$type", out JsonElement typeName) ? FindType(typeName.GetString()) : type;
            object value = Activator.CreateInstance(concrete, true);
            if (concrete.IsValueType && concrete.Namespace == "UnityEngine")
            {
                foreach (JsonProperty property in json.EnumerateObject())
                {
                    FieldInfo f = concrete.GetField(property.Name);
                    f.SetValue(value, Convert.ChangeType(property.Value.GetDouble(), f.FieldType, CultureInfo.InvariantCulture));
                }
                return value;
            }
            Populate(value, json);
            return value;
        }

        internal static Type FindType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type type = assembly.GetType(name);
                if (type != null)
                    return type;
            }
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                Type type = types.FirstOrDefault(t => t.Name == name);
                if (type != null)
                    return type;
            }
            throw new TypeLoadException($"No type named '{name}'");
        }
    }
}
