/*
 * Builds the main menu in code on a new canvas: an Animation with the enter and exit clips, a main
 * panel of four buttons, a prompt text, a gamepad object, and the audio settings and controls
 * panels made by the two helpers. Each helper adds its menu component to its own panel, wires that
 * panel's parts into it and returns it. Build then adds a MainMenuController to the canvas and
 * hands it every part through Set, keyed by name strings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>The main menu: the prompt, Play / Settings / Controls / Quit, the audio settings panel, the controls panel.</summary>
    public static class MainMenuScene
    {
        public static void Build(Scene scene)
        {
            Canvas canvas = Canvas("MainMenu");
            Transform root = canvas.transform;
            // The clips are loaded from Resources and registered on this Animation under the names
            // EnterMainMenu and ExitMainMenu.
            var animation = Add<Animation>(canvas.gameObject);
            animation.AddClip(Resources.Load<AnimationClip>("Animations/EnterMainMenu"), "EnterMainMenu");
            animation.AddClip(Resources.Load<AnimationClip>("Animations/ExitMainMenu"), "ExitMainMenu");

            GameObject panel = Ui("MainPanel", root);
            // The buttons form a column 100 units apart, from y 100 down to -200; the prompt and
            // gamepad object continue it below at -300 and -420.
            Button play = Button(panel.transform, "PlayButton", "Играть", new Vector2(0f, 100f));
            Button settings = Button(panel.transform, "SettingsButton", "Настройки", new Vector2(0f, 0f));
            Button controlsButton = Button(panel.transform, "ControlsButton", "Управление", new Vector2(0f, -100f));
            Button quit = Button(panel.transform, "QuitButton", "Выход", new Vector2(0f, -200f));

            Text(root, "PressAnyButton", "Нажмите любую кнопку", new Vector2(0f, -300f));
            GameObject gamePad = Ui("GamePad", root, new Vector2(0f, -420f));

            // Both panels are parented to the canvas root, not to the main panel, so deactivating
            // the main panel does not deactivate them.
            AudioSettingsMenu audioSettings = BuildAudioSettings(root);
            ControlsMenu controls = BuildControlsMenu(root);

            // The controller is added only after every part exists, so each Set below has a built
            // object to hand over.
            var menu = Add<MainMenuController>(canvas.gameObject);
            Set(menu, "mainPanel", panel);
            Set(menu, "playButton", play);
            Set(menu, "settingsButton", settings);
            Set(menu, "controlsButton", controlsButton);
            Set(menu, "quitButton", quit);
            Set(menu, "audioSettings", audioSettings);
            Set(menu, "controlsMenu", controls);
            Set(menu, "gamePad", gamePad);
            Set(menu, "mainMenuAnimation", animation);
        }

        static AudioSettingsMenu BuildAudioSettings(Transform root)
        {
            GameObject panel = Ui("AudioSettings", root);
            var menu = Add<AudioSettingsMenu>(panel);
            Set(menu, "audioMixer", Resources.Load<UnityEngine.Audio.AudioMixer>("Audio/MainMixer"));
            // names and labels are paired by index; names[i] builds both the object names and the
            // Set keys, e.g. i = 1 gives musicSlider and musicValue.
            string[] names = { "master", "music", "ambience", "sfx" };
            string[] labels = { "Общая громкость", "Музыка", "Окружение", "Эффекты" };
            for (int i = 0; i < names.Length; i++)
            {
                // Rows step down 100 units: i = 0 gives y 200, i = 3 gives -100, and the vibration
                // toggle and back button follow at -200 and -300.
                float y = 200f - i * 100f;
                Text(panel.transform, names[i] + "Label", labels[i], new Vector2(-300f, y));
                GameObject sliderObject = Ui(names[i] + "Slider", panel.transform, new Vector2(0f, y));
                var slider = Add<Slider>(sliderObject);
                slider.minValue = 0f;
                slider.maxValue = 1f;
                Set(menu, names[i] + "Slider", slider);
                Set(menu, names[i] + "Value", Text(panel.transform, names[i] + "Value", "", new Vector2(300f, y)));
            }
            GameObject toggleObject = Ui("VibrationToggle", panel.transform, new Vector2(0f, -200f));
            Text(toggleObject.transform, "Label", "Вибрация");
            Set(menu, "vibrationToggle", Add<Toggle>(toggleObject));
            Set(menu, "backButton", Button(panel.transform, "BackButton", "Назад", new Vector2(0f, -300f)));
            return menu;
        }

        static ControlsMenu BuildControlsMenu(Transform root)
        {
            GameObject panel = Ui("ControlsMenu", root);
            var controls = Add<ControlsMenu>(panel);
            Text(panel.transform, "Title", "Управление", new Vector2(0f, 300f));
            // The picture of the controls is art: a blank placeholder image.
            Add<Image>(Ui("ControlsPicture", panel.transform));
            Set(controls, "backButton", Button(panel.transform, "BackButton", "Назад", new Vector2(0f, -300f)));
            // Only the controls panel starts inactive here; the audio settings panel is left
            // active.
            panel.SetActive(false);
            return controls;
        }
    }
}
