/*
 * Digs cells out of a ground tilemap and tints that tilemap by depth. TryGetMiningCell picks the
 * cell a fixed distance away in the aim direction. Mine adds the pickaxe power to that cell's
 * stored damage and shows crack tiles until the damage reaches the cell's hit count, which is the
 * tile's base hits plus extra hits for its depth. When the cell breaks, Mine clears the tile,
 * rebuilds the collider, raises the destroyed event and drops any resource found at the same cell.
 * A depth-sorted list of biome stops feeds both the extra-hit calculation and the shader values
 * written to the ground renderer's MaterialPropertyBlock, and ExecuteAlways lets that preview
 * refresh in edit mode.
 */
using System;
using System.Collections.Generic;
using Core.Infrastructure.Foundation;
using Cysharp.Threading.Tasks;
using HeartOfTheForge.Mine;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;

namespace GamePlay
{
    [ExecuteAlways]
    public class PlayerMiner : MonoBehaviour
    {
        public const int MaxPickaxeLevel = 4;
        /// <summary>
        /// Fixed length of the shader arrays. Stops beyond this count are ignored both by the
        /// shader values and by the hit calculation.
        /// </summary>
        private const int MaxBiomeColors = 32;

        /// <summary>
        /// Distance in world units from the player's position to the point that is mined.
        /// </summary>
        [SerializeField] private float distanceMining;
        [SerializeField, Range(1, MaxPickaxeLevel)] private int pickaxeLevel = 1;
        [SerializeField] private ChunkTilemapCollider2D chunkCollider;
        [SerializeField] private Tilemap _tilemap;
        [SerializeField] private Tilemap _foregroundRockTilemap;
        [SerializeField] private Tilemap _tilemapResources;
        [SerializeField] private Tilemap _cracksTilemap;

        [SerializeField] private TileBase _crack25Tile;
        [SerializeField] private TileBase _crack50Tile;
        [SerializeField] private TileBase _crack75Tile;

        [Header("Depth Difficulty")]
        [SerializeField] private float mineSurfaceWorldY;
        [SerializeField, Min(0.01f)] private float metersPerWorldUnit = 1f;
        /// <summary>
        /// Noise moves each cell's depth by up to this many meters either way, which blurs biome
        /// borders.
        /// </summary>
        [SerializeField, Min(0f)] private float depthBoundaryVariationMeters = 3f;
        [SerializeField, Min(0.001f)] private float depthNoiseScale = 0.12f;
        [SerializeField] private int depthNoiseSeed = 731;

        [Header("Biome Colors")]
        [SerializeField] private List<BiomeColorStop> biomeColors = new()
        {
            new BiomeColorStop(0f, Color.white, 1f, 0f),
            new BiomeColorStop(35f, new Color(0.92f, 0.78f, 0.61f, 1f), 1f, 3f),
            new BiomeColorStop(80f, new Color(0.66f, 0.78f, 0.88f, 1f), 1f, 8f),
            new BiomeColorStop(135f, new Color(0.67f, 0.55f, 0.82f, 1f), 1f, 13f),
        };
        /// <summary>
        /// Half-width, in meters, of the depth band over which one stop's extra hits fade into the
        /// next.
        /// </summary>
        [SerializeField, Min(0.01f)] private float biomeBlendMeters = 10f;

        /// <summary>
        /// Stores damage per cell. The entry is removed when the cell breaks; cells that are hit
        /// but not broken keep theirs.
        /// </summary>
        private readonly Dictionary<Vector3Int, int> miningDamage = new();
        /// <summary>
        /// Tracked per component, so the first-break dialogue plays once for each instance.
        /// </summary>
        private bool hasShownFirstBrokenBlockDialogue;

        private static readonly int BiomeStartYId = Shader.PropertyToID("_BiomeStartY");
        private static readonly int MetersPerWorldUnitId = Shader.PropertyToID("_MetersPerWorldUnit");
        private static readonly int BiomeNoiseScaleId = Shader.PropertyToID("_BiomeNoiseScale");
        private static readonly int BiomeVariationId = Shader.PropertyToID("_BiomeVariation");
        private static readonly int BiomeBlendId = Shader.PropertyToID("_BiomeBlend");
        private static readonly int BiomeNoiseSeedId = Shader.PropertyToID("_BiomeNoiseSeed");
        private static readonly int BiomeCountId = Shader.PropertyToID("_BiomeCount");
        private static readonly int BiomeColorsId = Shader.PropertyToID("_BiomeColors");
        private static readonly int BiomeDepthsId = Shader.PropertyToID("_BiomeDepths");
        private static readonly int BiomeStrengthsId = Shader.PropertyToID("_BiomeStrengths");

        private MaterialPropertyBlock biomePropertyBlock;
        /// <summary>
        /// These buffers are reused and always filled to their full length, with unused slots
        /// padded, so the shader arrays keep a constant size.
        /// </summary>
        private readonly Vector4[] biomeColorValues = new Vector4[MaxBiomeColors];
        private readonly float[] biomeDepthValues = new float[MaxBiomeColors];
        private readonly float[] biomeStrengthValues = new float[MaxBiomeColors];
        /// <summary>
        /// Copy of biomeColors with nulls removed, sorted by ascending depth. Both the shader
        /// upload and GetBiomeAdditionalHits read it.
        /// </summary>
        private readonly List<BiomeColorStop> sortedBiomeColors = new(MaxBiomeColors);

        public int PickaxeLevel => pickaxeLevel;
        public int PickaxePower => GetPickaxePowerForLevel(pickaxeLevel);
        public float MiningDistance => distanceMining;

        public static int GetPickaxePowerForLevel(int level)
        {
            // Levels 2, 3 and 4 give 3, 6 and 10. Any other value, including 1, 0 or 5, gives 1.
            return level switch
            {
                2 => 3,
                3 => 6,
                4 => 10,
                _ => 1,
            };
        }

        private void OnEnable()
        {
            // Because of ExecuteAlways, this also runs in edit mode, so the tint shows up without
            // entering Play mode.
            ApplyBiomePreview();
        }

        private void OnValidate()
        {
            biomeColors ??= new List<BiomeColorStop>();
            // Null entries are removed here, so the sorted copy and the shader arrays only see
            // real stops.
            biomeColors.RemoveAll(stop => stop == null);
            ApplyBiomePreview();
        }

        /// <summary>
        /// Logs every resource cell next to the ground cell at the same world point, which helps
        /// check that the two tilemaps line up.
        /// </summary>
        [ContextMenu("Debug Resource Tilemap")]
        private void DebugResourceTilemap()
        {
            if (_tilemapResources == null)
            {
                Debug.LogError("Resource Tilemap is NULL");
                return;
            }

            // Shrinks cellBounds to the tiles actually used, so the loop does not walk empty
            // space. This changes the tilemap's stored bounds.
            _tilemapResources.CompressBounds();

            var bounds = _tilemapResources.cellBounds;

            Debug.Log(
                "RESOURCE TILEMAP\n" +
                $"Transform Position: {_tilemapResources.transform.position}\n" +
                $"Local Position: {_tilemapResources.transform.localPosition}\n" +
                $"Bounds: {bounds}");

            foreach (var pos in bounds.allPositionsWithin)
            {
                if (_tilemapResources.HasTile(pos))
                {
                    var resourceWorld = _tilemapResources.GetCellCenterWorld(pos);
                    var groundCell = _tilemap.WorldToCell(resourceWorld);
                    var groundWorld = _tilemap.GetCellCenterWorld(groundCell);

                    Debug.Log(
                        "===== RESOURCE TILE FOUND =====\n" +
                        $"Resource Cell: {pos}\n" +
                        $"Resource World: {resourceWorld}\n" +
                        $"Ground Cell from same World: {groundCell}\n" +
                        $"Ground World: {groundWorld}\n" +
                        $"Ground HasTile: {_tilemap.HasTile(groundCell)}");
                }
            }
        }

        public bool UpgradePickaxe()
        {
            return UpgradePickaxeBy(1);
        }

        public bool UpgradePickaxe(int targetLevel)
        {
            // Only upward moves within the maximum are allowed. The same level or a lower one
            // returns false and raises no Upgraded.
            if (targetLevel <= pickaxeLevel || targetLevel > MaxPickaxeLevel)
            {
                return false;
            }

            var previousLevel = pickaxeLevel;
            pickaxeLevel = targetLevel;
            Upgraded?.Invoke(previousLevel, pickaxeLevel);
            return true;
        }

        public bool UpgradePickaxeBy(int additionalLevels)
        {
            if (additionalLevels <= 0 || pickaxeLevel >= MaxPickaxeLevel)
            {
                return false;
            }

            // Level 2 plus 5 caps at 4, and level 2 plus 1 gives 3. Comparing against the
            // remaining room means the sum is never computed for very large inputs.
            var targetLevel = additionalLevels >= MaxPickaxeLevel - pickaxeLevel
                ? MaxPickaxeLevel
                : pickaxeLevel + additionalLevels;

            return UpgradePickaxe(targetLevel);
        }

        public event Action<int, int> Upgraded;

        internal bool TryGetMiningCell(Vector2 direction, out Vector3Int cellPosition)
        {
            cellPosition = default;
            // A zero direction is rejected. Normalizing makes the reach independent of the stick's
            // magnitude: a player at (0,0) aiming (3,0) with distance 1.2 mines the point (1.2,0).
            if (_tilemap == null || direction.sqrMagnitude <= Mathf.Epsilon)
            {
                return false;
            }

            direction.Normalize();
            var miningWorldPosition = (Vector2)transform.position + direction * distanceMining;
            cellPosition = _tilemap.WorldToCell(miningWorldPosition);
            // cellPosition is set even when this returns false, as long as the tilemap exists.
            return IsDiggable(cellPosition);
        }

        internal Vector3 GetMiningImpactPosition(Vector3Int cellPosition, Vector2 direction)
        {
            if (_tilemap == null)
            {
                return transform.position;
            }

            var cellCenter = _tilemap.GetCellCenterWorld(cellPosition);
            Vector3Int neighborDirection;
            // Picks the dominant axis, with ties going horizontal, then steps half a cell back
            // from the centre toward the player. Aiming (0.8,-0.3) gives a +x neighbour, so the
            // result is the cell's left face.
            if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
            {
                neighborDirection = new Vector3Int(direction.x >= 0f ? 1 : -1, 0, 0);
            }
            else
            {
                neighborDirection = new Vector3Int(0, direction.y >= 0f ? 1 : -1, 0);
            }

            var neighborCenter = _tilemap.GetCellCenterWorld(cellPosition + neighborDirection);
            return cellCenter - (neighborCenter - cellCenter) * 0.5f;
        }

        internal bool Mine(Vector3Int cellPosition)
        {
            // A cell covered by foreground rock cannot be mined, even if the ground tile itself is
            // diggable.
            if (!IsDiggable(cellPosition) || IsCoveredByForegroundRock(cellPosition))
            {
                return false;
            }

            // A direct cast is enough, because IsDiggable has just confirmed the tile is an
            // IDiggableTile.
            var groundTile = (IDiggableTile) _tilemap.GetTile(cellPosition);
            // Recomputed on every hit, so changing the biome settings between hits changes the
            // threshold.
            var hitsToBreak = GetHitsToBreak(cellPosition, groundTile);

            // When the cell has no entry, damage starts from 0.
            miningDamage.TryGetValue(cellPosition, out var damage);
            damage += PickaxePower;

            // With base 3 and biome 3, six hits are needed. At power 1, hits one to five are
            // stored and the sixth breaks the cell; at level 4, power 10 breaks it in one hit.
            if (damage < hitsToBreak)
            {
                miningDamage[cellPosition] = damage;
                UpdateCracks(cellPosition, damage, hitsToBreak);
                return true;
            }

            miningDamage.Remove(cellPosition);

            if (_cracksTilemap != null)
            {
                _cracksTilemap.SetTile(cellPosition, null);
            }

            // The tile must be removed before the collider rebuild and the destroyed event, so
            // both see the empty cell.
            _tilemap.SetTile(cellPosition, null);
            chunkCollider.RebuildCellImmediately(cellPosition);
            GamepadVibration.PlayBlockMined();
            DiggingEvents.NotifyTileDestroyed(_tilemap, cellPosition); // ОТПРАВЛЯЕМ СОБЫТИЕ ОБ УНИЧТОЖЕНИИ


            ShowFirstBrokenBlockDialogue();

            // The resource is looked up by the same cell coordinates on its own tilemap. A
            // non-diggable resource tile is left in place and drops nothing.
            var resourceTile = _tilemapResources.GetTile(cellPosition) as IDiggableTile;
            if (resourceTile == null)
            {
                return true;
            }

            if (!resourceTile.IsDiggable)
            {
                return true;
            }

            var resourceWorldPosition = _tilemapResources.GetCellCenterWorld(cellPosition);
            DropItem(resourceTile.ItemPickup, resourceWorldPosition);
            // The resource tile is cleared after its pickup is spawned, so one cell yields one
            // item.
            _tilemapResources.SetTile(cellPosition, null);

            return true;
        }

        internal bool IsCoveredByForegroundRock(Vector3Int cellPosition)
        {
            if (_tilemap == null || _foregroundRockTilemap == null)
            {
                return false;
            }

            // Goes through world space because the foreground tilemap may use different cell
            // coordinates from the ground tilemap.
            var worldPosition = _tilemap.GetCellCenterWorld(cellPosition);
            var foregroundCell = _foregroundRockTilemap.WorldToCell(worldPosition);
            return _foregroundRockTilemap.HasTile(foregroundCell);
        }

        private void ShowFirstBrokenBlockDialogue()
        {
            if (hasShownFirstBrokenBlockDialogue)
            {
                return;
            }

            // The flag is set before the async call starts, so later breaks cannot start a second
            // dialogue while this one is pending.
            hasShownFirstBrokenBlockDialogue = true;
            PlayFirstBrokenBlockDialogue().Forget();
        }

        private async UniTask PlayFirstBrokenBlockDialogue()
        {
            // If there is no dialogue service, input is never blocked.
            if (Singleton<DialogueService>.I == null)
            {
                return;
            }

            if (Singleton<PlayerInputController>.I != null)
            {
                Singleton<PlayerInputController>.I.SetBlockInput(true, true);
                Singleton<CharacterActions>.I.Stop();
            }

            // The finally block unblocks input even when Say throws or is cancelled.
            try
            {
                await Singleton<DialogueService>.I.Say(
                    Actor.Oakling,
                    "Ну конечно. Мне Бродач выдал <color=#EB5757>худшую кирку</color>, а <color=#F2C94C>лучшую</color> оставил себе. Надо будет улучшить свою у стойки снаряжения, когда заработаю.");
            }
            finally
            {
                if (Singleton<PlayerInputController>.I != null)
                {
                    Singleton<PlayerInputController>.I.SetBlockInput(false, true);
                }
            }
        }

        private void UpdateCracks(Vector3Int cellPosition, int damage, int hitsToBreak)
        {
            if (_cracksTilemap == null)
            {
                return;
            }

            // With 2/6 ≈ 0.33 the 25% crack shows. With 1/6 ≈ 0.17 tile stays null, which clears
            // any crack.
            var progress = (float)damage / hitsToBreak;

            TileBase tile = null;

            if (progress >= 0.75f)
            {
                tile = _crack75Tile;
            }
            else if (progress >= 0.5f)
            {
                tile = _crack50Tile;
            }
            else if (progress >= 0.25f)
            {
                tile = _crack25Tile;
            }

            _cracksTilemap.SetTile(cellPosition, tile);
        }

        private int GetHitsToBreak(Vector3Int cellPosition, IDiggableTile diggable)
        {
            // Base hits are at least 1, and the biome bonus is rounded and never negative. A depth
            // bonus of 1.5 rounds to 2.
            var baseHitsToBreak = Mathf.Max(1, diggable.HitsToBreak);
            var biomeHits = Mathf.RoundToInt(GetBiomeAdditionalHits(cellPosition));
            var additionalHits = Mathf.Max(0, biomeHits);
            return baseHitsToBreak + additionalHits;
        }

        private void ApplyBiomePreview()
        {
            // The sorted copy is refreshed first, so the shader receives stops in ascending depth.
            RefreshSortedBiomeColors();
            ApplyBiomePreview(_tilemap);
        }

        private void ApplyBiomePreview(Tilemap tilemap)
        {
            if (tilemap == null) return;

            var tilemapRenderer = tilemap.GetComponent<TilemapRenderer>();
            if (tilemapRenderer == null) return;

            biomePropertyBlock ??= new MaterialPropertyBlock();
            // Reads the renderer's current block before overwriting, so properties set elsewhere
            // on it are kept.
            tilemapRenderer.GetPropertyBlock(biomePropertyBlock);

            biomePropertyBlock.SetFloat(BiomeStartYId, mineSurfaceWorldY);
            biomePropertyBlock.SetFloat(MetersPerWorldUnitId, Mathf.Max(0.01f, metersPerWorldUnit));
            biomePropertyBlock.SetFloat(BiomeNoiseScaleId, Mathf.Max(0.001f, depthNoiseScale));
            biomePropertyBlock.SetFloat(BiomeVariationId, depthBoundaryVariationMeters);
            biomePropertyBlock.SetFloat(BiomeBlendId, Mathf.Max(0.01f, biomeBlendMeters));
            biomePropertyBlock.SetFloat(BiomeNoiseSeedId, depthNoiseSeed);

            // BiomeCount tells the shader how many leading slots hold real stops.
            var colorCount = Mathf.Min(sortedBiomeColors.Count, MaxBiomeColors);
            for (var i = 0; i < MaxBiomeColors; i++)
            {
                if (i < colorCount)
                {
                    var stop = sortedBiomeColors[i];
                    biomeColorValues[i] = stop.Color;
                    // Depth is clamped to at least 0 and strength to 0–10, mirroring the Range on
                    // BlendStrength.
                    biomeDepthValues[i] = Mathf.Max(0f, stop.DepthMeters);
                    biomeStrengthValues[i] = Mathf.Clamp(stop.BlendStrength, 0f, 10f);
                    continue;
                }

                // Padding values for the unused slots.
                biomeColorValues[i] = Color.white;
                biomeDepthValues[i] = 0f;
                biomeStrengthValues[i] = 1f;
            }

            biomePropertyBlock.SetFloat(BiomeCountId, colorCount);
            biomePropertyBlock.SetVectorArray(BiomeColorsId, biomeColorValues);
            biomePropertyBlock.SetFloatArray(BiomeDepthsId, biomeDepthValues);
            biomePropertyBlock.SetFloatArray(BiomeStrengthsId, biomeStrengthValues);
            tilemapRenderer.SetPropertyBlock(biomePropertyBlock);
        }

        private float GetVariedDepthMeters(Vector3Int cellPosition)
        {
            var worldPosition = _tilemap.GetCellCenterWorld(cellPosition);
            // With the surface at 0, a cell centre at y = -40.5 and 1 m per unit, baseDepth is
            // 40.5 m.
            var baseDepth = Mathf.Max(0f, (mineSurfaceWorldY - worldPosition.y) * metersPerWorldUnit);
            // Noise is remapped from [0,1) to [-1,1). The seed shifts the sample point, so
            // different seeds give different borders.
            var noise = ValueNoise((Vector2) worldPosition * Mathf.Max(0.001f, depthNoiseScale) + Vector2.one * depthNoiseSeed) * 2f - 1f;
            // With a variation of 3, the depth above falls between 37.5 and 43.5 m and is clamped
            // at 0.
            return Mathf.Max(0f, baseDepth + noise * depthBoundaryVariationMeters);
        }

        private float GetBiomeAdditionalHits(Vector3Int cellPosition)
        {
            // Only a change in count triggers a re-sort. Reordering or editing depths with the
            // same count waits for OnEnable or OnValidate.
            if (sortedBiomeColors.Count != (biomeColors?.Count ?? 0))
            {
                RefreshSortedBiomeColors();
            }

            var stopCount = Mathf.Min(sortedBiomeColors.Count, MaxBiomeColors);
            if (stopCount == 0)
            {
                return 0f;
            }

            var depthMeters = GetVariedDepthMeters(cellPosition);
            var blend = Mathf.Max(0.01f, biomeBlendMeters);
            // Starts from the shallowest stop's bonus; each deeper stop then blends in over its
            // band.
            var additionalHits = Mathf.Max(0f, sortedBiomeColors[0].AdditionalHits);

            for (var i = 1; i < stopCount; i++)
            {
                var stop = sortedBiomeColors[i];
                // For a stop at 35 m with a blend of 10, the factor is 0 at 25 m or less and 1 at
                // 45 m or more. At 35 m it is 0.5, which gives 1.5 hits, halfway between 0 and 3.
                var factor = Mathf.InverseLerp(stop.DepthMeters - blend, stop.DepthMeters + blend, depthMeters);
                // Smoothstep: it eases the blend in and out while leaving 0, 0.5 and 1 unchanged.
                factor = factor * factor * (3f - 2f * factor);
                additionalHits = Mathf.Lerp(additionalHits, Mathf.Max(0f, stop.AdditionalHits), factor);
            }

            return additionalHits;
        }

        private void RefreshSortedBiomeColors()
        {
            sortedBiomeColors.Clear();
            if (biomeColors == null)
            {
                return;
            }

            for (var i = 0; i < biomeColors.Count; i++)
            {
                if (biomeColors[i] != null)
                {
                    sortedBiomeColors.Add(biomeColors[i]);
                }
            }

            // List.Sort is not stable, so stops with equal depths may end up in either order.
            sortedBiomeColors.Sort((left, right) => left.DepthMeters.CompareTo(right.DepthMeters));
        }

        /// <summary>
        /// Value noise: hashes the four integer lattice corners around the point and blends them
        /// bilinearly with smoothstep weights. The result lies in [0,1).
        /// </summary>
        private static float ValueNoise(Vector2 position)
        {
            var i = new Vector2(Mathf.Floor(position.x), Mathf.Floor(position.y));
            var f = new Vector2(Frac(position.x), Frac(position.y));
            f = new Vector2(
                f.x * f.x * (3f - 2f * f.x),
                f.y * f.y * (3f - 2f * f.y));

            var bottom = Mathf.Lerp(Hash21(i), Hash21(i + Vector2.right), f.x);
            var top = Mathf.Lerp(Hash21(i + Vector2.up), Hash21(i + Vector2.one), f.x);
            return Mathf.Lerp(bottom, top, f.y);
        }

        /// <summary>
        /// Gives a repeatable pseudo-random value in [0,1) for a lattice point, built only from
        /// Frac and a dot product.
        /// </summary>
        private static float Hash21(Vector2 position)
        {
            position = new Vector2(Frac(position.x * 123.34f), Frac(position.y * 456.21f));
            var dot = Vector2.Dot(position, position + Vector2.one * 45.32f);
            position += Vector2.one * dot;
            return Frac(position.x * position.y);
        }

        private static float Frac(float value)
        {
            // Works for negatives too: Frac(-1.25) is 0.75.
            return value - Mathf.Floor(value);
        }

        private void DropItem(ItemPickup itemPickup, Vector3 position)
        {
            if (itemPickup == null)
            {
                return;
            }

            // Spawns a copy of the pickup prefab holding one unit and throws it upward with a
            // random sideways push.
            var droppedItem = Instantiate(itemPickup, position, Quaternion.identity);
            droppedItem.Setup(1);
            droppedItem.Throw(new Vector2(UnityEngine.Random.Range(-1.5f, 1.5f), 3f));
        }

        private bool IsDiggable(Vector3Int cellPosition)
        {
            // A missing tile, or a tile that does not implement IDiggableTile, is not diggable.
            if (_tilemap == null || !_tilemap.HasTile(cellPosition)) return false;

            var tile = _tilemap.GetTile(cellPosition) as IDiggableTile;
            return tile != null && tile.IsDiggable;
        }

        [Serializable]
        private sealed class BiomeColorStop
        {
            public float DepthMeters;
            [ColorUsage(false)] public Color Color = Color.white;
            [Range(0f, 10f)] public float BlendStrength = 1f;
            public float AdditionalHits;

            public BiomeColorStop()
            {
            }

            public BiomeColorStop(float depthMeters, Color color, float blendStrength = 1f, float additionalHits = 0f)
            {
                DepthMeters = depthMeters;
                Color = color;
                BlendStrength = blendStrength;
                AdditionalHits = additionalHits;
            }
        }
    }
}
