/*
 * Runs the main menu screen. Awake wires the buttons and hides the settings panel. If a
 * press-any-button prompt exists, Update floats it until input arrives, then cross-fades it into
 * the main panel. Without the prompt, the panel shows at once. The settings panel swaps with the
 * main panel through an alpha cross-fade, while the controls screen swaps with no fade. Play runs
 * an exit animation and then loads the game scene. The coroutine handles and the boolean flags act
 * as busy guards, so repeated clicks during a transition are ignored.
 */
using System.Collections;
using Core.Infrastructure.Foundation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Экран главного меню.
/// </summary>
public sealed class MainMenuController : MonoBehaviour
{
    /// <summary>
    /// Clip names are looked up on mainMenuAnimation. If a clip is absent, its step is skipped
    /// rather than failing.
    /// </summary>
    private const string EnterMainMenuAnimationName = "EnterMainMenu";
    private const string ExitMainMenuAnimationName = "ExitMainMenu";
    /// <summary>
    /// Used when the inspector value is 0, which [Min(0f)] allows. This keeps the settings
    /// cross-fade from dividing by zero.
    /// </summary>
    private const float DefaultSettingsTransitionDuration = 0.25f;
    private const float MainPanelRevealDuration = 0.35f;
    /// <summary>
    /// The prompt bobs up to ±6 units around its start position. At speed 2 the sine repeats every
    /// π seconds, about 3.14 s.
    /// </summary>
    private const float PressPromptFloatDistance = 6f;
    private const float PressPromptFloatSpeed = 2f;

    [SerializeField] private GameObject mainPanel;
    [SerializeField] private Button playButton;
    [SerializeField] private Button settingsButton;
    [SerializeField] private Button controlsButton;
    [SerializeField] private Button quitButton;
    [SerializeField] private AudioSettingsMenu audioSettings;
    [SerializeField] private ControlsMenu controlsMenu;
    [SerializeField] private GameObject gamePad;
    [SerializeField] private GameObject pressAnyButton;

    /// <summary>
    /// Only the settings cross-fade uses this duration. The reveal of the main panel has its own
    /// fixed 0.35 s.
    /// </summary>
    [Header("Settings Transition")]
    [SerializeField, Min(0f)]
    private float settingsTransitionDuration = DefaultSettingsTransitionDuration;

    /// <summary>
    /// Each panel is shown and hidden through these groups, with alpha and interactivity set
    /// together by SetGroupState.
    /// </summary>
    private CanvasGroup mainPanelGroup;
    private CanvasGroup settingsPanelGroup;
    private CanvasGroup pressAnyButtonGroup;
    [SerializeField] private Animation mainMenuAnimation;
    private RectTransform pressAnyButtonTransform;
    /// <summary>
    /// The anchored position captured before bobbing starts. The reveal restores it so the prompt
    /// is not left at an offset.
    /// </summary>
    private Vector2 pressAnyButtonStartPosition;
    /// <summary>
    /// Non-null while the reveal coroutine runs. RevealMainPanel uses it to refuse a second start.
    /// </summary>
    private Coroutine mainPanelReveal;
    /// <summary>
    /// Non-null while a settings cross-fade runs. OpenSettings and CloseSettings both refuse to act
    /// until it clears.
    /// </summary>
    private Coroutine settingsTransition;
    private bool isWaitingForInitialInput;
    private bool isSettingsOpen;
    /// <summary>
    /// Set by Play and cleared by LoadGame, so a double click cannot start two exit sequences or
    /// two scene loads.
    /// </summary>
    private bool isStartingGame;

    private void Awake()
    {
        playButton.onClick.AddListener(Play);
        settingsButton.onClick.AddListener(OpenSettings);
        controlsButton.onClick.AddListener(OpenControls);
        quitButton.onClick.AddListener(Quit);
        // These groups must exist before any SetGroupState call below, so they are fetched or
        // added first.
        mainPanelGroup = GetOrAddCanvasGroup(mainPanel);
        settingsPanelGroup = GetOrAddCanvasGroup(audioSettings.gameObject);
        // When the field is left empty, a direct child named "PressAnyButton" is searched for. If
        // none is found, the intro step is skipped.
        if (pressAnyButton == null)
        {
            Transform pressAnyButtonChild = transform.Find("PressAnyButton");
            if (pressAnyButtonChild != null)
            {
                pressAnyButton = pressAnyButtonChild.gameObject;
            }
        }

        // The settings panel starts transparent and non-interactive, and then inactive, so
        // OpenSettings always fades in from a known state.
        SetGroupState(settingsPanelGroup, 0f, false);
        audioSettings.gameObject.SetActive(false);
        gamePad.SetActive(false);

        // The choice made here sets isWaitingForInitialInput, which Start and Update then read.
        if (pressAnyButton != null)
        {
            InitializePressAnyButton();
        }
        else
        {
            ShowMainPanelImmediately();
        }
    }

    private void Start()
    {
        // Selecting Play while the prompt is up would focus a button on an invisible,
        // non-interactive panel. In that case the reveal coroutine selects it later.
        if (!isWaitingForInitialInput)
        {
            OpenMainNavigation();
        }

        SoundManager.I.PlayMusic(SoundID.MusicMainMenu);
    }

    private void OnDestroy()
    {
        playButton.onClick.RemoveListener(Play);
        settingsButton.onClick.RemoveListener(OpenSettings);
        controlsButton.onClick.RemoveListener(OpenControls);
        quitButton.onClick.RemoveListener(Quit);
    }

    private void Update()
    {
        // Update only does work during the intro. After the reveal, the buttons drive everything.
        if (isWaitingForInitialInput)
        {
            UpdatePressAnyButtonMotion();
            if (InputS.ConsumeAnyButtonPressed())
            {
                RevealMainPanel();
            }

            return;
        }
    }

    private void Play()
    {
        if (isStartingGame)
        {
            return;
        }

        isStartingGame = true;
        // This is the Animation on this object, which may differ from the serialized
        // mainMenuAnimation. It is stopped only when it is a different component, so the exit clip
        // on mainMenuAnimation can still play.
        Animation animation = GetComponent<Animation>();
        if (animation != mainMenuAnimation)
        {
            animation?.Stop();
        }

        // Clearing the selection and disabling the panel keeps a focused button from taking
        // further submits while the exit plays.
        EventSystem.current?.SetSelectedGameObject(null);
        SetGroupState(mainPanelGroup, 0f, false);
        mainPanel.SetActive(false);
        StartCoroutine(PlayExitMainMenuAndLoadGame());
    }

    private void InitializePressAnyButton()
    {
        pressAnyButtonTransform = pressAnyButton.GetComponent<RectTransform>();
        pressAnyButtonGroup = GetOrAddCanvasGroup(pressAnyButton);
        pressAnyButtonStartPosition = pressAnyButtonTransform.anchoredPosition;

        // The main panel is deactivated and zeroed, and the prompt is fully visible but takes no
        // clicks. Update reads the prompt's input through InputS rather than through UI events.
        mainPanel.SetActive(false);
        pressAnyButton.SetActive(true);
        SetGroupState(mainPanelGroup, 0f, false);
        SetGroupState(pressAnyButtonGroup, 1f, false);
        EventSystem.current?.SetSelectedGameObject(null);
        isWaitingForInitialInput = true;
    }

    private void ShowMainPanelImmediately()
    {
        mainPanel.SetActive(true);
        SetGroupState(mainPanelGroup, 1f, true);
    }

    private void UpdatePressAnyButtonMotion()
    {
        // Unscaled time keeps the bob moving when Time.timeScale is 0. For example, at t = 0.785 s
        // the sine of 1.57 is about 1, giving an offset of +6.
        float offset = Mathf.Sin(Time.unscaledTime * PressPromptFloatSpeed) * PressPromptFloatDistance;
        pressAnyButtonTransform.anchoredPosition =
            pressAnyButtonStartPosition + Vector2.up * offset;
    }

    private void RevealMainPanel()
    {
        // Guards against a second input during the 0.35 s fade, and against calls once the intro
        // has finished.
        if (!isWaitingForInitialInput || mainPanelReveal != null)
        {
            return;
        }

        isWaitingForInitialInput = false;
        mainPanel.SetActive(true);
        // The panel becomes active but starts at alpha 0 and non-interactive, so it can fade in
        // without taking clicks mid-fade.
        SetGroupState(mainPanelGroup, 0f, false);
        SetGroupState(pressAnyButtonGroup, 1f, false);

        PlayEnterMainMenuAnimation();
        mainPanelReveal = StartCoroutine(AnimateMainPanelReveal());
    }

    /// <summary>
    /// Exits quietly when there is no Animation or no "EnterMainMenu" clip, so the reveal still
    /// works without one.
    /// </summary>
    private void PlayEnterMainMenuAnimation()
    {
        if (mainMenuAnimation == null)
        {
            return;
        }

        AnimationState state = mainMenuAnimation[EnterMainMenuAnimationName];
        if (state == null)
        {
            return;
        }

        // The time is reset and the clip is set to play once, so replaying starts from the first
        // frame.
        state.wrapMode = WrapMode.Once;
        state.time = 0f;
        mainMenuAnimation.Play(EnterMainMenuAnimationName);
    }

    private IEnumerator AnimateMainPanelReveal()
    {
        // Elapsed grows after each yield, so the first frame shows alpha 0, and the loop ends
        // before the alpha reaches exactly 1. For example, at elapsed 0.175 the progress is 0.5
        // and the eased value is 0.5.
        for (float elapsed = 0f; elapsed < MainPanelRevealDuration; elapsed += Time.unscaledDeltaTime)
        {
            float progress = Mathf.Clamp01(elapsed / MainPanelRevealDuration);
            float eased = Mathf.SmoothStep(0f, 1f, progress);
            pressAnyButtonGroup.alpha = 1f - eased;
            mainPanelGroup.alpha = eased;

            yield return null;
        }

        // The loop never lands on the end values, so the final state is set here. Only now does
        // the panel become interactive and Play get selected.
        pressAnyButtonTransform.anchoredPosition = pressAnyButtonStartPosition;
        pressAnyButton.SetActive(false);
        SetGroupState(pressAnyButtonGroup, 0f, false);
        SetGroupState(mainPanelGroup, 1f, true);
        OpenMainNavigation();
        // Cleared last, so RevealMainPanel stays blocked until the panel is fully interactive.
        mainPanelReveal = null;
    }

    private IEnumerator PlayExitMainMenuAndLoadGame()
    {
        // If there is no component or no exit clip, no yield happens. LoadGame then runs inside
        // the same StartCoroutine call.
        AnimationState exitState = mainMenuAnimation != null ? mainMenuAnimation[ExitMainMenuAnimationName] : null;
        if (exitState != null)
        {
            exitState.wrapMode = WrapMode.Once;
            exitState.time = 0f;
            mainMenuAnimation.Play(ExitMainMenuAnimationName);

            // Polls each frame until the clip stops. Stopping it from elsewhere also ends the wait
            // early.
            while (mainMenuAnimation.IsPlaying(ExitMainMenuAnimationName))
            {
                yield return null;
            }
        }

        LoadGame();
    }

    private void LoadGame()
    {
        // Loads only when Play has armed the flag. Clearing it first means the load is requested
        // once per Play.
        if (!isStartingGame)
        {
            return;
        }

        isStartingGame = false;
        SceneFlow.I.LoadScene(GameScene.LevelGame);
    }

    private void OpenSettings()
    {
        if (settingsTransition != null || isSettingsOpen)
        {
            return;
        }

        isSettingsOpen = true;
        // Both groups go non-interactive for the fade. The main panel stays visible at alpha 1 and
        // the settings panel at alpha 0.
        SetGroupState(mainPanelGroup, 1f, false);
        SetGroupState(settingsPanelGroup, 0f, false);
        // CloseSettings is passed as the callback argument of the settings menu's Show.
        audioSettings.Show(CloseSettings);
        settingsTransition = StartCoroutine(AnimateSettingsTransition(opening: true));
    }

    private void CloseSettings()
    {
        if (settingsTransition != null || !isSettingsOpen)
        {
            return;
        }

        isSettingsOpen = false;
        // The open transition ends by deactivating the main panel, so it must be reactivated
        // before it can fade back in.
        mainPanel.SetActive(true);
        SetGroupState(mainPanelGroup, 0f, false);
        SetGroupState(settingsPanelGroup, 1f, false);
        settingsTransition = StartCoroutine(AnimateSettingsTransition(opening: false));
    }

    private void OpenControls()
    {
        // The panel is left at full alpha but non-interactive and then deactivated. The controls
        // menu gets CloseControls as its callback.
        SetGroupState(mainPanelGroup, 1f, false);
        mainPanel.SetActive(false);
        controlsMenu.Show(CloseControls);
    }

    /// <summary>Back from the controls screen: the main panel returns with the focus on its button.</summary>
    private void CloseControls()
    {
        controlsMenu.Hide();
        mainPanel.SetActive(true);
        SetGroupState(mainPanelGroup, 1f, true);
        EventSystem.current?.SetSelectedGameObject(controlsButton.gameObject);
    }

    private IEnumerator AnimateSettingsTransition(bool opening)
    {
        float elapsed = 0f;
        // Falls back to 0.25 s when the configured duration is 0.
        float duration = settingsTransitionDuration > 0f ? settingsTransitionDuration : DefaultSettingsTransitionDuration;

        while (elapsed < duration)
        {
            // Elapsed grows before sampling, so the first frame already moves. For example, with
            // duration 0.25 and frames of 0.1 s, the progress runs 0.4, 0.8, 1.0, giving eased
            // values of 0.352, 0.896 and 1.
            elapsed += Time.unscaledDeltaTime;
            float progress = Mathf.Clamp01(elapsed / duration);
            float eased = Mathf.SmoothStep(0f, 1f, progress);
            mainPanelGroup.alpha = opening ? 1f - eased : eased;
            settingsPanelGroup.alpha = opening ? eased : 1f - eased;
            yield return null;
        }

        // On opening, the main panel is deactivated with its alpha restored to 1, ready for the
        // next return. On closing, the settings menu is hidden and focus goes back to Play.
        if (opening)
        {
            mainPanel.SetActive(false);
            SetGroupState(mainPanelGroup, 1f, false);
            SetGroupState(settingsPanelGroup, 1f, true);
        }
        else
        {
            audioSettings.Hide();
            SetGroupState(settingsPanelGroup, 0f, false);
            SetGroupState(mainPanelGroup, 1f, true);
            OpenMainNavigation();
        }

        // Cleared after the final states are applied, so a new Open or Close cannot interleave
        // with this cleanup.
        settingsTransition = null;
    }

    private static CanvasGroup GetOrAddCanvasGroup(GameObject target)
    {
        // Reuses an existing CanvasGroup, so a group set up in the scene is kept and no duplicate
        // is added.
        CanvasGroup canvasGroup = target.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = target.AddComponent<CanvasGroup>();
        }

        return canvasGroup;
    }

    private static void SetGroupState(CanvasGroup group, float alpha, bool interactive)
    {
        group.alpha = alpha;
        // Interactable and raycast blocking always move together. A group can therefore be visible
        // at alpha 1 while ignoring clicks, as during fades.
        group.interactable = interactive;
        group.blocksRaycasts = interactive;
    }

    private void OpenMainNavigation()
    {
        // Gives keyboard and gamepad navigation a starting point. It does nothing when there is no
        // current EventSystem.
        EventSystem.current?.SetSelectedGameObject(playButton.gameObject);
    }

    private static void Quit()
    {
        // Flushes the saved preferences to disk before the application exits.
        PlayerPrefs.Save();
        Application.Quit();
    }
}
