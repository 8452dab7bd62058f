using System.Threading;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;

/// <summary>
/// Scripted control of the player for cutscenes: walk or climb to a point, jump, turn, stop.
/// A new action or Stop ends the one running.
/// </summary>
public class CharacterActions : Singleton<CharacterActions>
{
    [SerializeField] private CharacterMain character;
    [SerializeField] private PlayerLantern lantern;
    [SerializeField] private Rigidbody2D body;

    private CancellationTokenSource actionCancellation;

    protected override void Awake()
    {
        base.Awake();

        if (character == null)
            character = GetComponent<CharacterMain>();

        if (lantern == null)
            lantern = GetComponent<PlayerLantern>();

        if (body == null)
            body = GetComponent<Rigidbody2D>();
    }

    /// <summary>
    /// Walks toward the target's x with the given move input (0..1) until within tolerance.
    /// </summary>
    public async UniTask MoveTo(Transform target, float speed, float tolerance)
    {
        CancellationToken token = BeginAction();
        while (true)
        {
            float offset = target.position.x - transform.position.x;
            if (Mathf.Abs(offset) <= tolerance)
                break;

            character.SetMove(Mathf.Sign(offset) * Mathf.Clamp01(speed));
            await UniTask.Yield(PlayerLoopTiming.Update, token);
        }

        character.SetMove(0f);
    }

    /// <summary>
    /// Climbs the ladder at the player toward the target's y with the given climb input (0..1).
    /// </summary>
    public async UniTask ClimbTo(Transform target, float speed, float tolerance)
    {
        CancellationToken token = BeginAction();
        character.TryStartClimbing();
        while (true)
        {
            float offset = target.position.y - transform.position.y;
            if (Mathf.Abs(offset) <= tolerance)
                break;

            character.SetClimb(Mathf.Sign(offset) * Mathf.Clamp01(speed));
            await UniTask.Yield(PlayerLoopTiming.Update, token);
        }

        character.SetClimb(0f);
    }

    /// <summary>
    /// Jumps to the given height (none at zero) and waits for the duration.
    /// </summary>
    public async UniTask Jump(float height, float duration)
    {
        CancellationToken token = BeginAction();
        if (height > 0f)
        {
            float gravity = Mathf.Abs(Physics2D.gravity.y * body.gravityScale);
            body.linearVelocityY = Mathf.Sqrt(2f * gravity * height);
        }

        await UniTask.Delay((int)(duration * 1000f), false, PlayerLoopTiming.Update, token);
    }

    public void Stop()
    {
        actionCancellation?.Cancel();
        actionCancellation = null;
        character.Stop();
    }

    public void TurnRight()
    {
        character.SetFacing(1f);
    }

    public void GiveLantern()
    {
        lantern.GiveLantern();
    }

    private CancellationToken BeginAction()
    {
        actionCancellation?.Cancel();
        actionCancellation = CancellationTokenSource.CreateLinkedTokenSource(destroyCancellationToken);
        return actionCancellation.Token;
    }
}
