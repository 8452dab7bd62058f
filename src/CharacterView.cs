/*
 * Drives a Spine character's animations, sounds and particles from movement state pushed in
 * through SetState. SetState filters the grounded flag, sets facing and area, fires landing or
 * jump feedback, then picks a looping stable animation unless a one-shot mining, landing or
 * idle-variation animation holds track 0. PlayMining starts a strike whose impact callback runs on
 * a Spine hit or miss event, or on completion if neither fired, and blocks movement and new
 * strikes by time. Tile events from DiggingEvents play break particles, the requested ones through
 * a pool of clones that LateUpdate deactivates once they finish.
 */
using Core.Foundation;
using Core.Infrastructure.Foundation;
using Spine;
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

[DisallowMultipleComponent]
public class CharacterView : MonoBehaviour
{
    /// <summary>
    /// These names are compared by exact string with the Spine event data names in OnSpineEvent.
    /// </summary>
    private const string ClimbAnimation = "Climb_ladder";
    private const string FootstepEvent = "Footstep";
    private const string ClimbStepEvent = "ClimbStep";
    private const string LandEvent = "Land";
    private const string PickaxeHitEvent = "PickaxeHit";
    private const string PickaxeMissEvent = "PickaxeMiss";
    /// <summary>
    /// In world units. If the character leaves the ground at y = 5.0 without jumping, the fall
    /// animation starts only once y drops below 4.8.
    /// </summary>
    private const float MinimumFallAnimationDistance = 0.2f;

    [Header("Spine")]
    [SerializeField]
    private SkeletonAnimation skeletonAnimation;
    [Min(0f)]
    [SerializeField]
    private float mixDuration = 0.12f;

    [Header("Mining movement")]
    [Min(0f)]
    [SerializeField]
    private float postMiningLocomotionMixDuration = 0.04f;
    [Tooltip("Процент анимации удара, после которого снова разрешено движение.")]
    [Range(0f, 100f)]
    [SerializeField]
    private float miningMovementUnlockPercent = 85f;
    [Tooltip("Задержка перед следующим ударом после попадания по неразрушаемому блоку.")]
    [Min(0f)]
    [SerializeField]
    private float blockedHitRecoveryDuration = 0.35f;
    [Min(0.01f)]
    [SerializeField]
    private float movementTileSize = 1f;
    [Min(0.01f)]
    [SerializeField]
    private float walkDistanceInTiles = 0.5f;
    [Min(0.01f)]
    [SerializeField]
    private float runDistanceInTiles = 1f;

    [Header("Climbing")]
    [Min(0f)]
    [SerializeField]
    private float climbAnimationSpeed = 1.5f;
    [Min(0f)]
    [SerializeField]
    private float climbSideAnimationSpeed = 0.3f;

    [Header("Feedback")]
    [SerializeField]
    private ParticleSystem jumpStartDust;
    [SerializeField]
    private ParticleSystem landingDust;
    [SerializeField]
    private ParticleSystem walkDust;
    [SerializeField]
    private ParticleSystem runDust;
    [SerializeField]
    private ParticleSystem pickaxeGroundHitParticles;
    [SerializeField]
    private ParticleSystem tileDestroyedParticles;

    [Header("Jump")]
    [Min(0.01f)]
    [SerializeField]
    private float landingAnimationSpeed = 1.5f;
    /// <summary>
    /// Clamped to at least 1 when the pool is built; when every clone is still alive, the one at
    /// the cursor is restarted.
    /// </summary>
    [Min(1)]
    [SerializeField]
    private int tileDestroyedParticlePoolSize = 16;

    /// <summary>
    /// What PlayAnimation last set on track 0; callbacks from any other entry are ignored by
    /// comparing against currentEntry.
    /// </summary>
    private string currentAnimation;
    private TrackEntry currentEntry;
    /// <summary>
    /// Strike state set by PlayMining, read by ApplyMiningImpact and OnSpineEvent, and cleared by
    /// FinishMining.
    /// </summary>
    private Action miningImpact;
    private bool miningImpactApplied;
    private bool miningWillHit;
    private bool miningHitIsInvulnerable;
    private bool isMining;
    private bool isLanding;
    private bool isTalking;
    private bool isClimbing;
    private bool isRunning;
    private bool isGrounded;
    /// <summary>
    /// Airborne latch used by ResolveAnimationGrounded to tell a real fall from a small drop.
    /// </summary>
    private bool fallAnimationPending;
    private bool airborneAnimationStarted;
    private bool groundStateInitialized;
    /// <summary>
    /// True while a one-shot idle_02 or idle_03 plays; SetState leaves it running while idle is
    /// still allowed.
    /// </summary>
    private bool idleVariationPlaying;
    private float moveDirection;
    private float climbDirection;
    private float horizontalVelocity;
    private float verticalVelocity;
    private float fallAnimationStartY;
    /// <summary>
    /// Values in Time.time seconds.
    /// </summary>
    private float movementLockedUntilTime;
    private float miningAnimationEndsAtTime;
    private float miningLockedUntilTime;
    private Vector2 miningDirection = Vector2.left;
    private AreaMode areaMode = AreaMode.Surface;
    private Transform tileDestroyedParticlePoolRoot;
    private readonly List<ParticleSystem> tileDestroyedParticlePool = new List<ParticleSystem>();
    /// <summary>
    /// Round-robin cursor into the pool; the active count lets LateUpdate skip its scan when
    /// nothing is playing.
    /// </summary>
    private int nextTileDestroyedParticle;
    private int activeTileDestroyedParticles;

    public bool IsMining => isMining;
    public bool CanMove => Time.time >= movementLockedUntilTime;

    /// <summary>
    /// Initializing in Awake gives OnEnable, which Unity calls afterwards, a ready AnimationState
    /// to subscribe to. On failure the component is turned off so its callbacks do not touch a
    /// missing skeleton.
    /// </summary>
    private void Awake()
    {
        if (skeletonAnimation == null)
            skeletonAnimation = GetComponentInChildren<SkeletonAnimation>(true);

        if (skeletonAnimation == null)
        {
            Debug.LogError("CharacterView requires a SkeletonAnimation.", this);
            enabled = false;
            return;
        }

        skeletonAnimation.Initialize(false, false);
        if (!skeletonAnimation.valid)
        {
            Debug.LogError("CharacterView could not initialize its Spine skeleton.", this);
            enabled = false;
            return;
        }

        // Starts track 0 from the default field values before the first SetState call.
        RefreshStableAnimation(true);
        InitializeTileDestroyedParticlePool();
    }

    /// <summary>
    /// Digging events are subscribed even without a valid skeleton; Spine callbacks only when it is
    /// valid.
    /// </summary>
    private void OnEnable()
    {
        DiggingEvents.TileDestroyed += OnTileDestroyed;
        DiggingEvents.TileDestructionParticlesRequested += OnTileDestructionParticlesRequested;

        if (skeletonAnimation == null || !skeletonAnimation.valid)
            return;

        skeletonAnimation.AnimationState.Event += OnSpineEvent;
        skeletonAnimation.AnimationState.Complete += OnAnimationComplete;
    }

    public void SetState(
        float horizontal,
        float vertical,
        Vector2 facingDirection,
        Vector2 miningDirection,
        bool grounded,
        bool climbing,
        bool jumped,
        bool running,
        float velocityX,
        float velocityY
    )
    {
        // Kept from the previous call so the landing and jump checks below can compare against it.
        var wasClimbing = isClimbing;
        grounded = ResolveAnimationGrounded(grounded, climbing, jumped, velocityY);

        moveDirection = Mathf.Clamp(horizontal, -1f, 1f);
        climbDirection = Mathf.Clamp(vertical, -1f, 1f);
        this.miningDirection = miningDirection;
        horizontalVelocity = velocityX;
        verticalVelocity = velocityY;
        isClimbing = climbing;
        isRunning = running;
        SetFacing(facingDirection.x, climbing);

        // A change of area forces a restart of the stable animation and drops any idle variation.
        var currentAreaMode = GetAreaMode();
        var changedArea = currentAreaMode != areaMode;
        areaMode = currentAreaMode;
        // groundStateInitialized stops the first call from counting as a landing; moves onto or
        // off a ladder give neither landing nor jump feedback. Jump feedback needs upward speed
        // above 0.05 when leaving ground or a ladder.
        if (groundStateInitialized && !isGrounded && grounded && !wasClimbing && !climbing)
            PlayLanding();
        else if (groundStateInitialized && (isGrounded || wasClimbing) && !grounded && !climbing && velocityY > 0.05f)
            PlayJumpFeedback();
        isGrounded = grounded;
        groundStateInitialized = true;

        if (changedArea)
            CancelIdleVariation();

        // Once the strike has applied its impact and the movement lock has passed, horizontal
        // input on the ground cuts the strike short. With an 85 percent unlock, pressing a
        // direction in the last 15 percent ends mining and switches to walk.
        var movingDuringMining = isMining
            && miningImpactApplied
            && CanMove
            && grounded
            && !climbing
            && Mathf.Abs(moveDirection) > 0.01f;

        // Otherwise the strike keeps track 0 until OnAnimationComplete ends it.
        if (isMining && !movingDuringMining)
            return;

        if (movingDuringMining)
            FinishMining();

        if (isLanding)
            return;

        // An idle variation runs to completion while idle is still allowed.
        if (idleVariationPlaying && CanPlayIdle())
            return;

        RefreshStableAnimation(changedArea || movingDuringMining);

        // Set after the refresh so the blend from the strike pose into locomotion uses the shorter
        // mix.
        if (movingDuringMining && currentEntry != null)
            currentEntry.MixDuration = postMiningLocomotionMixDuration;
    }

    /// <summary>
    /// Returns the grounded flag the animation should use. Climbing resets the latch and passes the
    /// raw flag through, and a jump latches airborne at once. While latched, it stays airborne
    /// until physics reports grounded with upward speed at most 0.05, so a takeoff frame still
    /// touching ground is not a landing. Walking off an edge records the start height: from y =
    /// 3.0, y = 2.9 still returns true, and y = 2.79 returns false and latches.
    /// </summary>
    private bool ResolveAnimationGrounded(bool grounded, bool climbing, bool jumped, float velocityY)
    {
        if (climbing)
        {
            ResetAirborneAnimationState();
            return grounded;
        }

        if (jumped)
        {
            fallAnimationPending = false;
            airborneAnimationStarted = true;
            return false;
        }

        if (airborneAnimationStarted)
        {
            if (!grounded || velocityY > 0.05f)
                return false;

            ResetAirborneAnimationState();
            return true;
        }

        if (grounded)
        {
            ResetAirborneAnimationState();
            return true;
        }

        if (!fallAnimationPending)
        {
            fallAnimationPending = true;
            fallAnimationStartY = transform.position.y;
        }

        if (fallAnimationStartY - transform.position.y < MinimumFallAnimationDistance)
            return true;

        fallAnimationPending = false;
        airborneAnimationStarted = true;
        return false;
    }

    /// <summary>
    /// Also moves the fall baseline to the current height so the next drop is measured from here.
    /// </summary>
    private void ResetAirborneAnimationState()
    {
        fallAnimationPending = false;
        airborneAnimationStarted = false;
        fallAnimationStartY = transform.position.y;
    }

    /// <summary>
    /// Returns false and changes nothing while already mining, before miningLockedUntilTime, for a
    /// zero direction, when aiming down on a ladder, or when the animation is missing. For a
    /// direction (0.3, 0.9), normalized y is about 0.95, so the name is Mine_bit_up. A strike that
    /// will not hit tries Mine_bit_up_miss first; down strikes skip the miss lookup.
    /// </summary>
    public bool PlayMining(Vector2 direction, Vector2 facingDirection, bool willHit, bool hitIsInvulnerable, Action onImpact, bool climbing = false)
    {
        if (isMining || Time.time < miningLockedUntilTime || direction.sqrMagnitude <= Mathf.Epsilon)
            return false;

        direction.Normalize();
        if (climbing && direction.y < 0f)
            return false;

        // A strike with a clear horizontal part faces that way; a straight up or down strike keeps
        // the given facing.
        if (Mathf.Abs(direction.x) > 0.01f)
            SetFacing(direction.x, climbing);
        else
            SetFacing(facingDirection.x, climbing);

        var directionName = direction.y > 0.5f
            ? "bit_up"
            : direction.y < -0.5f
                ? "bit_down"
                : "bit_side";

        var prefix = climbing ? "Climb" : "Mine";
        var animationName = $"{prefix}_{directionName}";

        if (!climbing && !willHit && directionName != "bit_down")
        {
            var missAnimationName = $"{animationName}_miss";
            if (HasAnimation(missAnimationName))
                animationName = missAnimationName;
        }
        if (!HasAnimation(animationName))
            return false;

        CancelIdleVariation();
        isLanding = false;
        isMining = true;
        miningWillHit = willHit;
        miningHitIsInvulnerable = hitIsInvulnerable;
        // The callback is kept only for hits, so a miss runs no impact.
        miningImpact = willHit ? onImpact : null;
        miningImpactApplied = false;
        // Forced so that repeating the same strike name restarts it.
        var entry = PlayAnimation(animationName, false, true);
        miningAnimationEndsAtTime = Time.time;
        if (entry != null)
        {
            // The time scale is floored at 0.01 to avoid dividing by zero; a 0.6 s animation at
            // time scale 2 ends 0.3 s after the start.
            var duration = entry.Animation.Duration / Mathf.Max(entry.TimeScale, 0.01f);
            miningAnimationEndsAtTime += duration;
            movementLockedUntilTime = Time.time + duration * (miningMovementUnlockPercent * 0.01f);
        }

        return true;
    }

    /// <summary>
    /// Repeated values do nothing. During mining or landing the refresh waits, since their
    /// completion refreshes anyway.
    /// </summary>
    public void SetTalking(bool value)
    {
        if (isTalking == value)
            return;

        isTalking = value;
        if (value)
            CancelIdleVariation();

        if (!isMining && !isLanding)
            RefreshStableAnimation(true);
    }

    /// <summary>
    /// Priority order is climbing, airborne, talking on the surface, locomotion, looking up or down
    /// in the mine, then idle_01. Without force, an unchanged name keeps the running entry, so
    /// per-frame calls only adjust its time scale.
    /// </summary>
    private void RefreshStableAnimation(bool force = false)
    {
        if (isClimbing)
        {
            if (Mathf.Abs(climbDirection) <= 0.01f && Mathf.Abs(horizontalVelocity) <= 0.01f)
            {
                PlayAnimation("Climb_idle", true, force);
                CancelIdleVariation();
                return;
            }

            var entry = PlayAnimation(ClimbAnimation, true, force);
            if (entry != null)
            {
                // Vertical input is floored at 0.35 before scaling: input 0.2 with
                // climbAnimationSpeed 1.5 gives 0.525. Sideways-only ladder movement uses
                // climbSideAnimationSpeed.
                var verticalSpeed = Mathf.Abs(climbDirection);
                if (verticalSpeed > 0.01f)
                    entry.TimeScale = Mathf.Max(0.35f, verticalSpeed) * climbAnimationSpeed;
                else
                    entry.TimeScale = Mathf.Abs(horizontalVelocity) > 0.01f ? climbSideAnimationSpeed : 0f;
            }

            CancelIdleVariation();
            return;
        }

        if (!isGrounded)
        {
            // Upward speed above 0.05 picks jump_start; anything else, including hovering at the
            // apex, picks jump_fall.
            var airborneAnimation = verticalVelocity > 0.05f ? "jump_start" : "jump_fall";
            PlayAnimation(GetAreaPrefix() + airborneAnimation, true, force);
            CancelIdleVariation();
            return;
        }

        // Talking is only shown on the surface; in the mine it falls through to the checks below.
        if (isTalking && areaMode == AreaMode.Surface)
        {
            PlayAnimation("Forge_talk", true, force);
            CancelIdleVariation();
            return;
        }

        if (Mathf.Abs(moveDirection) > 0.01f)
        {
            // Running is only animated in the mine; on the surface it plays walk.
            var locomotion = areaMode == AreaMode.Mine && isRunning
                ? "run"
                : "walk";
            var entry = PlayAnimation(GetAreaPrefix() + locomotion, true, force);
            if (entry != null)
                entry.TimeScale = GetMovementTimeScale(
                    entry,
                    Mathf.Abs(horizontalVelocity),
                    locomotion == "run" ? runDistanceInTiles : walkDistanceInTiles);
            CancelIdleVariation();
            return;
        }

        // In the mine, standing still while aiming up or down shows a look pose instead of idle.
        if (areaMode == AreaMode.Mine && Mathf.Abs(miningDirection.y) > 0.01f)
        {
            var lookDirection = miningDirection.y > 0f ? "look_up" : "look_down";
            PlayAnimation($"Mine_{lookDirection}", true, force);
            CancelIdleVariation();
            return;
        }

        // This keeps idleVariationPlaying as it is; OnAnimationComplete chains idle_01 into a
        // random variation.
        PlayAnimation(GetAreaPrefix() + "idle_01", true, force);
    }

    private void PlayIdleVariation()
    {
        // A 50/50 choice; a missing variation is skipped and idle_01 keeps looping.
        var variation = UnityEngine.Random.value < 0.5f ? "idle_02" : "idle_03";
        var animationName = GetAreaPrefix() + variation;
        if (!HasAnimation(animationName))
            return;

        idleVariationPlaying = true;
        PlayAnimation(animationName, false, true);
    }

    /// <summary>
    /// Ignored during mining. If the landing animation is missing, isLanding is cleared so SetState
    /// does not wait for a completion that never comes.
    /// </summary>
    private void PlayLanding()
    {
        if (isMining)
            return;

        CancelIdleVariation();
        isLanding = true;
        var entry = PlayAnimation(GetAreaPrefix() + "jump_landing", false, true);
        if (entry == null)
        {
            isLanding = false;
            return;
        }

        entry.TimeScale = landingAnimationSpeed;
        // While moving, a time scale of 10 makes the landing finish in a tenth of its length.
        if (Mathf.Abs(moveDirection) > 0.1f)
            entry.TimeScale = 10;
    }

    private void PlayJumpFeedback()
    {
        if (SoundManager.I != null && SoundManager.I.HasSound(SoundID.Jump))
            SoundManager.I.PlaySound(SoundID.Jump, 0.4f);

        RestartParticle(jumpStartDust);
    }

    /// <summary>
    /// Stop before Play, both including children, so a burst still running starts over.
    /// </summary>
    private static void RestartParticle(ParticleSystem particles)
    {
        if (particles == null)
            return;

        particles.Stop(true);
        particles.Play(true);
    }

    /// <summary>
    /// A missing animation logs a warning and returns null without changing currentAnimation, so
    /// the previous animation keeps playing. Only track 0 is used, and each new entry gets
    /// mixDuration.
    /// </summary>
    private TrackEntry PlayAnimation(string animationName, bool loop, bool force = false)
    {
        if (!force && currentAnimation == animationName)
            return currentEntry;

        var animation = skeletonAnimation.Skeleton.Data.FindAnimation(animationName);
        if (animation == null)
        {
            Debug.LogWarning($"Spine animation '{animationName}' was not found.", this);
            return null;
        }

        currentAnimation = animationName;
        currentEntry = skeletonAnimation.AnimationState.SetAnimation(0, animation, loop);
        currentEntry.MixDuration = mixDuration;
        return currentEntry;
    }

    private bool HasAnimation(string animationName)
    {
        return skeletonAnimation.Skeleton.Data.FindAnimation(animationName) != null;
    }

    /// <summary>
    /// For speed 2 units/s, tile size 1 and walk distance 0.5, one cycle covers 0.5 units, so there
    /// are 4 cycles/s; with a 0.8 s animation the time scale is 3.2. Speeds at or below 0.01 freeze
    /// the animation.
    /// </summary>
    private float GetMovementTimeScale(TrackEntry entry, float worldSpeed, float distanceInTiles)
    {
        if (worldSpeed <= 0.01f)
            return 0f;

        var distancePerCycle = movementTileSize * distanceInTiles;
        return (worldSpeed / distancePerCycle) * entry.Animation.Duration;
    }

    /// <summary>
    /// Only track 0 events count. Footstep dust needs the event to come from the current entry, so
    /// an entry fading out in a mix still plays its sound but adds no dust.
    /// </summary>
    private void OnSpineEvent(TrackEntry trackEntry, Spine.Event spineEvent)
    {
        if (trackEntry.TrackIndex != 0)
            return;

        var eventName = spineEvent.Data.Name;
        if (eventName == FootstepEvent)
        {
            PlaySound(SoundID.Footstep, 0.2f);
            if (isGrounded && !isClimbing && trackEntry == currentEntry)
                RestartParticle(isRunning ? runDust : walkDust);
        }
        else if (eventName == ClimbStepEvent)
            PlaySound(SoundID.LadderClimb, 0.1f);
        else if (eventName == LandEvent)
        {
            PlaySound(SoundID.Land, 0.4f);
            RestartParticle(landingDust);
        }
        else if (eventName == PickaxeHitEvent)
        {
            // Invulnerable hits take priority over direct and side hits; hits play at 0.8 volume,
            // everything else at 0.65.
            PlaySound(
                miningHitIsInvulnerable
                    ? SoundID.PickaxeInvulnerableHit
                    : miningWillHit
                        ? SoundID.PickaxeDirectHit
                        : SoundID.PickaxeSideHit,
                miningWillHit ? 0.8f : 0.65f);
            // Hit and miss events both apply the impact; ApplyMiningImpact ignores any second call
            // in the same strike.
            ApplyMiningImpact();
        }
        else if (eventName == PickaxeMissEvent)
        {
            PlaySound(SoundID.PickaxeSwing, 0.65f);
            ApplyMiningImpact();
        }
    }

    public void PlayPickaxeGroundHit(Vector3 impactPosition, Vector2 direction)
    {
        if (pickaxeGroundHitParticles == null)
            return;

        // A near-zero direction falls back to down.
        direction = direction.sqrMagnitude > 0.01f ? direction.normalized : Vector2.down;

        var particleTransform = pickaxeGroundHitParticles.transform;
        particleTransform.position = impactPosition;

        var particleDirection = -direction;
        // Subtracting 90 degrees points the emitter's local up axis against the strike: a downward
        // strike gives angle 0, so the particles spray upward.
        var angle = Mathf.Atan2(particleDirection.y, particleDirection.x) * Mathf.Rad2Deg - 90f;
        particleTransform.rotation = Quaternion.Euler(0f, 0f, angle);

        RestartParticle(pickaxeGroundHitParticles);
    }

    /// <summary>
    /// Moves and restarts the serialized particle system itself rather than a pooled clone; the
    /// break sound plays even without particles or a tilemap.
    /// </summary>
    private void OnTileDestroyed(Tilemap tilemap, Vector3Int cell)
    {
        if (tileDestroyedParticles != null && tilemap != null)
        {
            tileDestroyedParticles.transform.position = tilemap.GetCellCenterWorld(cell);
            RestartParticle(tileDestroyedParticles);
        }

        PlaySound(SoundID.BlockBreak, 0.85f);
    }

    private void OnTileDestructionParticlesRequested(Tilemap tilemap, Vector3Int cell)
    {
        if (tileDestroyedParticles == null || tilemap == null)
            return;

        var particles = GetPooledTileDestroyedParticles();
        if (particles == null)
            return;

        particles.transform.SetPositionAndRotation(
            tilemap.GetCellCenterWorld(cell),
            tileDestroyedParticles.transform.rotation);
        // Only an inactive clone raises the count, so restarting a clone that is still active does
        // not count it twice.
        if (!particles.gameObject.activeSelf)
            activeTileDestroyedParticles++;
        particles.gameObject.SetActive(true);
        RestartParticle(particles);
    }

    /// <summary>
    /// Does nothing without a particle template or when the pool already exists. The root hangs
    /// under transform.root, and every clone starts stopped and inactive.
    /// </summary>
    private void InitializeTileDestroyedParticlePool()
    {
        if (tileDestroyedParticles == null || tileDestroyedParticlePool.Count > 0)
            return;

        var poolObject = new GameObject(name + " Tile Destruction Particle Pool");
        tileDestroyedParticlePoolRoot = poolObject.transform;
        tileDestroyedParticlePoolRoot.SetParent(transform.root, false);

        var poolSize = Mathf.Max(1, tileDestroyedParticlePoolSize);
        for (var i = 0; i < poolSize; i++)
        {
            var particles = Instantiate(tileDestroyedParticles, tileDestroyedParticlePoolRoot);
            particles.name = $"{tileDestroyedParticles.name} Pooled {i + 1}";
            particles.Stop(true);
            particles.gameObject.SetActive(false);
            tileDestroyedParticlePool.Add(particles);
        }
    }

    /// <summary>
    /// Scans from the cursor for a clone that is inactive or finished and moves the cursor past it.
    /// If all are busy, it takes the cursor's clone and advances: with 16 alive and the cursor at
    /// 5, it returns clone 5 and the cursor becomes 6.
    /// </summary>
    private ParticleSystem GetPooledTileDestroyedParticles()
    {
        if (tileDestroyedParticlePool.Count == 0)
            InitializeTileDestroyedParticlePool();

        var count = tileDestroyedParticlePool.Count;
        if (count == 0)
            return null;

        for (var i = 0; i < count; i++)
        {
            var index = (nextTileDestroyedParticle + i) % count;
            var particles = tileDestroyedParticlePool[index];
            if (particles.gameObject.activeSelf && particles.IsAlive(true))
                continue;

            nextTileDestroyedParticle = (index + 1) % count;
            return particles;
        }

        var overwrittenParticles = tileDestroyedParticlePool[nextTileDestroyedParticle];
        nextTileDestroyedParticle = (nextTileDestroyedParticle + 1) % count;
        return overwrittenParticles;
    }

    /// <summary>
    /// Deactivates clones whose emission has ended and lowers the active count so the scan stops
    /// once all are idle.
    /// </summary>
    private void LateUpdate()
    {
        if (activeTileDestroyedParticles == 0)
            return;

        foreach (var particles in tileDestroyedParticlePool)
        {
            if (!particles.gameObject.activeSelf || particles.IsAlive(true))
                continue;

            particles.gameObject.SetActive(false);
            activeTileDestroyedParticles--;
        }
    }

    /// <summary>
    /// Entries that were replaced are ignored. Spine raises Complete at the end of each loop, so
    /// idle_01 can roll a variation after any cycle while idle is allowed.
    /// </summary>
    private void OnAnimationComplete(TrackEntry trackEntry)
    {
        if (trackEntry != currentEntry)
            return;

        if (isMining)
        {
            // Applies the impact here if no hit or miss event fired during the strike.
            ApplyMiningImpact();
            FinishMining();
            RefreshStableAnimation(true);
        }
        else if (isLanding)
        {
            isLanding = false;
            RefreshStableAnimation(true);
        }
        else if (idleVariationPlaying)
        {
            idleVariationPlaying = false;
            RefreshStableAnimation(true);
        }
        else if (!CanPlayIdle())
        {
            return;
        }
        else if (currentAnimation == GetAreaPrefix() + "idle_01")
        {
            PlayIdleVariation();
        }
    }

    /// <summary>
    /// Runs at most once per strike. An invulnerable hit blocks new strikes until the strike ends
    /// plus the recovery time: ending at 10.6 with 0.35 recovery allows none before 10.95. Max
    /// keeps any later lock.
    /// </summary>
    private void ApplyMiningImpact()
    {
        if (miningImpactApplied)
            return;

        miningImpactApplied = true;
        if (miningHitIsInvulnerable)
            miningLockedUntilTime = Mathf.Max(
                miningLockedUntilTime,
                miningAnimationEndsAtTime + blockedHitRecoveryDuration);
        miningImpact?.Invoke();
    }

    private void FinishMining()
    {
        isMining = false;
        miningWillHit = false;
        miningHitIsInvulnerable = false;
        miningImpact = null;
    }

    /// <summary>
    /// Near-zero input keeps the previous facing. On a ladder the sign is reversed, and only the
    /// sign of ScaleX changes.
    /// </summary>
    private void SetFacing(float direction, bool climbing = false)
    {
        if (Mathf.Abs(direction) <= 0.01f)
            return;

        if (climbing)
            direction = -direction;

        var scaleX = Mathf.Abs(skeletonAnimation.Skeleton.ScaleX);
        skeletonAnimation.Skeleton.ScaleX = direction > 0f ? scaleX : -scaleX;
    }

    private bool CanPlayIdle()
    {
        return isGrounded
            && !isClimbing
            && !isTalking
            && Mathf.Abs(moveDirection) <= 0.01f
            && Mathf.Abs(climbDirection) <= 0.01f;
    }

    private void CancelIdleVariation()
    {
        idleVariationPlaying = false;
    }

    private string GetAreaPrefix()
    {
        return areaMode == AreaMode.Mine ? "Mine_" : "Forge_";
    }

    /// <summary>
    /// Falls back to Surface when GameModeController.I or its Area is null.
    /// </summary>
    private static AreaMode GetAreaMode()
    {
        if (GameModeController.I == null || GameModeController.I.Area == null)
            return AreaMode.Surface;

        return GameModeController.I.Area.State;
    }

    /// <summary>
    /// Skips silently when SoundManager.I is null or has no clip for the sound.
    /// </summary>
    private static void PlaySound(SoundID sound, float volume)
    {
        if (SoundManager.I == null || !SoundManager.I.HasSound(sound))
            return;

        SoundManager.I.PlaySound(sound, volume);
    }

    private void OnDisable()
    {
        DiggingEvents.TileDestroyed -= OnTileDestroyed;
        DiggingEvents.TileDestructionParticlesRequested -= OnTileDestructionParticlesRequested;
        // Digging events are always unsubscribed; Spine handlers only when an AnimationState
        // exists.
        if (skeletonAnimation == null || skeletonAnimation.AnimationState == null)
            return;

        skeletonAnimation.AnimationState.Event -= OnSpineEvent;
        skeletonAnimation.AnimationState.Complete -= OnAnimationComplete;
    }

    private void OnDestroy()
    {
        // The pool root is parented to transform.root, which need not be this object, so it is
        // destroyed here.
        if (tileDestroyedParticlePoolRoot != null)
            Destroy(tileDestroyedParticlePoolRoot.gameObject);
        tileDestroyedParticlePool.Clear();
    }
}
