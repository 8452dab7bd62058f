/*
 * Walks a customer toward a fixed point or a moving Transform at constant speed, one frame at a
 * time. While moving it shows the view, plays the move animation, flips sprites toward the
 * horizontal direction, and bobs and tilts the view in a procedural step cycle. Footsteps play
 * only on the surface area. Only one move may run at a time, and every exit resets the pose and
 * returns to idle. Awake stores the home position and the base pose that the move code depends on.
 */
using System;
using System.Threading;

using Core.Foundation;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;

using UnityEngine;


using GamePlay;

/// <summary>
/// Передвигает покупателя в точку на карте, проигрывает ему анимацию движения.
/// </summary>
[DisallowMultipleComponent]
public sealed class CustomerMover : MonoBehaviour
{
    [Header("View")]
    [SerializeField] private GameObject view;
    /// <summary>
    /// The transform that bobs and tilts; it defaults to the view's own transform.
    /// </summary>
    [SerializeField] private Transform animatedView;
    [SerializeField] private Animator animator;
    [SerializeField] private bool hideViewOnAwake = true;
    [SerializeField] private SoundID footstep;

    [Header("Movement")]
    [SerializeField, Min(0.01f)] private float speed = 1f;
    /// <summary>
    /// The arrival radius; it is compared squared against the squared distance to the target.
    /// </summary>
    [SerializeField, Min(0f)] private float stopDistance = 0.01f;

    [Header("Procedural Walk")]
    [SerializeField, Min(0f)] private float stepHeight = 0.04f;
    [SerializeField, Min(0f)] private float stepAngle = 4f;
    /// <summary>
    /// One full sine cycle of the walk takes 1/stepsPerUnit world units, and each cycle has two
    /// footfalls.
    /// </summary>
    [SerializeField, Min(0.01f)] private float stepsPerUnit = 3f;
    [SerializeField] private bool artworkFacesRight = true;

    private Vector3 _homePosition;
    private Vector3 _viewLocalPosition;
    private Quaternion _viewLocalRotation;
    private SpriteRenderer[] _spriteRenderers;
    /// <summary>
    /// Authored flipX per renderer, so facing is XORed onto it instead of overwriting sprites that
    /// start flipped.
    /// </summary>
    private bool[] _initialFlipX;
    private float _stepPhase;
    private int _lastStepIndex;

    public bool IsMoving { get; private set; }

    private static readonly int IdleAnimationState = Animator.StringToHash("Base Layer.HorseIdle");
    private static readonly int MoveAnimationState = Animator.StringToHash("Base Layer.Move");


    private void Awake()
    {
        // Falls back to the first child as the view when none is assigned.
        if (view == null && transform.childCount > 0)
            view = transform.GetChild(0).gameObject;

        if (animatedView == null && view != null)
            animatedView = view.transform;

        if (animator == null && view != null)
            animator = view.GetComponentInChildren<Animator>(true);

        // The position at Awake is where ReturnHome walks back to.
        _homePosition = transform.position;
        CacheViewPose();
        CacheSpriteDirections();

        // The customer stays invisible until its first move shows the view.
        if (hideViewOnAwake && view != null)
            view.SetActive(false);
    }

    /// <summary>
    /// Пустой объект нужен там где точка остановки определяется в сцене. 
    /// </summary>
    public UniTask MoveTo(Transform destination)
    {
        if (destination == null)
            throw new ArgumentNullException(nameof(destination));

        // The default Vector3 is ignored because the target is read from the Transform each frame.
        return MoveWithoutResult(destination, default, followsTransform: true);
    }

    public UniTask MoveTo(Vector3 destination)
    {
        return MoveWithoutResult(null, destination, followsTransform: false);
    }

    /// <summary>
    /// The cancellable overloads return true on arrival and false when the token is cancelled.
    /// </summary>
    public UniTask<bool> MoveTo(Transform destination, CancellationToken cancellationToken)
    {
        if (destination == null)
            throw new ArgumentNullException(nameof(destination));

        return Move(destination, default, followsTransform: true, cancellationToken);
    }

    public UniTask<bool> MoveTo(Vector3 destination, CancellationToken cancellationToken)
    {
        return Move(null, destination, followsTransform: false, cancellationToken);
    }

    /// <summary>
    /// Покупатель возвращается на место своего появления.
    /// </summary>
    public async UniTask ReturnHome()
    {
        await MoveWithoutResult(null, _homePosition, followsTransform: false);

        // Hides the customer once it reaches home.
        if (view != null)
            view.SetActive(false);
    }

    private async UniTask MoveWithoutResult(Transform destination, Vector3 fixedPosition, bool followsTransform)
    {
        await Move(destination, fixedPosition, followsTransform, CancellationToken.None);
    }

    private async UniTask<bool> Move(Transform destination, Vector3 fixedPosition, bool followsTransform, CancellationToken cancellationToken)
    {
        // Throws when a move is already running instead of queueing it, so callers must await the
        // previous move.
        if (IsMoving)
            throw new InvalidOperationException($"{name} is already moving.");

        if (view != null)
            view.SetActive(true);

        IsMoving = true;
        // Each move restarts the step cycle, so the first footstep comes after half a cycle.
        _stepPhase = 0f;
        _lastStepIndex = 0;
        PlayAnimation(MoveAnimationState);

        try
        {
            while (true)
            {
                // Cancellation is checked once per frame before moving. Destroying the object
                // instead cancels the Yield below through destroyCancellationToken.
                if (cancellationToken.IsCancellationRequested)
                    return false;

                // The Transform's position is read every frame, so a moving target is followed.
                Vector3 targetPosition = followsTransform
                    ? destination.position
                    : fixedPosition;
                // Keeps the current z, so only x and y change and the draw depth is kept.
                targetPosition.z = transform.position.z;

                Vector3 delta = targetPosition - transform.position;
                if (delta.sqrMagnitude <= stopDistance * stopDistance)
                {
                    // Snaps exactly onto the target once it is inside stopDistance.
                    transform.position = targetPosition;
                    return true;
                }

                SetFacing(delta.x);

                Vector3 startPosition = transform.position;
                // MoveTowards never overshoots. For example, speed 1 at deltaTime 0.02 moves at
                // most 0.02 units.
                transform.position = Vector3.MoveTowards(
                    startPosition,
                    targetPosition,
                    speed * Time.deltaTime);
                // The step animation uses the distance actually moved, so the final short step to
                // the target advances the cycle less.
                float movedDistance = Vector3.Distance(startPosition, transform.position);
                AnimateStep(movedDistance);

                await UniTask.Yield(PlayerLoopTiming.Update, destroyCancellationToken);
            }
        }
        finally
        {
            // Runs on arrival, cancellation or exception, so the idle pose and IsMoving are always
            // restored.
            PlayAnimation(IdleAnimationState);
            ResetViewPose();
            IsMoving = false;
        }
    }

    private void CacheViewPose()
    {
        if (animatedView == null)
            return;

        _viewLocalPosition = animatedView.localPosition;
        _viewLocalRotation = animatedView.localRotation;
    }

    private void CacheSpriteDirections()
    {
        if (view == null)
        {
            _spriteRenderers = Array.Empty<SpriteRenderer>();
            _initialFlipX = Array.Empty<bool>();
            return;
        }

        _spriteRenderers = view.GetComponentsInChildren<SpriteRenderer>(true);
        _initialFlipX = new bool[_spriteRenderers.Length];
        for (int i = 0; i < _spriteRenderers.Length; i++)
            _initialFlipX[i] = _spriteRenderers[i].flipX;
    }

    private void SetFacing(float direction)
    {
        // A zero horizontal delta, as in purely vertical movement, keeps the current facing.
        if (Mathf.Approximately(direction, 0f))
            return;

        // For example, with artworkFacesRight true and moving left, (false) != true gives true, so
        // sprites flip.
        bool shouldFlip = (direction > 0f) != artworkFacesRight;
        for (int i = 0; i < _spriteRenderers.Length; i++)
            _spriteRenderers[i].flipX = _initialFlipX[i] ^ shouldFlip;
    }

    private void AnimateStep(float movedDistance)
    {
        if (animatedView == null)
            return;

        // Advances 2π·stepsPerUnit radians per unit moved. With stepsPerUnit 3, moving 0.02 adds
        // about 0.377.
        _stepPhase += movedDistance * stepsPerUnit * Mathf.PI * 2f;
        float step = Mathf.Sin(_stepPhase);
        // The absolute sine lifts the view twice per cycle, while the signed sine tilts it one way
        // and then the other.
        animatedView.localPosition = _viewLocalPosition + Vector3.up * (Mathf.Abs(step) * stepHeight);
        animatedView.localRotation = _viewLocalRotation * Quaternion.Euler(0f, 0f, step * stepAngle);

        // The index rises each time the phase passes a multiple of π, when the bob touches down.
        // Phase 3.2 gives index 1, above the starting 0, so a step fires.
        int stepIndex = Mathf.FloorToInt(_stepPhase / Mathf.PI);
        if (stepIndex > _lastStepIndex)
        {
            _lastStepIndex = stepIndex;
            // Footstep sounds play only while the game mode's area state is Surface.
            if (SingletonMono<GameModeController>.I.Area.State == AreaMode.Surface)
                PlayFootstep();
        }
    }

    private void PlayFootstep()
    {
        SoundManager.I.PlaySound(footstep, 0.4f);
    }

    private void ResetViewPose()
    {
        if (animatedView == null)
            return;

        animatedView.localPosition = _viewLocalPosition;
        animatedView.localRotation = _viewLocalRotation;
    }

    private void PlayAnimation(int stateHash)
    {
        if (animator == null || animator.runtimeAnimatorController == null)
            return;

        // Restarts the state from its beginning on layer 0 each time it is called.
        animator.Play(stateHash, layer: 0, normalizedTime: 0f);
    }
}
