// Stand-in for UnityEngine.SceneManagement (Unity 6 engine API): a scene is loaded by running the
// builder the host registered for its name; additive loads and unloads keep their roots apart.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;

namespace StandIn
{
    internal sealed class SceneData
    {
        static int s_NextHandle;

        public readonly int Handle = ++s_NextHandle;
        public readonly string Name;
        public readonly List<GameObject> Roots = new List<GameObject>();
        public bool IsLoaded;

        /// <summary>Loaded and activated: its objects run their scripts.</summary>
        public bool IsLive;

        public static readonly List<SceneData> Loaded = new List<SceneData>();
        public static SceneData DontDestroy = NewDontDestroy();
        public static SceneData Active;

        /// <summary>The scene whose builder is running: new objects go there.</summary>
        public static SceneData Building;

        public static SceneData CreationTarget => Building ?? Active;

        public static SceneData ActiveOrCreation => CreationTarget;

        public SceneData(string name)
        {
            Name = name;
        }

        static SceneData NewDontDestroy()
        {
            var scene = new SceneData("DontDestroyOnLoad") { IsLoaded = true, IsLive = true };
            return scene;
        }

        public static void ResetAll()
        {
            Loaded.Clear();
            DontDestroy = NewDontDestroy();
            Active = null;
            Building = null;
        }

        public static void AddRoot(GameObject go, SceneData scene)
        {
            go.OwnScene = scene;
            scene?.Roots.Add(go);
        }

        public static void RemoveRoot(GameObject go)
        {
            go.OwnScene?.Roots.Remove(go);
            go.OwnScene = null;
        }

        public static void MoveRoot(GameObject go, SceneData scene)
        {
            if (go.OwnScene == scene)
                return;
            bool wasLive = go.IsLive;
            RemoveRoot(go);
            AddRoot(go, scene);
            Engine.OnLiveChanged(go, wasLive);
        }

        public static IEnumerable<GameObject> AllLoadedObjects()
        {
            var scenes = new List<SceneData>(Loaded) { DontDestroy };
            foreach (SceneData scene in scenes)
            {
                if (!scene.IsLoaded)
                    continue;
                foreach (GameObject root in scene.Roots.ToArray())
                {
                    foreach (GameObject go in Walk(root))
                        yield return go;
                }
            }
        }

        static IEnumerable<GameObject> Walk(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.Children.ToArray())
            {
                foreach (GameObject g in Walk(child.gameObject))
                    yield return g;
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData _data;

        internal Scene(SceneData data)
        {
            _data = data;
        }

        internal SceneData Data => _data;

        public string name => _data?.Name;

        public bool isLoaded => _data != null && _data.IsLoaded;

        public int handle => _data?.Handle ?? 0;

        public bool IsValid() => _data != null;

        public GameObject[] GetRootGameObjects() => _data?.Roots.ToArray() ?? Array.Empty<GameObject>();

        public bool Equals(Scene other) => _data == other._data;

        public override bool Equals(object obj) => obj is Scene other && Equals(other);

        public override int GetHashCode() => handle;

        public static bool operator ==(Scene a, Scene b) => a._data == b._data;

        public static bool operator !=(Scene a, Scene b) => a._data != b._data;
    }

    public static class SceneManager
    {
        static readonly List<(AsyncOperation operation, Action action)> s_Pending = new List<(AsyncOperation, Action)>();

        public static Scene GetActiveScene() => new Scene(SceneData.Active);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            SceneData.Active = scene.Data;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData scene in SceneData.Loaded)
            {
                if (scene.Name == name)
                    return new Scene(scene);
            }
            return default;
        }

        /// <summary>As in the engine, the load happens at the start of the next frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var operation = new AsyncOperation();
            s_Pending.Add((operation, () => LoadSceneNow(sceneName, mode, null)));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Engine.GetSceneBuilder(sceneName) == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            var operation = new AsyncOperation();
            s_Pending.Add((operation, () => LoadSceneNow(sceneName, mode, null)));
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Unity refuses to unload the last loaded scene. This stub unloads it and then leaves
            // no active scene.
            if (!scene.isLoaded)
                return null;
            var operation = new AsyncOperation();
            s_Pending.Add((operation, () => Unload(scene.Data)));
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        internal static void ClearPending() => s_Pending.Clear();

        internal static void ProcessPending()
        {
            var due = s_Pending.ToArray();
            s_Pending.Clear();
            foreach (var (operation, action) in due)
            {
                Engine.Guard(action);
                operation.Complete();
            }
        }

        internal static void LoadSceneNow(string sceneName, LoadSceneMode mode, SceneData data)
        {
            Action<Scene> builder = Engine.GetSceneBuilder(sceneName);
            if (builder == null)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData loaded in SceneData.Loaded.ToArray())
                    Unload(loaded);
            }
            data ??= new SceneData(sceneName);
            SceneData.Loaded.Add(data);
            SceneData.Building = data;
            try
            {
                builder(new Scene(data));
            }
            finally
            {
                SceneData.Building = null;
            }
            data.IsLoaded = true;
            if (mode == LoadSceneMode.Single || SceneData.Active == null || !SceneData.Active.IsLoaded)
                SceneData.Active = data;
            Engine.Print($"[scene] loaded {sceneName}");
            data.IsLive = true;
            Engine.ActivateScene(data);
        }

        static void Unload(SceneData scene)
        {
            foreach (GameObject root in scene.Roots.ToArray())
                Engine.DestroyNow(root);
            scene.IsLoaded = false;
            scene.IsLive = false;
            SceneData.Loaded.Remove(scene);
            if (SceneData.Active == scene)
                SceneData.Active = SceneData.Loaded.Count > 0 ? SceneData.Loaded[0] : null;
            Engine.Print($"[scene] unloaded {scene.Name}");
        }
    }
}
