/*
 * Controls an SOS button that rescues the player from the mine. It is hidden until Show, and
 * clicking it opens a confirmation window, but only in the Mine area and only when no rescue is
 * running. Opening the window saves the current input-block state and then blocks input. Closing
 * or hiding restores that saved state rather than unblocking outright. Confirming runs an async
 * Rescue: it fades to black, asks GameModeController to rescue to rescuePoint, fades back and
 * plays dialogue. Its finally block clears the rescue flag, restores input and, if still in the
 * Mine, fades in and shows the button again.
 */
using System;
using Core.Foundation;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Локальное UI спасения игрока в шахте.
/// Кнопка открывает подтверждение, подтверждение выполняет спасение.
/// </summary>
public sealed class MineRescueUI : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private GameObject sosButtonRoot;
    [SerializeField] private Button sosButton;
    [SerializeField] private GameObject confirmationWindow;
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button cancelButton;

    [Header("Rescue")]
    [SerializeField] private Transform rescuePoint;
    [SerializeField, Min(0f)] private float fadeDuration = 0.8f;

    /// <summary>
    /// The block state found before this UI blocked input. It is valid only while
    /// inputBlockCaptured is true.
    /// </summary>
    private bool inputWasBlocked;
    /// <summary>
    /// Marks that inputWasBlocked holds a saved value. It keeps a second capture from overwriting
    /// the saved value with this UI's own block.
    /// </summary>
    private bool inputBlockCaptured;
    /// <summary>
    /// While true, cancel, Hide and reopening are refused or deferred, so the finally block in
    /// Rescue is the one that restores input.
    /// </summary>
    private bool rescueInProgress;
    private void Awake()
    {
        sosButton.onClick.AddListener(TryOpenConfirmation);
        confirmButton.onClick.AddListener(ConfirmRescue);
        cancelButton.onClick.AddListener(CloseConfirmation);
        confirmationWindow.SetActive(false);
        sosButtonRoot.SetActive(false);
    }

    private void OnDestroy()
    {
        if (sosButton != null)
        {
            sosButton.onClick.RemoveListener(TryOpenConfirmation);
        }

        if (confirmButton != null)
        {
            confirmButton.onClick.RemoveListener(ConfirmRescue);
        }

        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveListener(CloseConfirmation);
        }

        // Closing navigation and restoring input here means a destroyed window does not leave the
        // player blocked.
        UIKeyboardNavigation.Close(this);
        RestoreInputState();
    }

    public void Show()
    {
        sosButtonRoot.SetActive(true);
    }

    public void Hide()
    {
        sosButtonRoot.SetActive(false);
        confirmationWindow.SetActive(false);
        UIKeyboardNavigation.Close(this);
        // During a rescue, input is left blocked. The finally block in Rescue restores it once the
        // rescue ends.
        if (!rescueInProgress)
        {
            RestoreInputState();
        }
    }

    public void TryOpenConfirmation()
    {
        // Opening is refused during a rescue or outside the Mine area state.
        if (rescueInProgress || SingletonMono<GameModeController>.I.Area.State != AreaMode.Mine)
        {
            return;
        }

        CaptureAndBlockInput();
        confirmationWindow.SetActive(true);
        // cancelButton is passed as an argument alongside CloseConfirmation.
        UIKeyboardNavigation.Open(this, confirmationWindow, CloseConfirmation, cancelButton);
    }

    private void CloseConfirmation()
    {
        if (rescueInProgress)
        {
            return;
        }

        UIKeyboardNavigation.Close(this);
        confirmationWindow.SetActive(false);
        RestoreInputState();
    }

    private void ConfirmRescue()
    {
        if (rescueInProgress)
        {
            return;
        }

        SoundManager.I?.PlaySound(SoundID.UIConfirm);
        // The task is fire-and-forget. rescueInProgress, set first thing in Rescue, is what keeps
        // a second confirm from starting another.
        Rescue().Forget();
    }

    private async UniTaskVoid Rescue()
    {
        // Set before any await, so clicks during the fade are rejected by every guard that checks
        // it.
        rescueInProgress = true;
        UIKeyboardNavigation.Close(this);
        confirmationWindow.SetActive(false);

        try
        {
            if (UIFade.I != null)
            {
                await UIFade.I.FadeToBlack(fadeDuration);
            }

            // A missing GameModeController counts as a failed rescue.
            bool rescued = SingletonMono<GameModeController>.I != null &&
                           SingletonMono<GameModeController>.I.RescueFromMine(rescuePoint);

            CharacterActions.I.TurnRight();

            if (rescued)
            {
                if (UIFade.I != null)
                {
                    await UIFade.I.FadeFromBlack(fadeDuration);
                }
                if (DialogueService.I != null)
                {
                    await DialogueService.I.Say(Actor.Longbeard, "<shake>Малодуб!</shake> Это последний раз, когда я вытаскиваю тебя из шахты.");
                    await DialogueService.I.Say(Actor.Oakling, "Ты это и в прошлый раз говорил?");
                    await DialogueService.I.Say(Actor.Longbeard, "В прошлый раз был последний предупредительный. Этот — последний окончательный.");
                    await DialogueService.I.Say(Actor.Oakling, "А следующий?");
                    await DialogueService.I.Say(Actor.Longbeard, "Следующий вычту из зарплаты. Если к тому времени заведём зарплату.");
                }
            }
            else
            {
                // Leaving here still runs the finally block, which restores input and may fade
                // back in.
                return;
            }
        }
        finally
        {
            // The flag is cleared before RestoreInputState, since Hide and CloseConfirmation skip
            // restoring while it is set.
            rescueInProgress = false;
            RestoreInputState();

            // The button returns only when the area is still the Mine after the rescue and a fader
            // exists.
            if (UIFade.I != null && SingletonMono<GameModeController>.I != null && SingletonMono<GameModeController>.I.Area.State == AreaMode.Mine)
            {
                await UIFade.I.FadeFromBlack(fadeDuration);
                sosButtonRoot.SetActive(true);
            }
        }
    }

    private void CaptureAndBlockInput()
    {
        // Skips when a block is already captured, or when there is no controller to query.
        if (inputBlockCaptured || PlayerInputController.I == null)
        {
            return;
        }

        // For example, if another system already blocked input, this saves true, and the later
        // restore keeps input blocked.
        inputWasBlocked = PlayerInputController.I.IsInputBlocked;
        inputBlockCaptured = true;
        CharacterActions.I?.Stop();
        PlayerInputController.I.SetBlockInput(true);
    }

    private void RestoreInputState()
    {
        // Does nothing unless a block was captured, so repeated calls are harmless.
        if (!inputBlockCaptured)
        {
            return;
        }

        if (PlayerInputController.I != null)
        {
            PlayerInputController.I.SetBlockInput(inputWasBlocked);
        }

        // The saved state is dropped even when no controller remains to apply it.
        inputBlockCaptured = false;
    }

}
