/*
 * Runs before the first scene loads and saves the scene the game started in as TargetScene. Unless
 * that scene is already the bootstrap scene, it loads the bootstrap scene in its place, and
 * SceneFlow.GetInitialScene later reads TargetScene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Bootstrap : MonoBehaviour
{
    public static GameScene TargetScene { get; private set; } = GameScene.None;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Initialize()
    {
        GameScene activeScene = GameSceneX.GetActiveGameScene();

        if (activeScene == GameScene.Bootstrap)
            return;

        TargetScene = activeScene;

        SceneManager.LoadScene(
            GameScene.Bootstrap.GetName(),
            LoadSceneMode.Single);
    }
}
