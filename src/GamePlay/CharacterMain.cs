/*
 * Moves a 2D player character by physics each fixed step. It handles walking and running, jumping,
 * climbing ladders painted on a building tilemap, standing on the top rung of a ladder, and
 * climbing through platforms. The public input methods only record what the player wants.
 * FixedUpdate acts on that in a fixed order: sensors and climb checks first, then the jump, the
 * climb, ladder-top support, horizontal velocity, and finally the view state. Climbing state is
 * spread across IsClimbing, enteringLadderFromTop, the body's gravity scale and the collider's
 * excluded layers, and StartClimbing, StopClimbing and SetPlatformsIgnored change these together.
 * TryMining checks its rules and passes the hit effects to the view as a callback.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Tilemaps;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using GamePlay.Interaction;

namespace GamePlay
{
    public class CharacterMain : Singleton<CharacterMain>
    {
        [Header("Movement")]
        [SerializeField] private Rigidbody2D body;
        [SerializeField] private Collider2D bodyCollider;
        [FormerlySerializedAs("forgeMoveSpeed")]
        [SerializeField, Min(0.01f)] private float walkSpeed = 0.5f;
        [FormerlySerializedAs("moveSpeed")]
        [SerializeField, Min(0.01f)] private float runSpeed = 1.5f;
        /// <summary>
        /// Absolute move input at or above this counts as running, and only in the mine area: input
        /// 0.9 gives 0.9 * 1.5 = 1.35, input 0.5 walks.
        /// </summary>
        [SerializeField, Range(0.01f, 1f)] private float runInputThreshold = 0.85f;
        /// <summary>
        /// How far IsPushingAgainstWall casts the collider ahead; IsPassableLadderHit also uses it,
        /// with a floor of 0.02, to look past a hit point.
        /// </summary>
        [SerializeField, Min(0.001f)] private float wallCheckDistance = 0.05f;
        [SerializeField] private float jumpSpeed = 10f;
        public const int MaxJumpHeightLevel = 3;
        /// <summary>
        /// Each level above the first adds 15% outside the forge: level 3 gives 10 * (1 + 2 * 0.15)
        /// = 13.
        /// </summary>
        private const float JumpSpeedMultiplierPerLevel = 0.15f;
        /// <summary>
        /// Climb speed in the forge, e.g. 4 * 0.8 = 3.2.
        /// </summary>
        private const float ForgeClimbSpeedMultiplier = 0.8f;
        /// <summary>
        /// Seconds a climb that starts from above a ladder may stay in its entry phase before it is
        /// forced to stop.
        /// </summary>
        private const float MaxLadderEntryDuration = 1f;
        /// <summary>
        /// Cells with y at or above this are refused by TryMining: cell y -7 is blocked, -8 can be
        /// mined.
        /// </summary>
        private const int ProtectedSurfaceMinCellY = -7;
        [SerializeField, Range(1, MaxJumpHeightLevel)] private int jumpHeightLevel = 1;
        [SerializeField] private float climbSpeed = 4f;
        [Header("Ladder")]
        [SerializeField] private Tilemap buildingsTilemap;
        /// <summary>
        /// HasLadder only accepts a point within half this width of the cell centre, so 0.4 means
        /// within 0.2 either side.
        /// </summary>
        [SerializeField, Range(0.1f, 1f)] private float ladderWidth = 0.4f;
        /// <summary>
        /// Vertical reach of the above and below ladder probes. Added to platformCheckDistance, it
        /// also sets the ladder-top snap window: 0.3 + 0.15 = 0.45.
        /// </summary>
        [SerializeField, Min(0.01f)] private float ladderCheckDistance = 0.3f;
        /// <summary>
        /// After sliding off the side of a ladder, horizontal speed is held at no less than this
        /// for ladderSideExitDuration seconds.
        /// </summary>
        [SerializeField, Min(0f)] private float ladderSideExitSpeed = 1.5f;
        [SerializeField, Min(0f)] private float ladderSideExitDuration = 0.15f;
        /// <summary>
        /// Layers that count as platforms. A zero mask makes IsPassingThroughPlatform always return
        /// false.
        /// </summary>
        [SerializeField] private LayerMask platformMask;
        [SerializeField, Min(0.01f)] private float platformCheckDistance = 0.15f;
        [Header("Components")]
        [SerializeField] private GroundSensor groundSensor;
        [SerializeField] private PlayerInteractor playerInteractor;
        [SerializeField] private PlayerMiner playerMiner;
        [SerializeField] private PlayerLantern playerLantern;
        [SerializeField] private PlayerCombat playerCombat;
        [SerializeField] private Health health;
        [SerializeField] private CharacterView characterView;

        /// <summary>
        /// Facing is always horizontal; the mining direction may be vertical while facing keeps its
        /// last side.
        /// </summary>
        private Vector2 facingDirection = Vector2.left;
        private Vector2 miningDirection = Vector2.left;
        private float moveDirection;
        private float climbDirection;
        /// <summary>
        /// Set by Jump and consumed on the next FixedUpdate, whether or not the jump happens.
        /// </summary>
        private bool jumpRequested;
        /// <summary>
        /// Set after jumping off a ladder so the climb is not grabbed again until climb input
        /// returns to zero or the body leaves the ladder.
        /// </summary>
        private bool waitForClimbInputRelease;
        /// <summary>
        /// True while climbing that began from above a ladder. The body is moving down through the
        /// top and may still be inside a platform.
        /// </summary>
        private bool enteringLadderFromTop;
        /// <summary>
        /// Set when climbing stops inside a platform; collisions with platforms come back once the
        /// body no longer overlaps one.
        /// </summary>
        private bool restorePlatformCollisionsWhenClear;
        /// <summary>
        /// Time.time when the climb from the top began, compared with MaxLadderEntryDuration; it is
        /// zero when no such climb is in progress.
        /// </summary>
        private float ladderEntryStartedAt;
        /// <summary>
        /// While standing on a ladder top, gravity is off and the body's bottom is pinned to
        /// ladderTopSupportY.
        /// </summary>
        private bool hasLadderTopSupport;
        private float ladderTopSupportY;
        /// <summary>
        /// Collider centre X at the last climbing step, used by BeginLadderSideExit to see whether
        /// the body drifted sideways off the ladder.
        /// </summary>
        private float lastClimbingX;
        private float ladderSideExitDirection;
        private float ladderSideExitTimeLeft;
        /// <summary>
        /// Captured in Awake before any climbing changes them; climbing and support code restore
        /// exactly these values.
        /// </summary>
        private float defaultGravity;
        private LayerMask defaultExcludeLayers;
        private bool _miningWarningDialoguePlaying;
        /// <summary>
        /// Reused cast buffer; hits beyond eight are not seen by IsPushingAgainstWall.
        /// </summary>
        private readonly RaycastHit2D[] wallHits = new RaycastHit2D[8];
        /// <summary>
        /// One phrase is picked at random when TryMining refuses a cell in the protected surface
        /// band.
        /// </summary>
        private static readonly string[] SurfaceMiningPhrases = new[]
        {
            "Не хочу, чтобы земля сверху обвалилась. Бродач ещё заставит меня прибить её обратно.",
            "Ещё выше — и вместо руды я добуду фундамент кузни. Его стоимость наверняка вычтут из моей зарплаты.",
            "Нет. Эта земля держит поверхность, кузню и моё шаткое трудоустройство.",
            "Кирка говорит: «Можно». Потолок говорит: «Прощай». Сегодня я послушаю потолок.",
            "Если копнуть здесь, шахта станет просторнее, а мир снаружи — заметно ниже. Не лучший обмен.",
        };

        /// <summary>
        /// Standing on a ladder top counts as grounded, so jumping and mining work there.
        /// </summary>
        public bool IsGrounded => groundSensor.IsGrounded || hasLadderTopSupport;
        public bool IsClimbing { get; private set; }
        public bool IsMining => characterView != null && characterView.IsMining;
        public Vector2 FacingDirection => facingDirection;
        public Vector2 MiningDirection => miningDirection;
        public int JumpHeightLevel => jumpHeightLevel;
        public Health Health => health;
        /// <summary>
        /// A character without a Health component counts as alive.
        /// </summary>
        public bool IsAlive => health == null || !health.IsDead;
        /// <summary>
        /// In the forge the jump ignores the upgrade level.
        /// </summary>
        public float CurrentJumpSpeed => IsInForge()
            ? jumpSpeed
            : jumpSpeed * (1f + (jumpHeightLevel - 1) * JumpSpeedMultiplierPerLevel);

        /// <summary>
        /// Raised with the previous level and then the new level.
        /// </summary>
        public event System.Action<int, int> JumpHeightUpgraded;

        /// <summary>
        /// Fills any missing references from components on the same GameObject; playerLantern is
        /// not looked up here.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (body == null)
                body = GetComponent<Rigidbody2D>();

            if (bodyCollider == null)
                bodyCollider = GetComponent<Collider2D>();

            if (groundSensor == null)
                groundSensor = GetComponent<GroundSensor>();

            if (playerInteractor == null)
                playerInteractor = GetComponent<PlayerInteractor>();

            if (playerMiner == null)
                playerMiner = GetComponent<PlayerMiner>();

            if (playerCombat == null)
                playerCombat = GetComponent<PlayerCombat>();

            if (health == null)
                health = GetComponent<Health>();

            if (characterView == null)
                characterView = GetComponent<CharacterView>();

            // Must run after the lookups above, because it reads from the body and collider.
            defaultGravity = body.gravityScale;
            defaultExcludeLayers = bodyCollider.excludeLayers;

            // Puts back the built-in defaults if a serialized distance is zero or negative,
            // because the probes and the snap window depend on them.
            if (ladderCheckDistance <= 0f)
                ladderCheckDistance = 0.3f;

            if (platformCheckDistance <= 0f)
                platformCheckDistance = 0.15f;
        }

        private void FixedUpdate()
        {
            // When dead, the character leaves the ladder and drops ladder-top support so gravity
            // comes back, stops moving sideways, and skips the view update.
            if (!IsAlive)
            {
                if (IsClimbing)
                    StopClimbing();

                ClearLadderTopSupport();
                ladderSideExitTimeLeft = 0f;
                body.linearVelocityX = 0f;
                return;
            }

            // Order matters: the ground sensor is refreshed before anything reads IsGrounded, and
            // a stale climb is ended before jump and climb input are handled.
            groundSensor.Refresh();
            RestorePlatformCollisionsWhenClear();
            ValidateClimbingState();

            // The view can lock controls, for example during an animation; a null view never locks
            // them.
            var controlsLocked = characterView != null && !characterView.CanMove;
            var jumpPerformed = false;

            // The request is cleared even when controls are locked, so a jump pressed during a
            // lock does not fire once the lock ends.
            if (jumpRequested)
            {
                if (!controlsLocked)
                    jumpPerformed = TryJump();

                jumpRequested = false;
            }

            // With controls locked during a climb, vertical velocity is zeroed so the body holds
            // still with gravity off.
            if (!controlsLocked)
                UpdateClimbing();
            else if (IsClimbing)
                body.linearVelocityY = 0f;

            // Passing false still keeps an existing ladder-top support but cannot start a new one.
            UpdateLadderTopSupport(!controlsLocked);

            var canUsePlatform = hasLadderTopSupport
                                 || (groundSensor.IsGrounded && HasPlatformNearFeet());
            var isEnteringFromLadderTop = IsClimbing && enteringLadderFromTop;
            // Horizontal input is dropped when the collider is already against a surface in the
            // direction of travel, when entering a ladder from the top, and while inside a
            // platform during a climb.
            var isPushingAgainstWall = !controlsLocked
                                       && !isEnteringFromLadderTop
                                       && IsPushingAgainstWall();
            var isPassingThroughPlatform = IsClimbing && IsPassingThroughPlatform();
            var moveAllowed = !controlsLocked
                              && !isEnteringFromLadderTop
                              && !isPassingThroughPlatform
                              && !isPushingAgainstWall;
            var isRunning = moveAllowed && WantsToRun();
            var appliedMoveDirection = moveAllowed ? moveDirection : 0f;

            body.linearVelocityX = appliedMoveDirection * GetMoveSpeed(isRunning);
            // Side-exit speed is not forced on the frame a jump happened.
            UpdateLadderSideExit(moveAllowed && !jumpPerformed);

            // Recorded after velocity is set, so the next step's BeginLadderSideExit compares
            // against this step's position.
            if (IsClimbing)
                lastClimbingX = bodyCollider.bounds.center.x;

            characterView?.SetState(
                appliedMoveDirection,
                controlsLocked ? 0f : climbDirection,
                facingDirection,
                miningDirection,
                canUsePlatform,
                IsClimbing,
                jumpPerformed,
                isRunning,
                body.linearVelocityX,
                body.linearVelocityY
            );
        }

        private float GetMoveSpeed(bool isRunning)
        {
            return isRunning ? runSpeed : walkSpeed;
        }

        /// <summary>
        /// Cancels the exit on locked controls, on a new climb, on a ladder top, on platform
        /// ground, or on input opposite to the exit. Otherwise it holds speed at least
        /// ladderSideExitSpeed: current 0.5 with exit 1.5 gives 1.5 in the exit direction, for
        /// about 0.15 / 0.02 = 8 steps at a 0.02 fixed step.
        /// </summary>
        private void UpdateLadderSideExit(bool canMove)
        {
            if (!canMove ||
                IsClimbing ||
                hasLadderTopSupport ||
                groundSensor.IsGrounded && HasPlatformNearFeet() ||
                moveDirection * ladderSideExitDirection < 0f)
            {
                ladderSideExitTimeLeft = 0f;
            }

            if (ladderSideExitTimeLeft <= 0f)
                return;

            body.linearVelocityX = ladderSideExitDirection * Mathf.Max(
                Mathf.Abs(body.linearVelocityX),
                ladderSideExitSpeed
            );
            ladderSideExitTimeLeft -= Time.fixedDeltaTime;
        }

        /// <summary>
        /// Starts an exit only if, since the last climbing step, the body moved sideways in the
        /// same direction as the input and a ladder is still at the old X. This means it slid off
        /// the side rather than off the top or bottom.
        /// </summary>
        private void BeginLadderSideExit()
        {
            var bounds = bodyCollider.bounds;
            var movementX = bounds.center.x - lastClimbingX;

            if (enteringLadderFromTop ||
                Mathf.Abs(movementX) <= 0.0001f ||
                movementX * moveDirection <= 0f)
            {
                return;
            }

            var hasLadderNearPreviousX = HasLadder(new Vector2(lastClimbingX, bounds.center.y))
                                         || HasLadder(new Vector2(lastClimbingX, bounds.min.y + 0.05f));

            if (!hasLadderNearPreviousX)
                return;

            ladderSideExitDirection = Mathf.Sign(movementX);
            ladderSideExitTimeLeft = ladderSideExitDuration;
        }

        /// <summary>
        /// Requires a known area in Mine state; anywhere else the character only walks.
        /// </summary>
        private bool WantsToRun()
        {
            return GameModeController.I != null
                   && GameModeController.I.Area != null
                   && GameModeController.I.Area.State == AreaMode.Mine
                   && Mathf.Abs(moveDirection) >= runInputThreshold;
        }

        /// <summary>
        /// Casts the collider ahead along the input sign, against the layers this object collides
        /// with minus the default exclusions. Triggers, its own child colliders and ladder tiles
        /// are skipped. A hit counts as a wall when the dot product of its normal and the direction
        /// is below -0.5: a flat wall with normal (-1,0) while moving right gives -1, and a slope
        /// with normal (-0.4,0.92) gives -0.4.
        /// </summary>
        private bool IsPushingAgainstWall()
        {
            if (bodyCollider == null || Mathf.Abs(moveDirection) <= 0.01f)
                return false;

            var direction = new Vector2(Mathf.Sign(moveDirection), 0f);
            var filterMask = Physics2D.GetLayerCollisionMask(gameObject.layer) & ~defaultExcludeLayers.value;
            var filter = new ContactFilter2D
            {
                useTriggers = false
            };
            filter.SetLayerMask(filterMask);

            var hitCount = bodyCollider.Cast(
                direction,
                filter,
                wallHits,
                wallCheckDistance
            );

            for (var i = 0; i < hitCount; i++)
            {
                var hit = wallHits[i];

                if (hit.collider == null ||
                    hit.collider.isTrigger ||
                    hit.collider.transform.IsChildOf(transform))
                {
                    continue;
                }

                if (IsPassableLadderHit(hit, direction))
                    continue;

                if (Vector2.Dot(hit.normal, direction) < -0.5f)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A hit on the building tilemap is passable when a ladder tile is found just past the hit
        /// point, or just beside the collider at its centre, near its bottom or near its top. The
        /// inset is min(0.1, quarter of the height).
        /// </summary>
        private bool IsPassableLadderHit(RaycastHit2D hit, Vector2 direction)
        {
            if (buildingsTilemap == null || hit.collider.gameObject != buildingsTilemap.gameObject)
                return false;

            var sampleDistance = Mathf.Max(wallCheckDistance, 0.02f);
            var sampledPoint = hit.point + direction * sampleDistance;

            if (IsLadderTile(sampledPoint))
                return true;

            var bounds = bodyCollider.bounds;
            var sampleX = direction.x > 0f
                ? bounds.max.x + sampleDistance
                : bounds.min.x - sampleDistance;
            var inset = Mathf.Min(0.1f, bounds.extents.y * 0.5f);

            return IsLadderTile(new Vector2(sampleX, bounds.center.y)) ||
                   IsLadderTile(new Vector2(sampleX, bounds.min.y + inset)) ||
                   IsLadderTile(new Vector2(sampleX, bounds.max.y - inset));
        }

        /// <summary>
        /// Keeps the character standing on the top rung: it starts only when grounded over a
        /// topmost ladder tile, and clears when climbing, rising, off the tile, or more than 0.45
        /// away. Each step it moves the body by the gap, so sinking 0.02 below the recorded Y is
        /// pushed back up 0.02.
        /// </summary>
        private void UpdateLadderTopSupport(bool canStart)
        {
            if (IsClimbing || body.linearVelocityY > 0.01f)
            {
                ClearLadderTopSupport();
                return;
            }

            var bounds = bodyCollider.bounds;
            var hasLadderTopBelow = HasLadderTopBelow(bounds);

            if (!hasLadderTopSupport)
            {
                if (!canStart ||
                    !groundSensor.IsGrounded ||
                    !hasLadderTopBelow)
                {
                    return;
                }

                SetLadderTopSupport();
            }
            else if (!hasLadderTopBelow)
            {
                ClearLadderTopSupport();
                return;
            }

            var maxHeightDelta = ladderCheckDistance + platformCheckDistance;
            var heightDelta = ladderTopSupportY - bodyCollider.bounds.min.y;
            if (Mathf.Abs(heightDelta) > maxHeightDelta)
            {
                ClearLadderTopSupport();
                return;
            }

            body.position += Vector2.up * heightDelta;
            body.linearVelocityY = 0f;
        }

        /// <summary>
        /// Casts a ray down from 0.05 above the feet against the tilemap layer only. The point just
        /// under the hit must be a ladder and the point just above must not, which picks out the
        /// topmost ladder tile.
        /// </summary>
        private bool HasLadderTopBelow(Bounds bounds)
        {
            if (buildingsTilemap == null)
                return false;

            const float sampleOffset = 0.05f;
            var maxTopDistance = ladderCheckDistance + platformCheckDistance;
            var rayOrigin = new Vector2(
                bounds.center.x,
                bounds.min.y + sampleOffset
            );
            var mask = 1 << buildingsTilemap.gameObject.layer;
            var hit = Physics2D.Raycast(
                rayOrigin,
                Vector2.down,
                maxTopDistance + sampleOffset,
                mask
            );

            if (hit.collider == null || hit.collider.gameObject != buildingsTilemap.gameObject)
                return false;

            var supportPoint = hit.point + Vector2.down * 0.01f;
            var aboveSupportPoint = hit.point + Vector2.up * 0.01f;

            return IsLadderTile(supportPoint) && !IsLadderTile(aboveSupportPoint);
        }

        private void SetLadderTopSupport()
        {
            hasLadderTopSupport = true;
            ladderTopSupportY = bodyCollider.bounds.min.y;
            body.gravityScale = 0f;
            body.linearVelocityY = 0f;
        }

        private void ClearLadderTopSupport()
        {
            // Gravity is restored only if support was active and no climb owns the gravity
            // setting.
            if (hasLadderTopSupport && !IsClimbing && body != null)
                body.gravityScale = defaultGravity;

            hasLadderTopSupport = false;
            ladderTopSupportY = 0f;
        }

        /// <summary>
        /// Handles things in this order: waiting for a release after a jump, entering from above,
        /// grabbing while on a ladder, the entry phase, leaving the ladder, platform collisions,
        /// then vertical speed.
        /// </summary>
        private void UpdateClimbing()
        {
            var canClimb = IsOnLadder();

            if (waitForClimbInputRelease)
            {
                if (!canClimb || Mathf.Approximately(climbDirection, 0f))
                    waitForClimbInputRelease = false;

                return;
            }

            // Pressing down over a ladder below starts a climb from the top even though the body
            // is not on the ladder yet.
            if (!IsClimbing && climbDirection < 0f && IsLadderBelow())
            {
                enteringLadderFromTop = true;
                StartClimbing();
            }

            if (!IsClimbing && canClimb)
            {
                // On a ladder top only downward input grabs, so pushing up while standing there
                // does nothing.
                var canClimbFromTop = !hasLadderTopSupport || climbDirection < 0f;
                if (canClimbFromTop && climbDirection != 0f)
                    StartClimbing();
            }

            if (!IsClimbing)
                return;

            if (enteringLadderFromTop)
            {
                var entryTimedOut = Time.time - ladderEntryStartedAt >= MaxLadderEntryDuration;
                var hasLadderSupport = canClimb || IsLadderBelow();
                if (entryTimedOut || !hasLadderSupport)
                {
                    StopClimbing();
                    return;
                }

                SetPlatformsIgnored(true);
                body.linearVelocityY = climbDirection * GetClimbSpeed();

                // The entry phase ends once no platform lies under the feet and the body overlaps
                // the ladder, after which it climbs normally.
                if (!HasPlatformNearFeet() && canClimb)
                {
                    enteringLadderFromTop = false;
                    ladderEntryStartedAt = 0f;
                }

                return;
            }

            if (!canClimb)
            {
                // While still inside a platform, the climb keeps moving so the body is never
                // stopped halfway inside it.
                if (IsPassingThroughPlatform())
                {
                    body.linearVelocityY = climbDirection * GetClimbSpeed();
                    return;
                }

                // Computed before StopClimbing. SetLadderTopSupport runs after it because
                // StopClimbing clears any support.
                var reachedLadderTop = climbDirection > 0f &&
                                       HasLadderTopBelow(bodyCollider.bounds);
                BeginLadderSideExit();
                StopClimbing();

                if (reachedLadderTop)
                    SetLadderTopSupport();

                return;
            }

            if (climbDirection > 0f)
                UpdatePlatformsWhileClimbingUp();
            else if (climbDirection < 0f)
                UpdatePlatformsWhileClimbingDown();
            else
            {
                // With no climb input the body holds in place, since gravity is off.
                body.linearVelocityY = 0f;
                return;
            }

            // Climbing down onto a platform can stop the climb, and then the body keeps the zero
            // velocity that was just set.
            if (!IsClimbing)
                return;

            body.linearVelocityY = climbDirection * GetClimbSpeed();
        }

        private float GetClimbSpeed()
        {
            return IsInForge()
                ? climbSpeed * ForgeClimbSpeedMultiplier
                : climbSpeed;
        }

        /// <summary>
        /// The Surface area is treated as the forge for jump and climb speed.
        /// </summary>
        private static bool IsInForge()
        {
            return GameModeController.I != null
                   && GameModeController.I.Area != null
                   && GameModeController.I.Area.State == AreaMode.Surface;
        }

        /// <summary>
        /// Platforms stay ignored while the ladder continues above. Collision comes back only when
        /// there is no ladder above and a platform sits just above the head.
        /// </summary>
        private void UpdatePlatformsWhileClimbingUp()
        {
            if (IsLadderAbove())
            {
                SetPlatformsIgnored(true);
                return;
            }

            if (HasPlatformNearHead())
            {
                SetPlatformsIgnored(false);
                return;
            }

            SetPlatformsIgnored(true);
        }

        /// <summary>
        /// Platforms stay ignored while the ladder continues below. When a platform lies under the
        /// feet, collision comes back, and the climb ends once the sensor reports ground.
        /// </summary>
        private void UpdatePlatformsWhileClimbingDown()
        {
            if (IsLadderBelow())
            {
                SetPlatformsIgnored(true);
                return;
            }

            if (HasPlatformNearFeet())
            {
                SetPlatformsIgnored(false);

                if (!groundSensor.IsGrounded)
                    return;

                body.linearVelocityY = 0f;
                StopClimbing();
                return;
            }

            SetPlatformsIgnored(true);
        }

        /// <summary>
        /// Calling this again while climbing does nothing. A downward mining direction is reset to
        /// facing, because mining down is refused while climbing.
        /// </summary>
        private void StartClimbing()
        {
            if (IsClimbing)
                return;

            IsClimbing = true;
            lastClimbingX = bodyCollider.bounds.center.x;
            ladderSideExitTimeLeft = 0f;

            if (miningDirection.y < 0f)
                miningDirection = facingDirection;

            ClearLadderTopSupport();
            restorePlatformCollisionsWhenClear = false;
            // Only a climb that starts from the top is timed.
            ladderEntryStartedAt = enteringLadderFromTop ? Time.time : 0f;
            body.gravityScale = 0f;
            body.linearVelocityY = 0f;
            SetPlatformsIgnored(true);
        }

        /// <summary>
        /// If the body is still inside a platform, platforms stay ignored and are restored later by
        /// RestorePlatformCollisionsWhenClear; otherwise collision comes back now.
        /// </summary>
        private void StopClimbing()
        {
            if (!IsClimbing)
                return;

            // Measured before anything is reset.
            var wasPassingThroughPlatform = IsPassingThroughPlatform();
            IsClimbing = false;
            enteringLadderFromTop = false;
            ladderEntryStartedAt = 0f;
            body.gravityScale = defaultGravity;
            restorePlatformCollisionsWhenClear = wasPassingThroughPlatform;
            SetPlatformsIgnored(wasPassingThroughPlatform);
            ClearLadderTopSupport();
        }

        /// <summary>
        /// Tests an overlap box 80% of the collider width, shortened at each end so platforms
        /// merely touching the feet or head do not count. A height of 1 with bias 0.15 gives a box
        /// 0.7 tall.
        /// </summary>
        private bool IsPassingThroughPlatform()
        {
            if (bodyCollider == null || platformMask.value == 0)
                return false;

            var bounds = bodyCollider.bounds;
            var verticalCheckBias = Mathf.Max(platformCheckDistance, 0.02f);
            var checkHeight = Mathf.Max(bounds.size.y - verticalCheckBias * 2f, 0.01f);
            var checkSize = new Vector2(bounds.size.x * 0.8f, checkHeight);

            return Physics2D.OverlapBox(
                bounds.center,
                checkSize,
                0f,
                platformMask
            ) != null;
        }

        private void RestorePlatformCollisionsWhenClear()
        {
            if (!restorePlatformCollisionsWhenClear || IsPassingThroughPlatform())
                return;

            restorePlatformCollisionsWhenClear = false;
            SetPlatformsIgnored(false);
        }

        /// <summary>
        /// Runs before input handling each step. It ends a climb that has left the ladder or whose
        /// top entry timed out, unless the body is inside a platform.
        /// </summary>
        private void ValidateClimbingState()
        {
            if (!IsClimbing)
                return;

            var entryTimedOut = enteringLadderFromTop
                                && Time.time - ladderEntryStartedAt >= MaxLadderEntryDuration;
            var isStillOnLadder = enteringLadderFromTop
                ? IsOnLadder() || IsLadderBelow()
                : IsOnLadder();
            var isPassingThroughPlatform = IsPassingThroughPlatform();

            if ((entryTimedOut || !isStillOnLadder) && !isPassingThroughPlatform)
            {
                BeginLadderSideExit();
                StopClimbing();
            }
        }

        /// <summary>
        /// Resets climbing, support and platform state so a disabled character does not keep
        /// gravity off or platforms ignored.
        /// </summary>
        private void OnDisable()
        {
            ladderSideExitTimeLeft = 0f;
            ClearLadderTopSupport();

            if (IsClimbing && body != null && bodyCollider != null)
                StopClimbing();

            if (restorePlatformCollisionsWhenClear &&
                bodyCollider != null &&
                buildingsTilemap != null)
            {
                restorePlatformCollisionsWhenClear = false;
                SetPlatformsIgnored(false);
            }
        }

        /// <summary>
        /// Sets both a per-pair ignore with the tilemap collider and the collider's excluded
        /// layers, the tilemap layer included. buildingsTilemap must be assigned for any call. The
        /// pair ignore is changed only when it differs from the current setting.
        /// </summary>
        private void SetPlatformsIgnored(bool ignored)
        {
            var tilemapLayerMask = 1 << buildingsTilemap.gameObject.layer;
            var tilemapCollider = buildingsTilemap.GetComponent<Collider2D>();
            if (tilemapCollider != null &&
                Physics2D.GetIgnoreCollision(bodyCollider, tilemapCollider) != ignored)
            {
                Physics2D.IgnoreCollision(bodyCollider, tilemapCollider, ignored);
            }

            bodyCollider.excludeLayers = ignored
                ? defaultExcludeLayers | platformMask | tilemapLayerMask
                : defaultExcludeLayers;
        }

        /// <summary>
        /// Samples the collider centre and a point 0.05 above the feet, so a short ladder is still
        /// found when only the legs reach it.
        /// </summary>
        private bool IsOnLadder()
        {
            var bounds = bodyCollider.bounds;
            var centerPosition = bounds.center;

            var lowerPosition = new Vector2(
                bounds.center.x,
                bounds.min.y + 0.05f
            );

            return HasLadder(centerPosition) || HasLadder(lowerPosition);
        }

        private bool IsLadderAbove()
        {
            var bounds = bodyCollider.bounds;
            var position = new Vector2(
                bounds.center.x,
                bounds.max.y + ladderCheckDistance
            );

            return HasLadder(position);
        }

        private bool IsLadderBelow()
        {
            var bounds = bodyCollider.bounds;
            var position = new Vector2(
                bounds.center.x,
                bounds.min.y - ladderCheckDistance
            );

            return HasLadder(position);
        }

        /// <summary>
        /// A thin box, 0.05 tall and 80% of the collider width, is cast up by platformCheckDistance
        /// from the top edge.
        /// </summary>
        private bool HasPlatformNearHead()
        {
            var bounds = bodyCollider.bounds;
            var boxCenter = new Vector2(bounds.center.x, bounds.max.y);
            var boxSize = new Vector2(bounds.size.x * 0.8f, 0.05f);

            return Physics2D.BoxCast(
                boxCenter,
                boxSize,
                0f,
                Vector2.up,
                platformCheckDistance,
                platformMask
            ).collider != null;
        }

        /// <summary>
        /// Same as HasPlatformNearHead, cast downward from the bottom edge.
        /// </summary>
        private bool HasPlatformNearFeet()
        {
            var bounds = bodyCollider.bounds;
            var boxCenter = new Vector2(bounds.center.x, bounds.min.y);
            var boxSize = new Vector2(bounds.size.x * 0.8f, 0.05f);

            return Physics2D.BoxCast(
                boxCenter,
                boxSize,
                0f,
                Vector2.down,
                platformCheckDistance,
                platformMask
            ).collider != null;
        }

        /// <summary>
        /// Also requires the point to be near the ladder's centre line: with the cell centre at x
        /// 2.5 and width 0.4, x must fall in 2.3 to 2.7.
        /// </summary>
        private bool HasLadder(Vector2 position)
        {
            if (!IsLadderTile(position))
                return false;

            var cell = buildingsTilemap.WorldToCell(position);
            var cellCenter = buildingsTilemap.GetCellCenterWorld(cell);
            var halfWidth = ladderWidth * 0.5f;

            return Mathf.Abs(position.x - cellCenter.x) <= halfWidth;
        }

        private bool IsLadderTile(Vector2 position)
        {
            if (buildingsTilemap == null)
                return false;

            var cell = buildingsTilemap.WorldToCell(position);
            return IsLadderCell(cell);
        }

        private bool IsLadderCell(Vector3Int cell)
        {
            // Only tiles that implement IBuildingTile and have the Ladder type count.
            var tile = buildingsTilemap.GetTile(cell) as IBuildingTile;
            return tile != null && tile.Type == BuildingType.Ladder;
        }

        /// <summary>
        /// Allowed when grounded, ladder top included, or climbing. StopClimbing does nothing if
        /// not climbing, and the upward speed is set after gravity is restored.
        /// </summary>
        private bool TryJump()
        {
            if (!IsGrounded && !IsClimbing)
                return false;

            var wasClimbing = IsClimbing;

            ClearLadderTopSupport();
            StopClimbing();

            if (wasClimbing)
                waitForClimbInputRelease = true;

            body.linearVelocityY = CurrentJumpSpeed;
            return true;
        }

        public bool TryInteract()
        {
            if (!IsAlive)
                return false;

            return playerInteractor != null && playerInteractor.TryInteract();
        }

        /// <summary>
        /// Returns false without acting when dead, not grounded and not climbing, mining down or
        /// entering from above while climbing, blocked by the surface band with no enemy, or in
        /// darkness on a plain cell.
        /// </summary>
        public bool TryMining(Vector2 direction)
        {
            if (!IsAlive || playerMiner == null)
                return false;

            // Refreshed here because this can be called outside FixedUpdate.
            groundSensor.Refresh();

            if (!IsGrounded && !IsClimbing)
                return false;

            if (IsClimbing)
            {
                if (direction.y < 0f ||
                    enteringLadderFromTop ||
                    IsPassingThroughPlatform())
                {
                    return false;
                }
            }

            var hasMiningCell = playerMiner.TryGetMiningCell(direction, out var cellPosition);
            // A protected cell is dropped as a target; if an enemy is in that direction the swing
            // still happens for the enemy alone.
            var lockedByProtectedSurface = hasMiningCell && cellPosition.y >= ProtectedSurfaceMinCellY;
            if (lockedByProtectedSurface)
                hasMiningCell = false;
            var hasEnemyTarget = playerCombat != null && playerCombat.HasTarget(direction);
            if (lockedByProtectedSurface && !hasEnemyTarget)
            {
                var phraseIndex = Random.Range(0, SurfaceMiningPhrases.Length);
                ShowMiningWarningDialogue(SurfaceMiningPhrases[phraseIndex]).Forget();
                return false;
            }

            var hasTarget = hasMiningCell || hasEnemyTarget;
            // A cell under foreground rock is still swung at, but it plays the blocked vibration
            // and sound.
            var isInvulnerableHit = hasMiningCell
                                    && !hasEnemyTarget
                                    && playerMiner.IsCoveredByForegroundRock(cellPosition);

            // Mining a cell needs the lantern's light or a lamp that lights this position.
            if (hasMiningCell &&
                !hasEnemyTarget &&
                !playerLantern.HasLight &&
                !Lamp.CheckIllumination(transform.position))
            {
                var warningPhrases = new[]
                {
                    "Копать в полной темноте? Отличный способ узнать, что у меня под ногами. <shake>Один раз.</shake>",
                    "Темно. Я туда киркой не полезу.",
                    "Либо свет, либо завещание.",
                    "Я ничего не вижу. Даже собственных плохих решений.",
                    "Нет света, нет работы. Мне нравится это правило.",
                };
                var phraseIndex = Random.Range(0, warningPhrases.Length);
                ShowMiningWarningDialogue(warningPhrases[phraseIndex]).Forget();
                return false;
            }

            // Run on impact. After the vibration, a landed combat hit ends it, so the same swing
            // never both hits an enemy and mines.
            System.Action applyResult = () =>
            {
                if (isInvulnerableHit)
                    GamepadVibration.PlayBlockedPickaxeImpact();
                else if (hasMiningCell && !hasEnemyTarget)
                    GamepadVibration.PlayBreakableBlockImpact();
                else if (hasTarget)
                    GamepadVibration.PlayPickaxeImpact();

                if (playerCombat != null && playerCombat.TryHit(direction))
                    return;

                if (hasMiningCell)
                {
                    var hitPosition = playerMiner.GetMiningImpactPosition(cellPosition, direction);
                    characterView?.PlayPickaxeGroundHit(hitPosition, direction);
                    playerMiner.Mine(cellPosition);
                }
            };

            // With no view there is no animation: a target is hit at once, a miss plays only the
            // swing sound, and the call counts as done.
            if (characterView == null)
            {
                if (hasTarget)
                {
                    if (isInvulnerableHit &&
                        SoundManager.I != null)
                    {
                        SoundManager.I.PlaySound(SoundID.Invulnerable, 0.8f);
                    }

                    applyResult();
                }
                else
                {
                    if (SoundManager.I != null)
                        SoundManager.I.PlaySound(SoundID.PickaxeSwing, 0.65f);
                }

                return true;
            }

            // The view plays the swing and calls applyResult; its return value decides success.
            return characterView.PlayMining(
                direction,
                facingDirection,
                hasTarget,
                isInvulnerableHit,
                applyResult,
                IsClimbing
            );
        }

        public void SetTalking(bool value)
        {
            characterView?.SetTalking(value);
        }

        /// <summary>
        /// Runs one warning at a time, blocks input and stops current actions while the line is
        /// spoken. The finally block unblocks input even if the dialogue throws or is cancelled.
        /// </summary>
        private async UniTask ShowMiningWarningDialogue(string phrase)
        {
            if (_miningWarningDialoguePlaying)
                return;

            _miningWarningDialoguePlaying = true;
            PlayerInputController.I.SetBlockInput(true, true);
            CharacterActions.I.Stop();

            try
            {
                await DialogueService.I.Say(Actor.Oakling, phrase);
            }
            finally
            {
                PlayerInputController.I.SetBlockInput(false, true);
                _miningWarningDialoguePlaying = false;
            }
        }

        /// <summary>
        /// Clamps input to -1..1. Zero input keeps the last facing.
        /// </summary>
        public void SetMove(float direction)
        {
            moveDirection = Mathf.Clamp(direction, -1f, 1f);

            if (!Mathf.Approximately(moveDirection, 0f))
                facingDirection = moveDirection > 0f ? Vector2.right : Vector2.left;
        }

        public void SetClimb(float direction)
        {
            climbDirection = Mathf.Clamp(direction, -1f, 1f);
        }

        /// <summary>
        /// Zero input is ignored, and so is a downward direction while climbing. A vertical part
        /// above 0.01 wins and leaves facing alone: (0.7, 0.3) becomes (0, 1). A horizontal
        /// direction also sets facing.
        /// </summary>
        public void SetMiningDirection(Vector2 direction)
        {
            if (direction.sqrMagnitude <= Mathf.Epsilon)
                return;

            if (IsClimbing && direction.y < 0f)
                return;

            if (Mathf.Abs(direction.y) > 0.01f)
            {
                miningDirection = new Vector2(0f, Mathf.Sign(direction.y));
                return;
            }

            miningDirection = new Vector2(Mathf.Sign(direction.x), 0f);
            facingDirection = miningDirection;
        }

        /// <summary>
        /// Prefers climbing from where the body is; otherwise it starts from above if a ladder is
        /// below. Returns true if already climbing.
        /// </summary>
        public bool TryStartClimbing()
        {
            if (IsClimbing)
                return true;

            var canClimbUp = IsOnLadder();
            var canClimbDown = !canClimbUp && IsLadderBelow();

            if (!canClimbUp && !canClimbDown)
                return false;

            enteringLadderFromTop = canClimbDown;
            StartClimbing();
            return true;
        }

        /// <summary>
        /// Deferred to FixedUpdate, which drops it if controls are locked then.
        /// </summary>
        public void Jump()
        {
            jumpRequested = true;
        }

        public bool UpgradeJumpHeight()
        {
            return UpgradeJumpHeightBy(1);
        }

        /// <summary>
        /// Only raises the level, up to MaxJumpHeightLevel, and raises the event only when the
        /// level changes.
        /// </summary>
        public bool UpgradeJumpHeight(int targetLevel)
        {
            if (targetLevel <= jumpHeightLevel || targetLevel > MaxJumpHeightLevel)
                return false;

            var previousLevel = jumpHeightLevel;
            jumpHeightLevel = targetLevel;
            JumpHeightUpgraded?.Invoke(previousLevel, jumpHeightLevel);
            return true;
        }

        /// <summary>
        /// Clamps the step to the cap: level 2 plus 5 gives level 3. Non-positive steps, or a level
        /// already at the cap, return false.
        /// </summary>
        public bool UpgradeJumpHeightBy(int additionalLevels)
        {
            if (additionalLevels <= 0 || jumpHeightLevel >= MaxJumpHeightLevel)
                return false;

            var levelsAvailable = MaxJumpHeightLevel - jumpHeightLevel;
            var targetLevel = additionalLevels >= levelsAvailable
                ? MaxJumpHeightLevel
                : jumpHeightLevel + additionalLevels;
            return UpgradeJumpHeight(targetLevel);
        }

        public void SetFacing(float direction)
        {
            if (Mathf.Approximately(direction, 0f))
                return;

            facingDirection = direction > 0f ? Vector2.right : Vector2.left;
        }

        /// <summary>
        /// Clears all stored intent and any side exit so the next FixedUpdate applies no movement.
        /// </summary>
        public void Stop()
        {
            ladderSideExitTimeLeft = 0f;
            moveDirection = 0f;
            climbDirection = 0f;
            jumpRequested = false;
            body.linearVelocity = Vector2.zero;
        }
    }
}
