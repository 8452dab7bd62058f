using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Full-screen black overlay for scene transitions. Fades run on unscaled time, so they also play
/// while the game is paused.
/// </summary>
public class UIFade : Singleton<UIFade>
{
    [SerializeField] private CanvasGroup overlay;
    /// <summary>
    /// The level opens on a black screen; its first cutscene fades it in.
    /// </summary>
    [SerializeField] private bool startBlack = true;

    /// <summary>
    /// Bumped by every fade; an older fade that sees a newer one stops where it is.
    /// </summary>
    private int fadeVersion;

    protected override void Awake()
    {
        base.Awake();

        // A duplicate that base.Awake is destroying leaves its overlay alone.
        if (I != this)
            return;

        SetAlpha(startBlack ? 1f : 0f);
    }

    public UniTask FadeToBlack(float duration) => FadeTo(1f, duration);

    public UniTask FadeFromBlack(float duration) => FadeTo(0f, duration);

    /// <summary>
    /// Tweens the overlay from its current alpha, so fading to a state it is already in is
    /// instant. Throws OperationCanceledException if the overlay is destroyed meanwhile.
    /// </summary>
    private async UniTask FadeTo(float target, float duration)
    {
        int version = ++fadeVersion;
        float start = overlay.alpha;
        // Clicks are blocked for the whole fade, also when fading in.
        overlay.blocksRaycasts = true;

        if (start != target)
        {
            for (float elapsed = 0f; elapsed < duration; elapsed += Time.unscaledDeltaTime)
            {
                overlay.alpha = Mathf.Lerp(start, target, elapsed / duration);
                await UniTask.Yield(PlayerLoopTiming.Update, destroyCancellationToken);

                if (version != fadeVersion)
                    return;
            }
        }

        SetAlpha(target);
    }

    private void SetAlpha(float alpha)
    {
        overlay.alpha = alpha;
        overlay.blocksRaycasts = alpha > 0f;
    }
}
