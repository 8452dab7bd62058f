using Cysharp.Threading.Tasks;
using UnityEngine;

/// <summary>
/// A scripted scene (a customer's order, a story task). Play runs it once: IsPlaying while it
/// runs, IsFinished after, however it ended. A story task plays by itself in a new game, once the
/// task before it has finished.
/// </summary>
public abstract class AbstractCutscene : MonoBehaviour
{
    [SerializeField] private bool playInNewGame;
    [SerializeField] private AbstractCutscene previous;

    public bool IsPlaying { get; private set; }
    public bool IsFinished { get; private set; }

    public async UniTask Play()
    {
        if (IsPlaying || IsFinished)
            return;

        IsPlaying = true;
        try
        {
            await PlayCutscene();
        }
        finally
        {
            IsPlaying = false;
            IsFinished = true;
        }
    }

    protected abstract UniTask PlayCutscene();

    private void Start()
    {
        if (playInNewGame)
            PlayAfterPrevious().Forget();
    }

    private async UniTaskVoid PlayAfterPrevious()
    {
        if (previous != null)
            await UniTask.WaitUntil(() => previous.IsFinished, PlayerLoopTiming.Update, destroyCancellationToken);

        await Play();
    }

    protected static bool IsTouchingAny(Collider2D[] colliders, Collider2D other)
    {
        foreach (Collider2D collider in colliders)
        {
            if (collider != null && collider.enabled && collider.bounds.Intersects(other.bounds))
                return true;
        }

        return false;
    }
}
