using StandIn;

namespace Example
{
    /// <summary>The scenes of GameScene, each built by code as its scene file would hold it.</summary>
    public static class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene(GameScene.Bootstrap.GetName(), BootstrapScene.Build);
            Engine.RegisterScene(GameScene.MainMenu.GetName(), MainMenuScene.Build);
            Engine.RegisterScene(GameScene.LevelGame.GetName(), LevelGameScene.Build);
        }
    }
}
