using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Core.Infrastructure.Foundation;

/// <summary>
/// Keeps the boot scene loaded and swaps one content scene additively on top of it.
/// </summary>
public class SceneFlow : Singleton<SceneFlow>
{
    [SerializeField] private GameScene defaultScene = GameScene.MainMenu;

    GameScene _currentScene = GameScene.None;
    bool _isLoading;

    /// <summary>
    /// Runs once at startup to open the scene that was open before the redirect, or the default.
    /// </summary>
    IEnumerator Start()
    {
        GameScene sceneToLoad = GetInitialScene();

        yield return LoadSceneRoutine(sceneToLoad);
    }

    /// <summary>
    /// Requests made while a transition runs are dropped, not queued.
    /// </summary>
    public void LoadScene(GameScene scene)
    {
        if (_isLoading)
            return;

        StartCoroutine(LoadSceneRoutine(scene));
    }

    public void ReloadScene()
    {
        if (_isLoading)
            return;

        if (_currentScene == GameScene.None)
            return;

        StartCoroutine(LoadSceneRoutine(_currentScene, forceReload: true));
    }

    /// <summary>
    /// Every early exit before _isLoading is set leaves the lock free; after that point, an exit
    /// from the load routine still clears it, since it only returns.
    /// </summary>
    IEnumerator LoadSceneRoutine(GameScene scene, bool forceReload = false)
    {
        // Exit early if this scene flow manager is already loading a target scene.
        if (_isLoading)
            yield break;

        // Exit early if no scene target was specified.
        if (scene == GameScene.None)
            yield break;

        // Bootstrap scene only exists to initialize boot data.
        // It should never be loaded through the normal scene flow.
        if (scene == GameScene.Bootstrap)
            yield break;

        // Exit early if the requested scene is already the current scene and reload wasn't forced.
        if (!forceReload && _currentScene == scene)
            yield break;

        // Lock scene loading until the current scene transition is finished.
        _isLoading = true;

        // Unload the currently active content scene before loading the next one.
        if (_currentScene != GameScene.None)
            yield return UnloadSceneRoutine(_currentScene);

        // Load the target scene additively and wait until it is ready.
        yield return LoadSceneAdditiveRoutine(scene);

        // Allow future scene transitions after the new scene is loaded and activated.
        _isLoading = false;
    }

    /// <summary>
    /// Unloads by name, so it depends on the enum name matching the scene asset name.
    /// </summary>
    IEnumerator UnloadSceneRoutine(GameScene scene)
    {
        // Resolve the already loaded Unity scene from the configured scene name.
        Scene loadedScene = GetLoadedScene(scene);

        // Exit early if the scene is missing or already unloaded.
        // This prevents duplicate unload requests for the same scene.
        if (!loadedScene.IsValid() || !loadedScene.isLoaded)
            yield break;

        yield return SceneManager.UnloadSceneAsync(loadedScene);
    }

    IEnumerator LoadSceneAdditiveRoutine(GameScene scene)
    {
        // Do not load additively if Unity rejected the request.
        // This can happen if the scene is missing from Build Settings.
        AsyncOperation loadOperation = SceneManager.LoadSceneAsync(
            GetSceneName(scene),
            LoadSceneMode.Additive);

        // A null operation means Unity refused the request, so the current scene stays unset while
        // the old one is already unloaded.
        if (loadOperation == null)
            yield break;

        // Wait until Unity fully loads the additive scene.
        yield return loadOperation;

        // Resolve the newly loaded scene so it can be activated.
        Scene loadedScene = GetLoadedScene(scene);

        // Abort activation if Unity failed to load the target scene.
        if (!loadedScene.IsValid() || !loadedScene.isLoaded)
            yield break;

        // Make the newly loaded scene active so its lighting and new objects are used.
        SceneManager.SetActiveScene(loadedScene);

        // Set only after a successful load, so a failed load leaves _currentScene pointing at the
        // scene that was unloaded.
        _currentScene = scene;
    }

    /// <summary>
    /// None and Bootstrap both fall back to the configured default, so the boot scene never loads
    /// itself.
    /// </summary>
    GameScene GetInitialScene()
    {
        if (Bootstrap.TargetScene == GameScene.None)
            return defaultScene;

        if (Bootstrap.TargetScene == GameScene.Bootstrap)
            return defaultScene;

        return Bootstrap.TargetScene;
    }

    static Scene GetLoadedScene(GameScene scene)
    {
        return SceneManager.GetSceneByName(GetSceneName(scene));
    }

    static string GetSceneName(GameScene scene)
    {
        return scene.ToString();
    }
}
