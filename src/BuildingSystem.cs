/*
 * Places buildings on a tile grid inside a bounded forge area. Each building is either tiles on a
 * tilemap or a prefab instance, and an occupancy dictionary keyed by cell records what is built.
 * BeginPlacement starts an interactive mode, and Update then moves a cursor cell, redraws a green
 * or red preview, and removes, confirms or cancels. Confirming goes through TryBuild, which merges
 * two one-cell buildings when they combine; otherwise it checks CanBuild and then calls Build.
 * While placement runs, player input is blocked and the forge camera follows a helper target with
 * extra zoom. When placement ends, input is restored and the camera eases back.
 */
using Core.Infrastructure.Foundation;
using GamePlay;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.Tilemaps;
using Unity.Cinemachine;
using System;
using System.Collections.Generic;
using System.Linq;

public class BuildingSystem : Singleton<BuildingSystem>
{
    [Header("Grid")]
    [SerializeField] private Grid grid;

    [Header("Tilemaps")]
    [SerializeField] private Tilemap groundTilemap;
    [SerializeField] private Tilemap buildingTilemap;
    [SerializeField] private Tilemap previewTilemap;

    [Header("Building")]
    [SerializeField] private Building selectedBuilding;

    [Header("Placement Controls")]
    [SerializeField, Min(0f)] private float moveRepeatDelay = 0.35f;
    /// <summary>
    /// Gap between repeated moves once the delay has passed. Also in unscaled seconds.
    /// </summary>
    [SerializeField, Min(0.01f)] private float moveRepeatInterval = 0.08f;

    [Header("Placement Camera")]
    [SerializeField] private CinemachineCamera forgeCamera;
    [SerializeField] private Collider2D forgeBounds;
    /// <summary>
    /// Added to the camera's recorded orthographic size while placing, so the view widens around
    /// the cursor.
    /// </summary>
    [SerializeField, Min(0f)] private float placementZoomOut = 0.75f;
    [SerializeField, Min(0.01f)] private float placementCameraSmoothTime = 0.25f;

    [Header("Prefabs")]
    [SerializeField] private Transform buildingsRoot;

    /// <summary>
    /// Maps every cell a building covers to the same PlacedBuilding object. Any of those cells
    /// therefore leads back to the whole footprint. Entries from scene buildings carry a null
    /// Building.
    /// </summary>
    private readonly Dictionary<Vector3Int, PlacedBuilding> _occupied = new Dictionary<Vector3Int, PlacedBuilding>();
    private GameObject _prefabPreview;
    private Building _previewBuilding;
    private SpriteRenderer[] _prefabPreviewRenderers;

    [FormerlySerializedAs("modeMouseBuilding")]
    [SerializeField] private bool placementMode = false;
    /// <summary>
    /// Cursor cell, treated as the bottom-centre cell of the footprint. GetBuildingOrigin turns it
    /// into the bottom-left origin.
    /// </summary>
    private Vector3Int _placementCell;
    private Vector3Int _heldMoveDirection;
    private float _nextMoveTime;
    private PlayerInputController _blockedPlayerInput;
    private bool _playerInputWasBlocked;
    /// <summary>
    /// Frame on which placement began. Update ignores that frame. A value of -1 means no placement
    /// is active.
    /// </summary>
    private int _placementStartedFrame = -1;
    private Action _placementCancelled;
    private Transform _placementCameraTarget;
    private Transform _defaultCameraTarget;
    /// <summary>
    /// Orthographic size captured when the placement camera starts. It is restored when the camera
    /// returns.
    /// </summary>
    private float _defaultOrthographicSize;
    private bool _placementCameraActive;
    /// <summary>
    /// True while the camera is easing back to its default target and zoom, before it is handed
    /// back.
    /// </summary>
    private bool _placementCameraReturning;
    private Vector3 _placementCameraDesiredPosition;
    private Vector3 _placementCameraVelocity;
    private float _placementZoomVelocity;

    public bool IsPlacementMode => placementMode;

    public bool DebugEnsureBuilding(Building building)
    {
        // Scans the forge area row by row, starting at the bottom, and builds the given building
        // at the first free cell. Returns true if the building was already placed or has just been
        // built. Unlike IsInsideForgeBounds, a missing forgeBounds makes this return false.
        ResolvePlacementReferences();
        if (building == null || grid == null || forgeBounds == null || groundTilemap == null || buildingTilemap == null)
            return false;

        if (HasPlacedBuilding(building))
            return true;

        Vector3Int forgeMinCell = grid.WorldToCell(forgeBounds.bounds.min);
        Vector3Int forgeMaxCell = grid.WorldToCell(forgeBounds.bounds.max);

        for (int y = forgeMinCell.y; y <= forgeMaxCell.y; y++)
        {
            for (int x = forgeMinCell.x; x <= forgeMaxCell.x; x++)
            {
                Vector3Int cell = new Vector3Int(x, y);
                // Skips cells where placing would merge into an existing building. Without this,
                // CanBuild would accept such a cell, and Build would put the building on top of
                // the existing one rather than beside it.
                if (TryGetCombination(cell, building, out _, out _))
                    continue;

                if (!CanBuild(cell, building))
                    continue;

                // Build is called directly rather than TryBuild, so no combination is attempted
                // here.
                Build(cell, building);
                return true;
            }
        }

        return false;
    }

    public bool HasPlacedBuilding(Building building)
    {
        // Tile-only buildings have no instance, so the registered cells are what is looked up.
        return building != null && _occupied.Values.Any(placedBuilding => placedBuilding.Building == building);
    }

    /// <summary>
    /// Returns the first matching placed building that has a GameObject. Tile-only buildings
    /// without an overlay have none, so they give null.
    /// </summary>
    public GameObject GetPlacedBuildingInstance(Building building)
    {
        if (building == null)
            return null;

        foreach (PlacedBuilding placedBuilding in _occupied.Values)
        {
            if (placedBuilding.Building == building && placedBuilding.Instance != null)
                return placedBuilding.Instance;
        }

        return null;
    }

    public void SetSelectedBuilding(Building building)
    {
        selectedBuilding = building;
    }

    public void BeginPlacement(Building building, Vector3 startWorldPosition, Action placementCancelled = null)
    {
        if (building == null) return;

        selectedBuilding = building;
        // The start cell is clamped into the forge area before anything else reads it. This way
        // the preview and camera never begin outside the bounds.
        _placementCell = grid.WorldToCell(startWorldPosition);
        _placementCell = FindClosestValidPlacementCell(_placementCell, selectedBuilding);
        _placementStartedFrame = Time.frameCount;
        placementMode = true;
        _placementCancelled = placementCancelled;
        ResetMoveRepeat();
        CaptureAndBlockPlayerInput();
        StartPlacementCamera();
        // The preview is drawn at once. Update only redraws after a move or a removal.
        UpdatePreview(GetBuildingOrigin(_placementCell, selectedBuilding));
    }

    protected override void Awake()
    {
        base.Awake();
        // Resolved in Awake so later calls find forgeCamera and forgeBounds when they are not
        // assigned in the inspector.
        ResolvePlacementReferences();
    }

    private void Start()
    {
        // Runs in Start so that grid and the other serialized references are set up before cells
        // are computed.
        RegisterSceneBuildings();
    }

    private void RegisterSceneBuildings()
    {
        // Only direct children of buildingsRoot are visited. A child counts if a Collider2D exists
        // anywhere beneath it. Prefabs built later are not registered here, because RegisterCells
        // handles them.
        foreach (Transform child in buildingsRoot)
        {
            Collider2D collider = child.GetComponentInChildren<Collider2D>();
            if (collider == null) continue;

            RegisterSceneBuilding(child.gameObject, collider);
        }
    }

    private void RegisterSceneBuilding(GameObject instance, Collider2D collider)
    {
        Vector3 min = collider.bounds.min;
        // Pulls the max corner just inside the collider. Without this, a collider ending exactly
        // on a cell edge would claim the next cell. For example, with cell size 1, bounds from 0
        // to 2 map to cells 0 to 1 instead of 0 to 2.
        Vector3 max = collider.bounds.max - new Vector3(0.001f, 0.001f);
        Vector3Int minCell = grid.WorldToCell(min);
        Vector3Int maxCell = grid.WorldToCell(max);
        // The Building is null. CanBuild still treats these cells as occupied, but TryRemoveCell
        // refuses them and TryGetCombination never merges with them.
        var placedBuilding = new PlacedBuilding(null, minCell, instance);

        for (int y = minCell.y; y <= maxCell.y; y++)
        {
            for (int x = minCell.x; x <= maxCell.x; x++)
            {
                Vector3Int cell = new Vector3Int(x, y);
                _occupied[cell] = placedBuilding;
            }
        }
    }

    void Update()
    {
        if (!placementMode) return;

        Vector3Int origin = GetBuildingOrigin(_placementCell, selectedBuilding);

        // Skips the frame on which BeginPlacement ran. Input from that frame therefore cannot
        // confirm, cancel or move the new placement straight away.
        if (Time.frameCount == _placementStartedFrame) return;

        if (InputS.ConsumeCancelPressed())
        {
            CancelPlacement();
            return;
        }

        if (UpdatePlacementMovement())
        {
            origin = GetBuildingOrigin(_placementCell, selectedBuilding);
            UpdatePreview(origin);
        }
        // The camera target follows the footprint every frame, not only after a move, so it also
        // tracks after a removal or a restart.
        UpdatePlacementCameraTarget(origin, selectedBuilding);

        // Removal targets the cursor cell, which is the bottom-centre cell, not the origin. The
        // preview is redrawn because the free cells changed.
        if (InputS.WasRemoveBuildingPressed() && TryRemoveCell(_placementCell))
        {
            UpdatePreview(origin);
        }

        // Confirming uses the origin computed above. The remove step may have changed occupancy,
        // but it does not change the origin.
        if (InputS.ConsumeConfirmPressed())
            TryPlaceSelectedBuilding(origin);
    }

    private void OnDisable()
    {
        // Snaps the camera straight back to its default target and zoom. The preview objects and
        // tiles are also cleared.
        StopPlacementCamera(immediate: true);
        DestroyPrefabPreview();
        if (previewTilemap != null)
            previewTilemap.ClearAllTiles();
        ResetMoveRepeat();
    }

    protected override void OnDestroy()
    {
        // The camera is snapped back and player input unblocked before the singleton base runs its
        // own teardown.
        StopPlacementCamera(immediate: true);
        RestorePlayerInput();
        base.OnDestroy();
    }

    private void LateUpdate()
    {
        // Runs in LateUpdate so the camera target moves after Update has set this frame's desired
        // position.
        UpdatePlacementCamera();
    }

    private bool UpdatePlacementMovement()
    {
        // A direction newly pressed this frame moves the cursor at once and arms the initial
        // repeat delay.
        Vector3Int currentDirection = ToPlacementDirection(InputS.GetPressedNavigationDirection());
        if (currentDirection != Vector3Int.zero)
        {
            bool moved = MovePlacementCell(currentDirection);
            _heldMoveDirection = currentDirection;
            _nextMoveTime = Time.unscaledTime + moveRepeatDelay;
            return moved;
        }

        // With nothing held, the repeat state is cleared, so the next press moves immediately.
        Vector3Int heldDirection = ToPlacementDirection(InputS.GetHeldNavigationDirection());
        if (heldDirection == Vector3Int.zero)
        {
            ResetMoveRepeat();
            return false;
        }

        // Changing the held direction without a fresh press also moves at once and restarts the
        // delay.
        if (heldDirection != _heldMoveDirection)
        {
            bool moved = MovePlacementCell(heldDirection);
            _heldMoveDirection = heldDirection;
            _nextMoveTime = Time.unscaledTime + moveRepeatDelay;
            return moved;
        }

        // Uses unscaled time, so repeats still work when the game's time scale is zero. With delay
        // 0.35 and interval 0.08, a press at 0 moves once, then again at 0.35, 0.43, 0.51 and so
        // on.
        if (Time.unscaledTime < _nextMoveTime)
            return false;

        bool repeatedMove = MovePlacementCell(heldDirection);
        _nextMoveTime = Time.unscaledTime + moveRepeatInterval;
        return repeatedMove;
    }

    private static Vector3Int ToPlacementDirection(Vector2Int direction)
    {
        return new Vector3Int(direction.x, direction.y, 0);
    }

    /// <summary>
    /// Rejects a step only when the new footprint would leave the forge bounds. Occupied or blocked
    /// cells are still allowed, and the preview shows them in red.
    /// </summary>
    private bool MovePlacementCell(Vector3Int direction)
    {
        Vector3Int nextCell = _placementCell + direction;
        Vector3Int nextOrigin = GetBuildingOrigin(nextCell, selectedBuilding);
        if (!IsInsideForgeBounds(nextOrigin, selectedBuilding))
            return false;

        _placementCell = nextCell;
        return true;
    }

    private void ResetMoveRepeat()
    {
        _heldMoveDirection = Vector3Int.zero;
        _nextMoveTime = 0f;
    }

    private void TryPlaceSelectedBuilding(Vector3Int origin)
    {
        if (!TryBuild(origin, selectedBuilding, restrictToForgeBounds: true)) return;

        // The selected building is copied first because FinishPlacement sets selectedBuilding to
        // null. Spend receives the selected building even when a combination was built instead.
        Building placedBuilding = selectedBuilding;
        FinishPlacement();
        BuildingMenu.I?.Spend(placedBuilding);
    }

    private void CancelPlacement()
    {
        // The callback is copied before FinishPlacement clears it. When a callback is supplied, it
        // takes the place of reopening the building menu.
        Action placementCancelled = _placementCancelled;
        FinishPlacement();
        if (placementCancelled != null)
        {
            placementCancelled();
            return;
        }

        BuildingMenu.I?.Open();
    }

    private void FinishPlacement()
    {
        placementMode = false;
        selectedBuilding = null;
        _placementCancelled = null;
        _placementStartedFrame = -1;
        DestroyPrefabPreview();
        previewTilemap.ClearAllTiles();
        ResetMoveRepeat();
        // Called without immediate, so the camera eases back over later LateUpdate frames instead
        // of jumping.
        StopPlacementCamera();
        RestorePlayerInput();
    }

    private void ResolvePlacementReferences()
    {
        // Objects are looked up by name only when the inspector left the references empty. Each
        // later call repeats the search while they are still missing.
        if (forgeCamera == null)
        {
            GameObject cameraObject = GameObject.Find("CinemachineCameraForge");
            forgeCamera = cameraObject != null ? cameraObject.GetComponent<CinemachineCamera>() : null;
        }

        if (forgeBounds == null)
        {
            GameObject boundsObject = GameObject.Find("CameraBoundsForge");
            forgeBounds = boundsObject != null ? boundsObject.GetComponent<Collider2D>() : null;
        }
    }

    private void StartPlacementCamera()
    {
        ResolvePlacementReferences();
        if (forgeCamera == null)
            return;

        // The helper target is created once, parented to this object, and reused by later
        // placements.
        if (_placementCameraTarget == null)
        {
            GameObject targetObject = new GameObject("BuildingCameraTarget");
            targetObject.transform.SetParent(transform);
            _placementCameraTarget = targetObject.transform;
        }

        // Defaults are captured only when the camera is not already active. If placement restarts
        // while the camera is still returning, the zoomed-out size is therefore not recorded as
        // the default.
        if (!_placementCameraActive)
        {
            _defaultCameraTarget = forgeCamera.Target.TrackingTarget;
            _defaultOrthographicSize = forgeCamera.Lens.OrthographicSize;

            // The helper starts at the current target's position, so the camera glides from where
            // it was instead of jumping.
            if (_defaultCameraTarget != null)
                _placementCameraTarget.position = _defaultCameraTarget.position;

            _placementCameraVelocity = Vector3.zero;
            _placementZoomVelocity = 0f;
        }

        Vector3Int origin = GetBuildingOrigin(_placementCell, selectedBuilding);
        UpdatePlacementCameraTarget(origin, selectedBuilding);
        forgeCamera.Target.TrackingTarget = _placementCameraTarget;
        _placementCameraActive = true;
        _placementCameraReturning = false;
    }

    private void UpdatePlacementCameraTarget(Vector3Int origin, Building building)
    {
        if (_placementCameraTarget == null || building == null) return;

        Vector2Int size = GetBuildingSize(building);
        Vector3 min = grid.CellToWorld(origin);
        // Centre of the footprint in world space. With cell size 1, origin (4,2) and size 3 by 1,
        // the corners are (4,2) and (7,3), giving a centre of (5.5, 2.5). The target's own z is
        // kept.
        Vector3 max = grid.CellToWorld(origin + new Vector3Int(size.x, size.y));
        Vector3 center = (min + max) * 0.5f;
        _placementCameraDesiredPosition = new Vector3(center.x, center.y, _placementCameraTarget.position.z);
    }

    private void UpdatePlacementCamera()
    {
        if (!_placementCameraActive || forgeCamera == null)
            return;

        // While returning, the goal is wherever the default target is this frame, so a moving
        // target is followed until the handoff.
        if (_placementCameraReturning && _defaultCameraTarget != null)
            _placementCameraDesiredPosition = _defaultCameraTarget.position;

        float deltaTime = Time.unscaledDeltaTime;
        _placementCameraTarget.position = Vector3.SmoothDamp(
            _placementCameraTarget.position,
            _placementCameraDesiredPosition,
            ref _placementCameraVelocity,
            placementCameraSmoothTime,
            Mathf.Infinity,
            deltaTime);

        // Placing aims for the default size plus placementZoomOut. Returning aims for the default
        // size alone.
        float desiredZoom = _placementCameraReturning ? _defaultOrthographicSize : _defaultOrthographicSize + placementZoomOut;
        forgeCamera.Lens.OrthographicSize = Mathf.SmoothDamp(
            forgeCamera.Lens.OrthographicSize,
            desiredZoom,
            ref _placementZoomVelocity,
            placementCameraSmoothTime,
            Mathf.Infinity,
            deltaTime);

        // Hands the camera back once the helper is within 0.01 units of the goal (a squared
        // distance of 0.0001) and the zoom is within 0.001 of the default.
        if (_placementCameraReturning &&
            Vector3.SqrMagnitude(_placementCameraTarget.position - _placementCameraDesiredPosition) < 0.0001f &&
            Mathf.Abs(forgeCamera.Lens.OrthographicSize - _defaultOrthographicSize) < 0.001f)
        {
            StopPlacementCamera(immediate: true);
        }
    }

    private void StopPlacementCamera(bool immediate = false)
    {
        // Does nothing if the placement camera never started, so calling this repeatedly from
        // FinishPlacement, OnDisable and OnDestroy is harmless.
        if (!_placementCameraActive || forgeCamera == null)
            return;

        if (!immediate)
        {
            _placementCameraReturning = true;
            return;
        }

        forgeCamera.Target.TrackingTarget = _defaultCameraTarget;
        forgeCamera.Lens.OrthographicSize = _defaultOrthographicSize;
        _placementCameraActive = false;
        _placementCameraReturning = false;
        _placementCameraVelocity = Vector3.zero;
        _placementZoomVelocity = 0f;
    }

    private void CaptureAndBlockPlayerInput()
    {
        // If input is already captured, nothing is done. A second capture would otherwise record
        // the blocked state this code set as the state to restore.
        if (_blockedPlayerInput != null) return;

        _blockedPlayerInput = PlayerInputController.I;
        if (_blockedPlayerInput == null) return;

        // The earlier blocked state is saved so that RestorePlayerInput puts it back rather than
        // always unblocking.
        _playerInputWasBlocked = _blockedPlayerInput.IsInputBlocked;
        _blockedPlayerInput.SetBlockInput(true, true);
    }

    private void RestorePlayerInput()
    {
        if (_blockedPlayerInput == null) return;

        _blockedPlayerInput.SetBlockInput(_playerInputWasBlocked, true);
        _blockedPlayerInput = null;
    }

    /// <summary>
    /// Turns the cursor cell into the footprint's bottom-left cell by shifting left half the width.
    /// The row stays the same. Width 3 at x=5 gives origin 4, covering 4 to 6. Width 4 gives origin
    /// 3, covering 3 to 6, so the cursor sits right of the middle.
    /// </summary>
    private Vector3Int GetBuildingOrigin(Vector3Int centerCell, Building building)
    {
        if (building == null)
            return centerCell;

        Vector2Int size = GetBuildingSize(building);
        int originX = centerCell.x - (size.x / 2);

        return new Vector3Int(originX, centerCell.y, centerCell.z);
    }

    /// <summary>
    /// Checks in order: the forge bounds if asked, then a possible combination, which succeeds at
    /// once. Next, every covered cell must be free of ground tiles, building tiles and registered
    /// occupants. Last, a building that needs a floor must have ground under each covered
    /// bottom-row cell.
    /// </summary>
    private bool CanBuild(Vector3Int origin, Building building, bool restrictToForgeBounds = true)
    {
        if (building == null) return false;
        if (restrictToForgeBounds && !IsInsideForgeBounds(origin, building)) return false;
        if (TryGetCombination(origin, building, out _, out _)) return true;

        Vector2Int buildingSize = GetBuildingSize(building);

        for (int y = 0; y < buildingSize.y; y++)
        {
            for (int x = 0; x < buildingSize.x; x++)
            {
                if (!OccupiesCell(building, x, y))
                    continue;

                Vector3Int cell = origin + new Vector3Int(x, y);

                if (groundTilemap.HasTile(cell))
                    return false;

                if (buildingTilemap.HasTile(cell))
                    return false;

                if (_occupied.ContainsKey(cell))
                    return false;
            }
        }
        // Only bottom-row cells the building actually covers are checked. A tile building with a
        // gap in its bottom row needs no floor under the gap.
        if (building.RequiresFloor)
        {
            for (int x = 0; x < buildingSize.x; x++)
            {
                if (!OccupiesCell(building, x, 0))
                    continue;

                Vector3Int belowCell = origin + new Vector3Int(x, -1);
                if (!groundTilemap.HasTile(belowCell))
                    return false;
            }
        }

        return true;
    }

    private bool TryBuild(Vector3Int origin, Building building, bool restrictToForgeBounds = true)
    {
        if (building == null || (restrictToForgeBounds && !IsInsideForgeBounds(origin, building))) return false;

        // A combination replaces the one-cell building already in the cell with the combined
        // result. The incoming building itself is not built.
        if (TryGetCombination(origin, building, out PlacedBuilding existing, out Building combination))
        {
            RemoveBuilding(existing);
            Build(origin, combination);
            return true;
        }

        if (!CanBuild(origin, building, restrictToForgeBounds)) return false;

        Build(origin, building);
        return true;
    }

    /// <summary>
    /// Builds at a world position with no forge-bounds limit. Combination and occupancy rules still
    /// apply.
    /// </summary>
    public bool TryBuildInMine(Vector3 worldPosition, Building building)
    {
        Vector3Int centerCell = grid.WorldToCell(worldPosition);
        Vector3Int origin = GetBuildingOrigin(centerCell, building);
        return TryBuild(origin, building, restrictToForgeBounds: false);
    }

    private bool IsInsideForgeBounds(Vector3Int origin, Building building)
    {
        if (building == null)
            return false;

        ResolvePlacementReferences();
        // Without a bounds collider, every position is accepted.
        if (forgeBounds == null)
            return true;

        Vector2Int size = GetBuildingSize(building);
        Vector3 min = grid.CellToWorld(origin);
        Vector3 max = grid.CellToWorld(origin + new Vector3Int(size.x, size.y));
        // The four footprint corners are pulled 0.001 inside. Corners that lie exactly on the
        // collider's edge would otherwise depend on how the edge is tested.
        Vector2 shrinkMin = new Vector2(min.x + 0.001f, min.y + 0.001f);
        Vector2 shrinkMax = new Vector2(max.x - 0.001f, max.y - 0.001f);

        return forgeBounds.OverlapPoint(shrinkMin) &&
            forgeBounds.OverlapPoint(new Vector2(shrinkMax.x, shrinkMin.y)) &&
            forgeBounds.OverlapPoint(new Vector2(shrinkMin.x, shrinkMax.y)) &&
            forgeBounds.OverlapPoint(shrinkMax);
    }

    /// <summary>
    /// Returns the cell itself when its footprint already fits. Otherwise it scans the bounds' cell
    /// range plus a one-cell margin for the fitting cell nearest by squared distance. On ties, the
    /// first one found wins, with lower rows first, then lower columns. If none fits, the desired
    /// cell is returned unchanged.
    /// </summary>
    private Vector3Int FindClosestValidPlacementCell(Vector3Int desiredCell, Building building)
    {
        Vector3Int desiredOrigin = GetBuildingOrigin(desiredCell, building);
        if (IsInsideForgeBounds(desiredOrigin, building) || forgeBounds == null)
            return desiredCell;

        Bounds bounds = forgeBounds.bounds;
        Vector3Int minCell = grid.WorldToCell(bounds.min);
        Vector3Int maxCell = grid.WorldToCell(bounds.max);
        Vector3Int bestCell = desiredCell;
        float bestDistance = Mathf.Infinity;

        for (int y = minCell.y - 1; y <= maxCell.y + 1; y++)
        {
            for (int x = minCell.x - 1; x <= maxCell.x + 1; x++)
            {
                Vector3Int candidate = new Vector3Int(x, y, desiredCell.z);
                Vector3Int candidateOrigin = GetBuildingOrigin(candidate, building);
                if (!IsInsideForgeBounds(candidateOrigin, building))
                    continue;

                float distance = (candidate - desiredCell).sqrMagnitude;
                if (distance >= bestDistance)
                    continue;

                bestCell = candidate;
                bestDistance = distance;
            }
        }

        return bestCell;
    }

    private bool TryGetCombination(Vector3Int origin, Building building, out PlacedBuilding existing, out Building combination)
    {
        existing = null;
        combination = null;

        // Combination only applies between two one-by-one buildings. Both orders of TryCombineWith
        // are tried, so a recipe defined on either side is found.
        if (building == null || GetBuildingSize(building) != Vector2Int.one)
            return false;

        if (!_occupied.TryGetValue(origin, out existing) || existing.Building == null || GetBuildingSize(existing.Building) != Vector2Int.one)
            return false;

        return building.TryCombineWith(existing.Building, out combination) || existing.Building.TryCombineWith(building, out combination);
    }

    private void Build(Vector3Int origin, Building building)
    {
        GameObject instance = null;

        // A prefab building is only instantiated. A tile building writes its tiles and can also
        // get an overlay object.
        if (building.HasPrefab)
        {
            instance = BuildPrefab(origin, building);
        }
        else
        {
            BuildTiles(origin, building);

            if (building.HasOverlayPrefab)
                instance = BuildOverlayPrefab(origin, building);
        }

        var placedBuilding = new PlacedBuilding(building, origin, instance);
        RegisterCells(placedBuilding);
    }

    /// <summary>
    /// Cells whose tile is null are left empty. OccupiesCell uses the same test, so those cells
    /// also stay unregistered.
    /// </summary>
    private void BuildTiles(Vector3Int origin, Building building)
    {
        Vector2Int buildingSize = GetBuildingSize(building);

        for (int y = 0; y < buildingSize.y; y++)
        {
            for (int x = 0; x < buildingSize.x; x++)
            {
                TileBase tile = building.GetTile(x, y);
                if (tile == null)
                    continue;

                Vector3Int cell = origin + new Vector3Int(x, y);
                buildingTilemap.SetTile(cell, tile);
            }
        }
    }

    private GameObject BuildPrefab(Vector3Int origin, Building building)
    {
        Vector3 position = GetBuildingPosition(origin, building);
        return Instantiate(
            building.Prefab,
            position,
            Quaternion.identity,
            buildingsRoot
        );
    }

    /// <summary>
    /// The overlay is centred on the footprint. Unlike prefabs, it is not offset by any sprite
    /// bounds.
    /// </summary>
    private GameObject BuildOverlayPrefab(Vector3Int origin, Building building)
    {
        Vector2Int size = GetBuildingSize(building);
        Vector3 min = grid.CellToWorld(origin);
        Vector3 max = grid.CellToWorld(origin + new Vector3Int(size.x, size.y));
        Vector3 position = (min + max) * 0.5f;

        return Instantiate(
            building.OverlayPrefab,
            position,
            Quaternion.identity,
            buildingsRoot
        );
    }

    /// <summary>
    /// A tile building uses its declared Size. A prefab building's size comes from its box
    /// collider, rounded up to whole cells with a minimum of 1. A width of 2.5 on 1-unit cells
    /// gives 3, and 0.2 gives 1.
    /// </summary>
    private Vector2Int GetBuildingSize(Building building)
    {
        if (!building.HasPrefab)
            return building.Size;

        Bounds bounds = GetPrefabColliderBounds(building);

        return new Vector2Int(
            Mathf.Max(1, Mathf.CeilToInt(bounds.size.x / grid.cellSize.x)),
            Mathf.Max(1, Mathf.CeilToInt(bounds.size.y / grid.cellSize.y))
        );
    }

    private Bounds GetPrefabColliderBounds(Building building)
    {
        // With no BoxCollider2D, a unit box is returned, so the building takes one cell on each
        // axis.
        BoxCollider2D collider = building.Prefab.GetComponentInChildren<BoxCollider2D>();
        if (collider == null)
            return new Bounds(Vector3.zero, Vector3.one);

        // The collider's centre is expressed in the prefab root's space. Size is scaled by the
        // collider transform's lossy scale.
        Vector3 center = building.Prefab.transform.InverseTransformPoint(
            collider.transform.TransformPoint(collider.offset)
        );
        Vector3 size = Vector3.Scale(collider.size, collider.transform.lossyScale);

        return new Bounds(center, size);
    }

    private Bounds GetPrefabBounds(Building building)
    {
        SpriteRenderer renderer = building.Prefab.GetComponentInChildren<SpriteRenderer>();

        if (renderer == null || renderer.sprite == null)
            return new Bounds(Vector3.zero, Vector3.one);

        Bounds localBounds = renderer.sprite.bounds;

        Vector3 min = localBounds.min;
        Vector3 max = localBounds.max;

        Transform prefabRoot = building.Prefab.transform;
        // All four sprite corners are mapped into root space and wrapped in a box. Any offset,
        // scale or flip on the renderer's transform is then reflected in the bounds.
        Vector3 bottomLeft = prefabRoot.InverseTransformPoint(renderer.transform.TransformPoint(new Vector3(min.x, min.y)));
        Vector3 bottomRight = prefabRoot.InverseTransformPoint(renderer.transform.TransformPoint(new Vector3(max.x, min.y)));
        Vector3 topLeft = prefabRoot.InverseTransformPoint(renderer.transform.TransformPoint(new Vector3(min.x, max.y)));
        Vector3 topRight = prefabRoot.InverseTransformPoint(renderer.transform.TransformPoint(new Vector3(max.x, max.y)));

        Bounds rootBounds = new Bounds(bottomLeft, Vector3.zero);
        rootBounds.Encapsulate(bottomRight);
        rootBounds.Encapsulate(topLeft);
        rootBounds.Encapsulate(topRight);

        return rootBounds;
    }

    /// <summary>
    /// Footprint size comes from the collider, while placement uses the sprite bounds. Center
    /// aligns the sprite's centre to the footprint centre. Otherwise the sprite's bottom sits on
    /// the footprint's bottom edge, centred horizontally. For a footprint spanning (4,2) to (7,3)
    /// and a sprite with centre (0, 0.5) and min.y -0.25, bottom alignment gives (5.5, 2.25).
    /// </summary>
    private Vector3 GetBuildingPosition(Vector3Int origin, Building building)
    {
        Vector2Int size = GetBuildingSize(building);
        Bounds prefabBounds = GetPrefabBounds(building);

        Vector3 min = grid.CellToWorld(origin);
        Vector3 max = grid.CellToWorld(origin + new Vector3Int(size.x, size.y));

        Vector3 cellCenter = (min + max) * 0.5f;

        Vector3 position;

        if (building.Alignment == BuildingAlignment.Center)
        {
            position = new Vector3(
                cellCenter.x - prefabBounds.center.x,
                cellCenter.y - prefabBounds.center.y,
                min.z
            );
        }
        else
        {
            position = new Vector3(
                cellCenter.x - prefabBounds.center.x,
                min.y - prefabBounds.min.y,
                min.z
            );
        }

        return position;
    }

    /// <summary>
    /// Prefabs fill their whole rectangle. Tile buildings cover only cells that have a tile, so
    /// gaps stay free for others.
    /// </summary>
    private bool OccupiesCell(Building building, int x, int y)
    {
        if (building.HasPrefab)
            return true;

        return building.GetTile(x, y) != null;
    }

    /// <summary>
    /// The same PlacedBuilding object is stored for every cell, so removal from any one cell finds
    /// the whole footprint. Writing overwrites any entry already present.
    /// </summary>
    private void RegisterCells(PlacedBuilding placedBuilding)
    {
        Building building = placedBuilding.Building;
        Vector3Int origin = placedBuilding.Origin;
        Vector2Int buildingSize = GetBuildingSize(building);

        for (int y = 0; y < buildingSize.y; y++)
        {
            for (int x = 0; x < buildingSize.x; x++)
            {
                if (!OccupiesCell(building, x, y))
                    continue;

                Vector3Int cell = origin + new Vector3Int(x, y);
                _occupied[cell] = placedBuilding;
            }
        }
    }

    public bool TryRemove(Vector3 worldPosition)
    {
        Vector3Int cell = grid.WorldToCell(worldPosition);
        return TryRemoveCell(cell);
    }

    private bool TryRemoveCell(Vector3Int cell)
    {
        // Registered cells take priority. Scene-registered buildings have no Building and cannot
        // be removed.
        if (_occupied.TryGetValue(cell, out var placedBuilding))
        {
            if (placedBuilding.Building == null) return false;

            RemoveBuilding(placedBuilding);
            return true;
        }

        // Clears a building tile that exists without a registration.
        if (buildingTilemap.HasTile(cell))
        {
            buildingTilemap.SetTile(cell, null);
            return true;
        }

        return false;
    }

    private void RemoveBuilding(PlacedBuilding placedBuilding)
    {
        Building building = placedBuilding.Building;
        Vector3Int origin = placedBuilding.Origin;
        // The footprint is recomputed at removal time. For prefabs this reads the collider again,
        // so it only matches if that collider has not changed since building.
        Vector2Int buildingSize = GetBuildingSize(building);

        // Prefab: limpa só do dicionário
        // Tile: limpa do dicionário + tilemap
        for (int y = 0; y < buildingSize.y; y++)
        {
            for (int x = 0; x < buildingSize.x; x++)
            {
                if (!OccupiesCell(building, x, y))
                    continue;

                Vector3Int cell = origin + new Vector3Int(x, y);

                _occupied.Remove(cell);
                if (!building.HasPrefab)
                    buildingTilemap.SetTile(cell, null);
            }
        }
        // The GameObject is destroyed after the cells are freed. This covers both prefab instances
        // and overlays.
        if (placedBuilding.Instance != null)
            Destroy(placedBuilding.Instance);
    }

    private void UpdatePreview(Vector3Int origin)
    {
        // Preview tiles are cleared on every call, so only the current footprint is ever shown.
        previewTilemap.ClearAllTiles();

        if (selectedBuilding == null)
        {
            DestroyPrefabPreview();
            return;
        }

        // CanBuild is called with the bounds check on, which is the same test confirming uses, so
        // the colour matches the result of pressing confirm.
        bool canBuild = CanBuild(origin, selectedBuilding);

        if (selectedBuilding.HasPrefab)
        {
            UpdatePrefabPreview(origin, selectedBuilding, canBuild);
            return;
        }

        DestroyPrefabPreview();
        UpdateTilePreview(origin, selectedBuilding, canBuild);
    }

    private void UpdateTilePreview(Vector3Int origin, Building building, bool canBuild)
    {
        previewTilemap.color = canBuild
            ? new Color(0.5f, 1f, 0.5f, 0.5f)
            : new Color(1f, 0.5f, 0.5f, 0.5f);

        Vector2Int buildingSize = GetBuildingSize(building);

        for (int y = 0; y < buildingSize.y; y++)
        {
            for (int x = 0; x < buildingSize.x; x++)
            {
                TileBase tile = building.GetTile(x, y);
                if (tile == null)
                    continue;

                Vector3Int cell = origin + new Vector3Int(x, y);
                previewTilemap.SetTile(cell, tile);
            }
        }
    }

    private void UpdatePrefabPreview(Vector3Int origin, Building building, bool canBuild)
    {
        // The preview instance is reused while the building stays the same. It is only created
        // again when the selection changes.
        if (_prefabPreview == null || _previewBuilding != building)
            CreatePrefabPreview(building);

        _prefabPreview.transform.position = GetBuildingPosition(origin, building);

        Color color = canBuild
            ? new Color(0.5f, 1f, 0.5f, 0.6f)
            : new Color(1f, 0.5f, 0.5f, 0.6f);

        foreach (SpriteRenderer renderer in _prefabPreviewRenderers)
            renderer.color = color;
    }

    /// <summary>
    /// Creates an inert copy of the prefab for previewing. Its colliders, rigidbodies and scripts
    /// are switched off, so it neither collides nor runs game logic. A SortingGroup copies the
    /// preview tilemap's sorting layer and order.
    /// </summary>
    private void CreatePrefabPreview(Building building)
    {
        DestroyPrefabPreview();

        _prefabPreview = Instantiate(building.Prefab, buildingsRoot);
        _previewBuilding = building;
        _prefabPreviewRenderers = _prefabPreview.GetComponentsInChildren<SpriteRenderer>();

        TilemapRenderer tilemapRenderer = previewTilemap.GetComponent<TilemapRenderer>();
        if (tilemapRenderer != null)
        {
            SortingGroup group = _prefabPreview.AddComponent<SortingGroup>();
            group.sortingLayerID = tilemapRenderer.sortingLayerID;
            group.sortingOrder = tilemapRenderer.sortingOrder;
        }

        foreach (Collider2D collider in _prefabPreview.GetComponentsInChildren<Collider2D>())
            collider.enabled = false;

        foreach (Rigidbody2D body in _prefabPreview.GetComponentsInChildren<Rigidbody2D>())
            body.simulated = false;

        foreach (MonoBehaviour behaviour in _prefabPreview.GetComponentsInChildren<MonoBehaviour>())
            behaviour.enabled = false;
    }

    private void DestroyPrefabPreview()
    {
        // The renderer array is reset even when no preview exists, so stale references never
        // survive.
        if (_prefabPreview == null)
        {
            _prefabPreviewRenderers = null;
            return;
        }

        Destroy(_prefabPreview);
        _prefabPreview = null;
        _previewBuilding = null;
        _prefabPreviewRenderers = null;
    }

    /// <summary>
    /// One placed building. Building is null for pre-existing scene objects, and Instance is null
    /// for tile buildings without an overlay.
    /// </summary>
    private sealed class PlacedBuilding
    {
        public Building Building { get; }
        public Vector3Int Origin { get; }
        public GameObject Instance { get; }

        public PlacedBuilding(Building building, Vector3Int origin, GameObject instance)
        {
            Building = building;
            Origin = origin;
            Instance = instance;
        }
    }
}
