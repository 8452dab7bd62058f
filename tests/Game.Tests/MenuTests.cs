/*
 * Checks the boot flow, the main menu and its settings by launching the program through Play and
 * pressing keys. Launching always passes through the Bootstrap scene, which records the requested
 * scene and then activates either the main menu or that scene. OpenMainPanel dismisses the title
 * screen with any key. After that, down arrows move through the buttons in the order play,
 * settings, controls, quit. The settings test runs the program twice on one data directory to
 * check that the values persist, and then deletes that directory.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class MenuTests
    {
        static void OpenMainPanel(Play play)
        {
            play.Wait(0.5f);
            play.Press("space");
            play.Wait(0.5f);
        }

        [Fact]
        public void BootOpensTheMainMenuWithItsMusic()
        {
            using var play = new Play();
            play.Wait(0.2f);

            Assert.True(SceneManager.GetSceneByName("Bootstrap").isLoaded);
            // With no scene requested the target stays None and the main menu becomes the active
            // scene.
            Assert.Equal(GameScene.None, Bootstrap.TargetScene);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.True(play.Printed("[sound] MusicMainMenu"));
        }

        [Fact]
        public void BootingAnotherSceneRedirectsThroughBootstrapAndReturnsToIt()
        {
            using var play = new Play("LevelGame");
            play.Wait(0.2f);

            // Asking for the level still loads Bootstrap first, and the target it records is the
            // level.
            Assert.Equal(GameScene.LevelGame, Bootstrap.TargetScene);
            Assert.True(SceneManager.GetSceneByName("Bootstrap").isLoaded);
            Assert.Equal("LevelGame", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void AnyKeyRevealsThePanelWithoutPressingPlay()
        {
            using var play = new Play();
            play.Wait(0.5f);
            var menu = play.Find<MainMenuController>();
            GameObject panel = Play.Get<GameObject>(menu, "mainPanel");
            Assert.False(panel.activeSelf);

            // Enter here only reveals the panel. The scene stays the main menu, so the first key
            // press does not act as the Play button.
            play.Press("enter");
            play.Wait(0.5f);

            Assert.True(panel.activeSelf);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void PlayLoadsTheLevelAndUnloadsTheMenu()
        {
            using var play = new Play();
            OpenMainPanel(play);

            play.Press("enter");
            play.Wait(1f);

            Assert.Equal("LevelGame", SceneManager.GetActiveScene().name);
            Assert.False(SceneManager.GetSceneByName("MainMenu").isLoaded);
            // Starting the game unloads the menu scene rather than keeping it in the background.
            Assert.True(play.Printed("[scene] unloaded MainMenu"));
        }

        [Fact]
        public void SettingsChangeVolumesAndVibrationAndKeepThemForTheNextRun()
        {
            string dataDir;
            using (var play = new Play())
            {
                dataDir = play.DataDir;
                OpenMainPanel(play);
                // One step down selects the settings button.
                play.Press("downArrow");
                play.Press("enter");
                play.Wait(0.5f);

                // One step right sets the master volume to 90%. On the next row one step left sets
                // the music volume to 20%.
                play.Press("rightArrow");
                Assert.True(play.Printed("[text] masterValue: 90%"));
                play.Press("downArrow");
                play.Press("leftArrow");
                Assert.True(play.Printed("[text] musicValue: 20%"));
                // Three more steps down reach the vibration toggle, and Enter turns it off.
                play.Press("downArrow");
                play.Press("downArrow");
                play.Press("downArrow");
                play.Press("enter");
                Assert.False(GamepadVibration.Enabled);

                play.Press("escape");
                play.Wait(0.5f);
                Assert.False(play.Find<AudioSettingsMenu>().gameObject.activeSelf);
                // After the settings close, Enter starts the game so that the first run ends
                // normally before the second launch.
                play.Press("enter");
                play.Wait(1f);
            }

            // The second run reuses the first run's data directory, so the master, music and
            // vibration values set above must come back.
            using (var next = new Play(dataDir: dataDir))
            {
                OpenMainPanel(next);
                next.Press("downArrow");
                next.Press("enter");
                next.Wait(0.5f);

                Assert.True(next.Printed("[text] masterValue: 90%"));
                Assert.True(next.Printed("[text] musicValue: 20%"));
                Assert.False(Play.Get<Toggle>(next.Find<AudioSettingsMenu>(), "vibrationToggle").isOn);
            }
            Directory.Delete(dataDir, true);
        }

        [Fact]
        public void QuitEndsTheProgram()
        {
            using var play = new Play();
            OpenMainPanel(play);

            // Three steps down select the fourth button, quit, and the host records the quit
            // request.
            play.Press("downArrow");
            play.Press("downArrow");
            play.Press("downArrow");
            play.Press("enter");

            Assert.True(play.Host.Quit);
        }

        [Fact]
        public void TheControlsButtonShowsTheControlsAndBackReturnsToIt()
        {
            using var play = new Play();
            OpenMainPanel(play);
            var controls = play.Find<ControlsMenu>();

            play.Press("downArrow");
            play.Press("downArrow");
            play.Press("enter");
            Assert.True(controls.gameObject.activeSelf);
            Assert.True(play.Printed("[text] Title: Управление"));

            // Escape closes the controls screen, leaves no keyboard scope open and returns the
            // selection to the controls button.
            play.Press("escape");
            Assert.False(controls.gameObject.activeSelf);
            Assert.False(UIKeyboardNavigation.HasOpenScope);
            Assert.Equal("ControlsButton", EventSystem.current.currentSelectedGameObject.name);
        }

        [Fact]
        public void VolumeToDecibelsFloorsSilenceAtMinus80()
        {
            using var play = new Play();
            play.Wait(0.1f);
            var mixer = Play.Get<AudioMixer>(SoundManager.I, "audioMixer");

            // The expected values match a decibel conversion of 20·log10(v): 0 is held at the -80
            // floor and 0.5 gives about -6.02. For 2, the result is 0 rather than +6.02, so
            // volumes above 1 act as 1.
            SoundManager.I.SetMusicVolume(0f);
            mixer.GetFloat("audio_music", out float silent);
            SoundManager.I.SetMusicVolume(0.5f);
            mixer.GetFloat("audio_music", out float half);
            SoundManager.I.SetMusicVolume(2f);
            mixer.GetFloat("audio_music", out float loud);

            Assert.Equal(-80f, silent);
            Assert.Equal(-6.02f, half, 2);
            Assert.Equal(0f, loud, 3);
        }
    }
}
