/*
 * Builds the scripted opening days: a loft floor and its ladder in the tilemaps, Longbeard's
 * sprite, the forge door trigger and three task components under one Story object. Task01 receives
 * the clock, the horse customer, the door and counter colliders, and a chain of named points the
 * intro moves through. Task02 and Task03 each link to the task before them through their previous
 * field. The Story object supplies the counter collider and the three customers; in Build it comes
 * from BuildOrders.
 */
using GamePlay;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Example.Build;

namespace Example
{
    public static partial class LevelGameScene
    {
        public sealed class Story
        {
            public BoxCollider2D Counter;
            public AbstractCharacter Horse, Lumberjack, Knight;
        }

        /// <summary>
        /// The first days: Longbeard asleep in the loft above the forge (a floor at y = 4 reached by
        /// a ladder at x = -19), the points the intro walks through, and the three story tasks, each
        /// playing after the one before in a new game.
        /// </summary>
        static void BuildStory(Story story, DayNightController clock, World world)
        {
            // The loft floor is the Bedrock tile on row 3, from MinX (-24) to -20, which is five
            // cells. Its top edge is at y = 4, where Longbeard and the upper points stand.
            TileBase ladder = Tile("Ladder"), floor = Tile("Bedrock");
            for (int x = MinX; x <= -20; x++)
                world.Ground.SetTile(new Vector3Int(x, 3, 0), floor);
            // Ladder cells at x = -19, rows 0 to 3, go on the Buildings tilemap, the same map
            // CharacterMain receives as buildingsTilemap.
            for (int y = 0; y <= 3; y++)
                world.Buildings.SetTile(new Vector3Int(-19, y, 0), ladder);
            // (-22.5, 4.5) is the centre of cell (-23, 4), one row above the loft floor.
            Add<SpriteRenderer>(Go("Longbeard", null, new Vector3(-22.5f, 4.5f, 0f))).sprite = Resources.Load<Sprite>("Sprites/Customers/Longbeard");

            GameObject door = Go("ForgeDoor", null, new Vector3(-17f, 0.5f, 0f));
            // The door trigger is half a cell wide and one cell tall.
            Trigger(door, new Vector2(0.5f, 1f));

            GameObject root = Go("Story");
            var task01 = Add<Task01>(Go("Task01", root.transform));
            Set(task01, "playInNewGame", true);
            Set(task01, "dayNightController", clock);
            Set(task01, "customerHorse", story.Horse);
            // Points at y = 0.45 are on the surface and points at 4.45 are on the loft, 4 higher.
            // The ladder points use x = -18.5, the centre of ladder column -19.
            task01.pointStart = Point(root, "PointStart", 8.5f, 0.45f);
            task01.pointFirstInForge = Point(root, "PointFirstInForge", -8f, 0.45f);
            task01.pointLadderBottom = Point(root, "PointLadderBottom", -18.5f, 0.45f);
            task01.pointLadderUp = Point(root, "PointLadderUp", -18.5f, 4.45f);
            task01.pointNearLongbeard = Point(root, "PointNearLongbeard", -21f, 4.45f);
            task01.pointOrderCounter = Point(root, "PointOrderCounter", -13.5f, 0.45f);
            task01.doorBoxCollider = door.GetComponent<BoxCollider2D>();
            task01.counterBoxCollider = story.Counter;
            task01.Ladder = Resources.Load<Building>("Buildings/Ladder");
            task01.Lamp = Resources.Load<Building>("Buildings/Lamp");

            var task02 = Add<Task02>(Go("Task02", root.transform));
            // Set hands back the task, so both fields are set in one chain. The previous field
            // orders Task02 after Task01.
            Set(Set(task02, "playInNewGame", true), "previous", task01);
            Set(task02, "customerLumberjack", story.Lumberjack);

            var task03 = Add<Task03>(Go("Task03", root.transform));
            Set(Set(task03, "playInNewGame", true), "previous", task02);
            Set(task03, "grindstoneBuilding", Resources.Load<Building>("Buildings/Grindstone"));
            Set(task03, "horseshoeOrder", Resources.Load<CraftOrder>("Orders/RegularHorseshoe"));
            Set(task03, "axeOrder", Resources.Load<CraftOrder>("Orders/RegularAxe"));
            Set(task03, "customerKnight", story.Knight);
        }

        /// <summary>
        /// Creates an empty child of root at (x, y, 0) and returns its transform.
        /// </summary>
        static Transform Point(GameObject root, string name, float x, float y) => Go(name, root.transform, new Vector3(x, y, 0f)).transform;
    }
}
