/*
 * Assembles the whole level in a fixed order. Layers come first, then prefab registration, the
 * tilemap world and the UI, then the player, which needs both of those. The game mode, forge
 * manager, storage, day-night cycle, mine, barrel, crafting stations, equipment and story follow.
 * WireUi connects the UI to the player last. The World class passes the five tilemaps between
 * these steps.
 */
using System.Collections.Generic;
using Febucci.TextAnimatorForUnity;
using GamePlay;
using HeartOfTheForge.Mine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The game level: the forge on the surface (y ≥ 0), the shaft with its ladder at x = 0, and the
    /// mine below the protected surface rows (cells y ≤ -8), with the player, the HUD and the
    /// windows.
    /// </summary>
    public static partial class LevelGameScene
    {
        /// <summary>
        /// Layer indices are used both as GameObject.layer values and as bit positions in masks.
        /// For example, Ground | Platform is (1 &lt;&lt; 6) | (1 &lt;&lt; 8) = 64 + 256 = 320.
        /// </summary>
        public const int Ground = 6, Player = 7, Platform = 8, Enemy = 9, Pickup = 10, Interactable = 11;
        /// <summary>
        /// Cell bounds: playable columns run from -24 to 23, and row -40 is the bedrock floor.
        /// BuildWorld adds one wall column beyond each side.
        /// </summary>
        public const int MinX = -24, MaxX = 23, Bottom = -40;
        /// <summary>
        /// The player's box is 0.9 tall, so a centre at y = 0.46 puts its bottom at 0.01, just
        /// above the ground surface at y = 0.
        /// </summary>
        public static readonly Vector3 PlayerStart = new Vector3(-2.5f, 0.46f, 0f);
        /// <summary>
        /// This is the centre of cell (8, -10), inside the pocket BuildWorld clears at x = 8..9,
        /// rows -10..-9.
        /// </summary>
        public static readonly Vector3 BarrelPosition = new Vector3(8.5f, -9.5f, 0f);

        /// <summary>The project's layer names and which layers collide, as the engine's settings hold them.</summary>
        public static void ConfigureLayers()
        {
            LayerMask.SetLayerName(Ground, "Ground");
            LayerMask.SetLayerName(Player, "Player");
            LayerMask.SetLayerName(Platform, "Platform");
            LayerMask.SetLayerName(Enemy, "Enemy");
            LayerMask.SetLayerName(Pickup, "Pickup");
            LayerMask.SetLayerName(Interactable, "Interactable");
            // Players pass through pickups and enemies, and pickups pass through enemies.
            Physics2D.SetLayerCollision(Player, Pickup, false);
            Physics2D.SetLayerCollision(Player, Enemy, false);
            Physics2D.SetLayerCollision(Pickup, Enemy, false);
        }

        public static void Build(Scene scene)
        {
            ConfigureLayers();
            RegisterPrefabs();
            World world = BuildWorld();
            Ui ui = BuildUi();
            GameObject player = BuildPlayer(world, ui);

            // The mine entrance marker is at (0, -1), the top cell of the shaft.
            Set(Add<GameModeController>(Go("GameMode")), "mineEntrance", Go("MineEntrance", null, new Vector3(0f, -1f, 0f)).transform);
            Add<ForgeManager>(Go("Forge"));
            Set(Add<Storage>(Go("Storage")), "capacity", 40);
            DayNightController clock = BuildDayNight();
            BuildMine();

            // Longbeard's lantern lies in a barrel buried right of the shaft ladder in the mine.
            GameObject barrel = Go("Barrel", null, BarrelPosition);
            Trigger(barrel, Vector2.one);
            Add<Barrel>(barrel);
            // BuildCrafting receives the return value of BuildForge, parented to the canvas.
            BuildCrafting(BuildForge(world, ui, player), ui.Canvas);
            BuildEquipment(ui);
            // BuildOrders returns the Story object, with its counter collider and customers, that
            // BuildStory reads.
            BuildStory(BuildOrders(ui.Canvas), clock, world);

            // Runs last, after the player and every UI part exist.
            WireUi(ui, player, world);
        }

        public sealed class World
        {
            public Tilemap Ground, Ores, ForegroundRock, Cracks, Buildings;
        }

        static World BuildWorld()
        {
            var grid = Add<Grid>(Go("Grid"));
            var world = new World
            {
                Ground = Tilemap(grid, "Ground", Ground),
                Ores = Tilemap(grid, "Ores", 0),
                ForegroundRock = Tilemap(grid, "ForegroundRock", 0),
                Cracks = Tilemap(grid, "Cracks", 0),
                Buildings = Tilemap(grid, "Buildings", Platform)
            };
            // Ground collision comes from ChunkTilemapCollider2D. The Buildings map uses a
            // TilemapCollider2D driven by a PlatformEffector2D, which is one-way by default.
            Add<ChunkTilemapCollider2D>(world.Ground.gameObject);
            Add<TilemapCollider2D>(world.Buildings.gameObject).usedByEffector = true;
            Add<PlatformEffector2D>(world.Buildings.gameObject);

            TileBase dirt = Tile("Dirt"), stone = Tile("Stone"), bedrock = Tile("Bedrock");
            // Fills rows -40 to -1 across columns -25 to 24. A cell is bedrock if it is outside
            // MinX..MaxX or on row -40, dirt on rows above -20, and stone otherwise. So (0, -19)
            // is dirt, (0, -20) is stone and (-25, -5) is bedrock.
            for (int x = MinX - 1; x <= MaxX + 1; x++)
            {
                for (int y = Bottom; y <= -1; y++)
                    world.Ground.SetTile(new Vector3Int(x, y, 0), x < MinX || x > MaxX || y == Bottom ? bedrock : y > -20 ? dirt : stone);
            }
            // The two bedrock wall columns continue up through rows 0 to 12.
            for (int y = 0; y <= 12; y++)
            {
                world.Ground.SetTile(new Vector3Int(MinX - 1, y, 0), bedrock);
                world.Ground.SetTile(new Vector3Int(MaxX + 1, y, 0), bedrock);
            }

            // The shaft down from the forge and the first chamber of the mine, with the ladder.
            TileBase ladder = Tile("Ladder");
            // The shaft clears column 0, rows -8 to -1. The chamber below clears columns -6 to 6,
            // rows -10 and -9.
            for (int y = -8; y <= -1; y++)
                world.Ground.SetTile(new Vector3Int(0, y, 0), null);
            for (int x = -6; x <= 6; x++)
            {
                for (int y = -10; y <= -9; y++)
                    world.Ground.SetTile(new Vector3Int(x, y, 0), null);
            }
            // The ladder spans rows -10 to -1, so it reaches from the surface down to the chamber
            // floor.
            for (int y = -10; y <= -1; y++)
                world.Buildings.SetTile(new Vector3Int(0, y, 0), ladder);
            // This two-by-two pocket holds the barrel.
            for (int x = 8; x <= 9; x++)
            {
                for (int y = -10; y <= -9; y++)
                    world.Ground.SetTile(new Vector3Int(x, y, 0), null);
            }

            // Ore for the first day's orders, most of it in the chamber's floor (cells y = -11).
            Ores(world, "CoalOre", (7, -9), (-7, -10), (2, -11), (-3, -12), (-5, -11), (5, -11));
            // Ore tiles go on their own tilemap over the Ground cell, which stays filled. (7, -9),
            // for instance, lies in solid dirt between the chamber (x ≤ 6) and the barrel pocket
            // (x ≥ 8).
            Ores(world, "IronOre", (-2, -11), (1, -11), (3, -11), (6, -11), (5, -13), (-9, -16));
            Ores(world, "Roots", (-7, -9), (4, -11), (-10, -13));
            Ores(world, "SandstoneOre", (-1, -11), (8, -12));
            world.ForegroundRock.SetTile(new Vector3Int(-4, -11, 0), Tile("ForegroundRock"));
            return world;
        }

        /// <summary>
        /// Loads the named tile again for each cell and sets it on the Ores map.
        /// </summary>
        static void Ores(World world, string tile, params (int x, int y)[] cells)
        {
            foreach (var (x, y) in cells)
                world.Ores.SetTile(new Vector3Int(x, y, 0), Tile(tile));
        }

        /// <summary>
        /// The given layer goes on the tilemap's object. Ores, ForegroundRock and Cracks use layer
        /// 0.
        /// </summary>
        static Tilemap Tilemap(Grid grid, string name, int layer)
        {
            GameObject go = Go(name, grid.transform);
            go.layer = layer;
            var tilemap = Add<Tilemap>(go);
            Add<TilemapRenderer>(go);
            return tilemap;
        }

        public static TileBase Tile(string name) => Resources.Load<TileBase>("Tiles/" + name);

        /// <summary>
        /// Puts the object on the Interactable layer and gives it a trigger box of the given size.
        /// </summary>
        static void Trigger(GameObject go, Vector2 size)
        {
            go.layer = Interactable;
            var box = Add<BoxCollider2D>(go);
            box.size = size;
            box.isTrigger = true;
        }

        static GameObject BuildPlayer(World world, Ui ui)
        {
            GameObject player = Go("Player", null, PlayerStart);
            player.layer = Player;
            player.tag = "Player";
            var body = Add<Rigidbody2D>(player);
            body.gravityScale = 3f;
            // Gravity is 3 times normal, and the box is 0.6 wide and 0.9 tall.
            Add<BoxCollider2D>(player).size = new Vector2(0.6f, 0.9f);

            var sensor = Add<GroundSensor>(player);
            // The feet point at -0.45 sits at the bottom edge of the 0.9-tall box.
            Set(sensor, "checkPoint", Go("Feet", player.transform, new Vector3(0f, -0.45f, 0f)).transform);
            // The mask is 320: ground and platform cells count as floor.
            Set(sensor, "groundMask", (LayerMask)((1 << Ground) | (1 << Platform)));

            GameObject skeleton = Go("Skeleton", player.transform);
            Add<SkeletonAnimation>(skeleton).skeletonDataAsset = Resources.Load<SkeletonDataAsset>("Characters/Oakling");
            var view = Add<CharacterView>(player);
            foreach (string particles in new[] { "jumpStartDust", "landingDust", "walkDust", "runDust", "pickaxeGroundHitParticles", "tileDestroyedParticles" })
                Set(view, particles, Add<ParticleSystem>(Go(particles, player.transform)));

            GameObject light = Go("Lantern", player.transform);
            // The lantern light starts off. PlayerLantern holds it as playerLight.
            Add<Light2D>(light).enabled = false;
            var lantern = Add<PlayerLantern>(player);
            Set(lantern, "playerLight", light.GetComponent<Light2D>());

            var miner = Add<PlayerMiner>(player);
            Set(miner, "distanceMining", 1f);
            Set(miner, "chunkCollider", world.Ground.GetComponent<ChunkTilemapCollider2D>());
            Set(miner, "_tilemap", world.Ground);
            Set(miner, "_foregroundRockTilemap", world.ForegroundRock);
            Set(miner, "_tilemapResources", world.Ores);
            Set(miner, "_cracksTilemap", world.Cracks);
            Set(miner, "_crack25Tile", Tile("Crack25"));
            Set(miner, "_crack50Tile", Tile("Crack50"));
            Set(miner, "_crack75Tile", Tile("Crack75"));
            Set(miner, "mineSurfaceWorldY", -8f);

            Set(Add<PlayerCombat>(player), "enemyMask", (LayerMask)(1 << Enemy));
            Add<Health>(player);
            Set(Add<PlayerInteractor>(player), "promptText", ui.InteractionPrompt);
            var character = Add<CharacterMain>(player);
            Set(character, "walkSpeed", 3f);
            Set(character, "runSpeed", 5f);
            Set(character, "climbSpeed", 3f);
            Set(character, "buildingsTilemap", world.Buildings);
            Set(character, "platformMask", (LayerMask)(1 << Platform));
            Set(character, "playerLantern", lantern);
            Add<PlayerInputController>(player);
            Add<CharacterActions>(player);

            var buildings = Add<BuildingPlayer>(player);
            // The player can place only two buildings: the ladder and the lamp.
            Set(buildings, "buildings", new List<Building> { Resources.Load<Building>("Buildings/Ladder"), Resources.Load<Building>("Buildings/Lamp") });
            Set(buildings, "buildingsTilemap", world.Buildings);

            // The camera is a child of the player, so it follows the player, 1 unit up and at z =
            // -10.
            GameObject camera = Go("Main Camera", player.transform, new Vector3(0f, 1f, -10f));
            camera.tag = "MainCamera";
            Add<Camera>(camera).orthographic = true;
            return player;
        }

        static DayNightController BuildDayNight()
        {
            GameObject root = Go("DayNight");
            var sun = Add<Light2D>(Go("SurfaceLight", root.transform));
            var lamps = new DayNightLight[2];
            for (int i = 0; i < lamps.Length; i++)
            {
                // Two forge lamps are placed at x = -8 and x = 2, both at height 2.
                GameObject lamp = Go("ForgeLamp" + (i + 1), root.transform, new Vector3(-8f + i * 10f, 2f, 0f));
                Add<Light2D>(lamp);
                lamps[i] = Set(Add<DayNightLight>(lamp), "nightLight", lamp.GetComponent<Light2D>());
            }
            var clock = Add<DayNightController>(root);
            // The clock starts at hour 6.
            Set(clock, "hour", 6f);
            Set(clock, "surfaceLight", sun);
            Set(clock, "nightLights", lamps);
            // Night lights are full from key 0 to 0.25, fall to 0 by 0.3, stay off until 0.8, and
            // are full again from 0.85.
            Set(clock, "nightLightsIntensity", new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.25f, 1f), new Keyframe(0.3f, 0f), new Keyframe(0.8f, 0f), new Keyframe(0.85f, 1f), new Keyframe(1f, 1f)));
            // Surface light is 0.2 at both ends and 1 between 0.3 and 0.75.
            Set(clock, "surfaceIntensity", new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(0.3f, 1f), new Keyframe(0.75f, 1f), new Keyframe(1f, 0.2f)));
            // The colour runs from blue at both ends, through warm orange near 0.28 and 0.78, to
            // white at 0.5.
            var colors = new Gradient
            {
                colorKeys = new[]
                {
                    new GradientColorKey(new Color(0.25f, 0.3f, 0.55f), 0f),
                    new GradientColorKey(new Color(1f, 0.75f, 0.55f), 0.28f),
                    new GradientColorKey(Color.white, 0.5f),
                    new GradientColorKey(new Color(1f, 0.6f, 0.45f), 0.78f),
                    new GradientColorKey(new Color(0.25f, 0.3f, 0.55f), 1f)
                }
            };
            Set(clock, "surfaceColor", colors);
            return clock;
        }
    }
}
