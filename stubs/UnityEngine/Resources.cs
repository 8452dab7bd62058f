// Stand-in for UnityEngine.Resources and ScriptableObject (Unity 6 engine API): Resources.Load reads
// src/Resources/<path>.json (copied next to the build) into a new asset; prefabs are registered by
// the host under a path; art and sound with no data are blank placeholders named after their path.
using System;
using Object = UnityEngine.Object;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        /// <summary>The folder holding the JSON assets: Resources/ beside the running assemblies.</summary>
        public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Host hook: makes <paramref name="asset"/> (a prefab, say) loadable under <paramref name="path"/>.</summary>
        public static void Register(string path, Object asset) => s_Loaded[path] = asset;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            if (s_Loaded.TryGetValue(path, out Object cached))
                return Convert(cached, type);

            string file = Path.Combine(Root, path + ".json");
            Object asset;
            if (File.Exists(file))
            {
                using JsonDocument document = JsonDocument.Parse(File.ReadAllText(file));
                JsonElement json = document.RootElement;
                Type assetType = json.TryGetProperty("$type", out JsonElement typeName) ? Serializer.FindType(typeName.GetString()) : type;
                asset = (Object)Activator.CreateInstance(assetType, true);
                asset.name = Path.GetFileName(path);
                s_Loaded[path] = asset;
                Serializer.Populate(asset, json);
            }
            else if (!typeof(ScriptableObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
                     && type != typeof(GameObject) && !type.IsAbstract)
            {
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
                s_Loaded[path] = asset;
            }
            else
            {
                return null;
            }
            return Convert(asset, type);
        }

        static Object Convert(Object asset, Type type)
        {
            if (type.IsInstanceOfType(asset))
                return asset;
            if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
                return go.GetComponent(type);
            return null;
        }

        internal static void Clear() => s_Loaded.Clear();
    }
}
