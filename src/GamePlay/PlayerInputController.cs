/*
 * Reads InputS each frame, unless input is blocked, and turns it into commands on the character
 * and the building player. The same keys behave differently in the Mine and on the Surface. Mining
 * directions from held keys are applied at once when the character is idle. While a swing runs
 * they are held in pendingMiningDirection and applied once it ends.
 */
using Core.Foundation;
using Core.Infrastructure.Foundation;
using UnityEngine;

namespace GamePlay
{
    public class PlayerInputController : Singleton<PlayerInputController>
    {
        [SerializeField] private CharacterMain _character;
        [SerializeField] private BuildingPlayer _buildingPlayer;
        private bool blockInput;
        private Vector2 pendingMiningDirection;
        public bool IsInputBlocked => blockInput;

        protected override void Awake()
        {
            base.Awake();
            if (_character == null)
                _character = GetComponent<CharacterMain>();
            if (_buildingPlayer == null)
                _buildingPlayer = GetComponent<BuildingPlayer>();
        }

        /// <summary>
        /// Blocking with stopCharacter halts the character at once, while unblocking leaves its
        /// state as it is.
        /// </summary>
        public void SetBlockInput(bool value, bool stopCharacter = true)
        {
            blockInput = value;
            if (blockInput && stopCharacter)
                _character?.Stop();
        }

        private void Update()
        {
            if (blockInput)
                return;

            AreaMode area = SingletonMono<GameModeController>.I.Area.State;
            bool miningHeld = area == AreaMode.Mine && InputS.IsMiningHeld();
            float movementInput = InputS.GetHorizontalMovement();
            // Walking is zeroed while mining is held or a swing is running, so the player stands
            // still to mine.
            _character.SetMove((miningHeld || _character.IsMining) ? 0f : movementInput);
            if (InputS.WasJumpPressed())
            {
                if (Singleton<OrderCounter>.I != null)
                    Singleton<OrderCounter>.I.TryOpenFromJump(_character.transform.position);
                _character.Jump();
            }
            // The build-menu key opens storage on the Surface, but further down it cycles to the
            // next building in the Mine.
            if (InputS.WasBuildMenuPressed() && area == AreaMode.Surface)
                Singleton<StorageUI>.I?.Open();
            if (InputS.WasInteractPressed())
                _character.TryInteract();
            Vector2 miningInput = new Vector2(InputS.GetHorizontalMovementRaw(), InputS.GetVerticalMovementRaw());
            _character.SetClimb((miningHeld || _character.IsMining) ? 0f : miningInput.y);

            if (area == AreaMode.Mine)
            {
                Vector2 heldDirection = GetMiningDirection(miningInput);

                // During a swing a new held direction is buffered instead of applied. It then
                // takes effect on the first idle frame, even if the key has been released by then.
                if (_character.IsMining)
                {
                    if (heldDirection.sqrMagnitude > Mathf.Epsilon)
                        pendingMiningDirection = heldDirection;
                }
                else if (heldDirection.sqrMagnitude > Mathf.Epsilon)
                {
                    _character.SetMiningDirection(heldDirection);
                    pendingMiningDirection = Vector2.zero;
                }
                else if (pendingMiningDirection.sqrMagnitude > Mathf.Epsilon)
                {
                    _character.SetMiningDirection(pendingMiningDirection);
                    pendingMiningDirection = Vector2.zero;
                }
            }
            else
            {
                // Leaving the mine drops any buffered direction so it can't fire later.
                pendingMiningDirection = Vector2.zero;
            }

            if (_buildingPlayer != null)
            {
                if (InputS.WasBuildMenuPressed() && area == AreaMode.Mine)
                    _buildingPlayer.NextPlayerBuilding();
                if (InputS.WasPreviousBuildingPressed() && area == AreaMode.Mine)
                    _buildingPlayer.PreviousPlayerBuilding();
                if (InputS.WasNextBuildingPressed() && area == AreaMode.Mine)
                    _buildingPlayer.NextPlayerBuilding();
                if (InputS.WasBuildPressed())
                    _buildingPlayer.TryBuild();
                if (InputS.WasRemoveBuildingPressed())
                    _buildingPlayer.TryRemove();
            }

            // Mining starts last, after the direction update above, so a new swing uses this
            // frame's direction.
            if (miningHeld && !_character.IsMining)
                _character.TryMining(_character.MiningDirection);
        }

        /// <summary>
        /// Vertical input wins over horizontal, so (0.7, -0.3) gives (0, -1). The result is one of
        /// the four cardinal directions or zero.
        /// </summary>
        private static Vector2 GetMiningDirection(Vector2 input)
        {
            if (!Mathf.Approximately(input.y, 0f))
                return new Vector2(0f, Mathf.Sign(input.y));

            if (!Mathf.Approximately(input.x, 0f))
                return new Vector2(Mathf.Sign(input.x), 0f);

            return Vector2.zero;
        }
    }
}
