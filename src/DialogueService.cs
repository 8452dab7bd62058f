/*
 * Shows one line of dialogue from one actor and waits for the player. Say blocks player input,
 * slides and fades the panel in, then types the text with the typewriter. A confirm press skips
 * the typing, and a later press closes the line. The panel then animates out, and the panel, text
 * and input state are restored. RequestDismiss sets a flag that every wait polls and also ignores
 * new lines for 0.15 s. The raw text is kept so it can be reformatted when input icons change, and
 * speaking state is reported through ActorSpeakingChanged.
 */
using System;


using Core.Foundation;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;

using Febucci.TextAnimatorForUnity;
using Febucci.TextAnimatorCore.Text;

using TMPro;



using UnityEngine;
using UnityEngine.UI;

using GamePlay;

/// <summary>
/// Здесь происходят диалоги. 1 диалог 1 актер.
/// </summary>
public class DialogueService : Singleton<DialogueService>
{
    [Header("UI")]
    [SerializeField] private GameObject dialoguePanel;
    [SerializeField] private TMP_Text actorName;
    [SerializeField] private TypewriterComponent typewriter;
    [SerializeField] private TMP_Text dialogueText;
    [SerializeField] private Image avatar;
    /// <summary>
    /// Show and hide take unscaled seconds, and the hidden panel sits hiddenVerticalOffset below
    /// its layout position.
    /// </summary>
    [SerializeField, Min(0f)] private float showDuration = 0.22f;
    [SerializeField, Min(0f)] private float hideDuration = 0.16f;
    [SerializeField] private float hiddenVerticalOffset = -18f;

    [Header("Avatars")]
    [SerializeField] private Sprite oaklingAvatar;
    [SerializeField] private Sprite longbeardAvatar;
    [SerializeField] private Sprite lumberjackAvatar;
    [SerializeField] private Sprite knightAvatar;
    [SerializeField] private Sprite horseAvatar;
    [SerializeField] private Sprite horse1Avatar;
    [SerializeField] private Sprite peasantAvatar;

    [Header("Typewriter Sound")]
    [SerializeField, Min(0f)] private float minTypeSoundDelay = 0.07f;
    [SerializeField, Range(0f, 1f)] private float typeSoundVolume = 0.5f;

    /// <summary>
    /// Cleared at the start of Say, set by RequestDismiss, and polled by every await inside Say.
    /// </summary>
    private bool dismissRequested;
    /// <summary>
    /// An unscaled time before which Say returns immediately without showing anything.
    /// </summary>
    private float suppressDialogueUntil;
    /// <summary>
    /// The unformatted line, non-null only while Say runs; OnInputIconsChanged uses it to re-run
    /// the formatter.
    /// </summary>
    private string dialogueSourceText;
    /// <summary>
    /// Starts at -1 so the first visible character plays the type sound.
    /// </summary>
    private float lastTypeSoundTime = -1f;
    private RectTransform panelRect;
    private CanvasGroup panelGroup;
    private Vector2 panelPosition;
    /// <summary>
    /// The panel's RectTransform, CanvasGroup and base position are looked up lazily on the first
    /// Say.
    /// </summary>
    private bool panelInitialized;


    /// <summary>
    /// Можно подписаться на анимацию спикера. 
    /// </summary>
    public static event Action<Actor, bool> ActorSpeakingChanged;

    private void OnEnable()
    {
        InputIconService.IconsChanged += OnInputIconsChanged;
    }


    private void OnDisable()
    {
        InputIconService.IconsChanged -= OnInputIconsChanged;
    }


    public async UniTask Say(Actor who, string text)
    {
        // Swallows lines requested right after a dismiss, so a skipped sequence does not open its
        // next line.
        if (Time.unscaledTime < suppressDialogueUntil)
            return;

        InitializePanelAnimation();

        PlayerInputController playerInput = Singleton<PlayerInputController>.I;
        // Stores the previous block state so the finally block restores it instead of always
        // unblocking.
        bool inputWasBlocked = playerInput != null && playerInput.IsInputBlocked;
        if (playerInput != null)
            playerInput.SetBlockInput(true, stopCharacter: true);

        dismissRequested = false;
        dialogueSourceText = text ?? string.Empty;
        dialogueText.text = string.Empty;
        dialogueText.ForceMeshUpdate(ignoreActiveState: false, forceTextReparsing: false);
        panelGroup.alpha = 0f;
        // The panel starts transparent and offset downward, which is the start frame of the show
        // animation.
        panelRect.anchoredPosition = panelPosition + new Vector2(0f, hiddenVerticalOffset);
        dialoguePanel.SetActive(true);
        // Registers RequestDismiss as the close action for keyboard navigation while this panel is
        // open.
        UIKeyboardNavigation.Open(this, dialoguePanel, RequestDismiss);

        SetActor(who);

        bool textShowed = false;
        bool skippedByInput = false;
        bool actorIsSpeaking = false;
        lastTypeSoundTime = -1f;

        // Raises the event only on real changes. The Oakling actor also drives CharacterMain's
        // talking state.
        void SetActorSpeaking(bool speaking)
        {
            if (actorIsSpeaking == speaking) return;

            actorIsSpeaking = speaking;
            ActorSpeakingChanged?.Invoke(who, speaking);

            if (who == Actor.Oakling)
                Singleton<CharacterMain>.I?.SetTalking(speaking);
        }

        void ShowingFinished()
        {
            textShowed = true;
            SetActorSpeaking(false);
        }

        // The listeners are added for each call and removed in the finally block, so none build up
        // across lines.
        typewriter.onTextShowed.AddListener(ShowingFinished);
        typewriter.onCharacterVisible.AddListener(OnCharacterVisible);

        try
        {
            await AnimatePanel(show: true);

            // A dismiss during the show animation skips the typing entirely; the finally block
            // still cleans up.
            if (dismissRequested) return;

            SetActorSpeaking(true);
            ApplyCurrentInputSpriteAsset();
            typewriter.ShowText(InputPromptFormatter.Format(dialogueSourceText));

            // Loops until the typewriter reports completion. A confirm press skips to the full
            // text instead of closing.
            while (!textShowed && !dismissRequested)
            {
                if (InputS.ConsumeConfirmPressed())
                {
                    SoundManager.I.PlaySound(SoundID.UIConfirm);
                    skippedByInput = true;
                    typewriter.SkipTypewriter();
                }

                await UniTask.Yield(PlayerLoopTiming.Update, destroyCancellationToken);
            }
            if (dismissRequested) return;

            // After a skip the player must release confirm before the closing press is accepted.
            if (skippedByInput)
                await WaitForConfirmRelease();

            await WaitForConfirmPress();
            if (dismissRequested) return;


            // Waits for release so the closing press is no longer held when input is unblocked in
            // the finally block.
            await WaitForConfirmRelease();
        }
        finally
        {
            // Runs on normal close, dismiss, and cancellation from object destruction.
            SetActorSpeaking(false);

            if (typewriter != null)
            {
                typewriter.StopShowingText();
                typewriter.onTextShowed.RemoveListener(ShowingFinished);
                typewriter.onCharacterVisible.RemoveListener(OnCharacterVisible);
            }
            UIKeyboardNavigation.Close(this);

            // The nested finally still resets the panel and input if the hide animation is
            // cancelled.
            try
            {
                if (dialoguePanel != null && dialoguePanel.activeSelf)
                    await AnimatePanel(show: false);
            }
            finally
            {
                if (dialoguePanel != null)
                {
                    dialoguePanel.SetActive(false);
                    panelRect.anchoredPosition = panelPosition;
                    panelGroup.alpha = 0f;
                    panelGroup.blocksRaycasts = false;
                }

                if (dialogueText != null)
                {
                    dialogueText.text = string.Empty;
                    dialogueText.ForceMeshUpdate(ignoreActiveState: false, forceTextReparsing: false);
                }

                dialogueSourceText = null;

                // Extends the suppression window from the end of cleanup, since cleanup can
                // outlast the 0.15 s set in RequestDismiss.
                if (dismissRequested)
                    suppressDialogueUntil = Time.unscaledTime + 0.15f;

                if (playerInput != null)
                    playerInput.SetBlockInput(inputWasBlocked, stopCharacter: true);
            }
        }
    }


    private void InitializePanelAnimation()
    {
        if (panelInitialized) return;

        // The cast requires the panel to have a RectTransform; its anchored position becomes the
        // shown position.
        panelRect = (RectTransform)dialoguePanel.transform;
        panelPosition = panelRect.anchoredPosition;
        panelGroup = dialoguePanel.GetComponent<CanvasGroup>();
        if (panelGroup == null)
            panelGroup = dialoguePanel.AddComponent<CanvasGroup>();

        panelInitialized = true;
    }


    private async UniTask AnimatePanel(bool show)
    {
        float duration = show ? showDuration : hideDuration;
        // Starts from the current alpha and position, so hiding after a cut-short show continues
        // from where it stopped.
        float startAlpha = panelGroup.alpha;
        Vector2 startPosition = panelRect.anchoredPosition;
        Vector2 targetPosition = show
            ? panelPosition
            : panelPosition + new Vector2(0f, hiddenVerticalOffset);

        panelGroup.interactable = show;
        // Raycasts stay blocked while hiding too; the finally block in Say turns them off.
        panelGroup.blocksRaycasts = true;

        // Uses unscaled time so it also animates while timeScale is 0. With duration 0.22 and
        // elapsed 0.11, SmoothStep gives t = 0.5.
        for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
        {
            // Only the show animation aborts on dismiss; hiding always runs to the end.
            if (show && dismissRequested)
                return;

            float t = Mathf.SmoothStep(0f, 1f, elapsed / duration);
            panelGroup.alpha = Mathf.Lerp(startAlpha, show ? 1f : 0f, t);
            panelRect.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, t);
            await UniTask.Yield(PlayerLoopTiming.Update, destroyCancellationToken);
        }

        // Sets the exact end values, since the loop stops before t reaches 1.
        panelGroup.alpha = show ? 1f : 0f;
        panelRect.anchoredPosition = targetPosition;
    }


    /// <summary>
    /// После скипа диалога рекомендуется вызвать данную функцию для гарантии корректного состояния системы.
    /// </summary>
    public void DismissCurrent()
    {
        // Does nothing when no line is on screen.
        if (dialoguePanel == null || !dialoguePanel.activeSelf)
            return;

        RequestDismiss();
    }


    /// <summary>
    /// Звук типрайтера, не чаще раза в minTypeSoundDelay.
    /// </summary>
    private void OnCharacterVisible(CharacterData character)
    {
        // For example, with a delay of 0.07 and the last sound at 1.00, a character at 1.05 is
        // silent and one at 1.08 plays.
        if (Time.unscaledTime - lastTypeSoundTime <= minTypeSoundDelay)
            return;

        SoundManager.I.PlayDialogueSound(SoundID.DialogueType, typeSoundVolume);
        lastTypeSoundTime = Time.unscaledTime;
    }

    private void OnInputIconsChanged()
    {
        // Acts only while a line is shown, since dialogueSourceText is null between calls.
        if (string.IsNullOrEmpty(dialogueSourceText) || dialogueText == null || typewriter == null)
            return;

        ApplyCurrentInputSpriteAsset();
        // Swaps in the freshly formatted text so prompts match the current input device.
        typewriter.TextAnimator.SwapText(InputPromptFormatter.Format(dialogueSourceText));
    }


    private void ApplyCurrentInputSpriteAsset()
    {
        if (dialogueText == null || InputIconService.I == null)
            return;

        dialogueText.spriteAsset = InputIconService.I.CurrentSpriteAsset;
    }

    private async UniTask WaitForConfirmPress()
    {
        await UniTask.WaitUntil(
            () => dismissRequested || InputS.ConsumeConfirmPressed(),
            PlayerLoopTiming.Update,
            destroyCancellationToken);

        if (dismissRequested)
            return;

        SoundManager.I.PlaySound(SoundID.UIConfirm);
    }

    private async UniTask WaitForConfirmRelease()
    {
        await UniTask.WaitUntil(
            () => dismissRequested || !InputS.IsConfirmInputActive(),
            PlayerLoopTiming.Update,
            destroyCancellationToken);
    }

    private void RequestDismiss()
    {
        dismissRequested = true;
        // Suppression starts here as well, so a Say started before the current one finishes
        // cleanup is swallowed.
        suppressDialogueUntil = Time.unscaledTime + 0.15f;
        UIKeyboardNavigation.Close(this);
    }
    /// <summary>
    /// От чьего лица, имени и аватара текст.
    /// </summary>
    private void SetActor(Actor actor)
    {
        // An actor not listed keeps the name and avatar from the previous line.
        switch (actor)
        {
            case Actor.Oakling:
                actorName.text = "Малодуб";
                avatar.sprite = oaklingAvatar;
                break;

            case Actor.Longbeard:
                actorName.text = "Бродач";
                avatar.sprite = longbeardAvatar;
                break;

            case Actor.Horse:
                actorName.text = "Конь";
                avatar.sprite = horseAvatar;
                break;

            case Actor.Lumberjack:
                actorName.text = "Лесоруб";
                avatar.sprite = lumberjackAvatar;
                break;

            case Actor.Knight:
                actorName.text = "Рыцарь";
                avatar.sprite = knightAvatar;
                break;

            case Actor.Horse1:
                actorName.text = "Лошадь";
                avatar.sprite = horse1Avatar;
                break;

            case Actor.Peasant:
                actorName.text = "Кривозубый крестьянин";
                avatar.sprite = peasantAvatar;
                break;
        }
    }
}
