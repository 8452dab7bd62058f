/*
 * Checks the guards in SceneFlow's loading. A load issued while another load runs is dropped,
 * Bootstrap is refused, and the current scene reloads only through ReloadScene. Each test starts a
 * Play without a scene, which lands in MainMenu, and waits 0.2 s. Mark and Since then restrict the
 * checks to log lines written after that point.
 */
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class SceneFlowTests
    {
        [Fact]
        public void ALoadRequestedDuringALoadIsDropped()
        {
            using var play = new Play();
            play.Wait(0.2f);

            // The second call arrives while the first load is still running, so only LevelGame
            // ends up loaded.
            SceneFlow.I.LoadScene(GameScene.LevelGame);
            SceneFlow.I.LoadScene(GameScene.MainMenu);
            play.Wait(0.5f);

            Assert.Equal("LevelGame", SceneManager.GetActiveScene().name);
            Assert.False(SceneManager.GetSceneByName("MainMenu").isLoaded);
        }

        [Fact]
        public void BootstrapIsNeverLoadedThroughTheFlow()
        {
            using var play = new Play();
            play.Wait(0.2f);
            int mark = play.Mark();

            SceneFlow.I.LoadScene(GameScene.Bootstrap);
            play.Wait(0.5f);

            Assert.Empty(play.Since(mark));
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TheCurrentSceneReloadsOnlyWhenForced()
        {
            using var play = new Play();
            play.Wait(0.2f);
            int mark = play.Mark();

            SceneFlow.I.LoadScene(GameScene.MainMenu);
            play.Wait(0.5f);
            // Asking for the scene that is already active logs no scene lines at all.
            Assert.DoesNotContain(play.Since(mark), line => line.Contains("[scene]"));

            SceneFlow.I.ReloadScene();
            play.Wait(0.5f);
            Assert.Contains(play.Since(mark), line => line.Contains("[scene] unloaded MainMenu"));
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }
    }
}
