/*
 * Maps between the GameScene enum and Unity scenes by name: an enum member's name is taken as the
 * scene's name, and the reverse parses the scene name into the enum. Lookups of loaded scenes go
 * through SceneManager by that name. Unknown or invalid scenes map to GameScene.None.
 */
using UnityEngine.SceneManagement;

public static class GameSceneX
{
    public static string GetName(this GameScene scene)
    {
        return scene.ToString();
    }

    public static GameScene GetActiveGameScene()
    {
        return SceneManager.GetActiveScene().ToGameScene();
    }

    public static bool TryGetGameScene(this Scene scene, out GameScene gameScene)
    {
        if (!scene.IsValid())
        {
            gameScene = GameScene.None;
            return false;
        }

        // Enum.TryParse is case-sensitive here, so "mainmenu" would not match MainMenu. It also
        // accepts numeric strings, so a scene named "2" parses. On failure gameScene is the enum's
        // zero value, which ToGameScene replaces with None.
        return System.Enum.TryParse(scene.name, out gameScene);
    }

    public static GameScene ToGameScene(this Scene scene)
    {
        return scene.TryGetGameScene(out GameScene gameScene) ? gameScene : GameScene.None;
    }

    public static bool IsNone(this GameScene scene)
    {
        return scene == GameScene.None;
    }

    public static bool IsBootstrap(this GameScene scene)
    {
        return scene == GameScene.Bootstrap;
    }

    public static bool IsContentScene(this GameScene scene)
    {
        return !scene.IsNone()
               && !scene.IsBootstrap();
    }

    public static Scene GetLoadedScene(this GameScene scene)
    {
        // GetSceneByName returns an invalid Scene when no loaded scene has that name, which is why
        // IsLoaded tests IsValid as well as isLoaded.
        return SceneManager.GetSceneByName(scene.GetName());
    }

    public static bool IsLoaded(this GameScene scene)
    {
        Scene loadedScene = scene.GetLoadedScene();
        return loadedScene.IsValid() && loadedScene.isLoaded;
    }
}
