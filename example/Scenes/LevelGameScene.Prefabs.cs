using UnityEngine;
using UnityEngine.Rendering.Universal;
using static Example.Build;

namespace Example
{
    public static partial class LevelGameScene
    {
        /// <summary>The prefabs the data assets name by path, as the project's prefab files hold them.</summary>
        static void RegisterPrefabs()
        {
            PickupPrefab("Coal");
            PickupPrefab("Iron");
            PickupPrefab("Wood");
            PickupPrefab("Sandstone");
            Prefab("Buildings/LampPrefab", lamp =>
            {
                Add<Light2D>(lamp).pointLightOuterRadius = 3f;
                Add<Lamp>(lamp);
            });
            StationPrefab("Buildings/WorkbenchPrefab", new Vector2(2f, 1f), station => Set(Add<Workbench>(station), "recipes", Recipes("Axe")));
            StationPrefab("Buildings/GrindstonePrefab", Vector2.one, station => Set(Add<Grindstone>(station), "recipes", Recipes("SharpenedSword")));
        }

        static GameObject Prefab(string path, System.Action<GameObject> build)
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab != null)
                return prefab;
            prefab = StandIn.Engine.CreatePrefab(System.IO.Path.GetFileName(path));
            Resources.Register(path, prefab);
            build(prefab);
            return prefab;
        }

        /// <summary>
        /// A forge station built from the drafting table: its sprite, an interaction trigger over its
        /// footprint (the building's size) and the station's own component.
        /// </summary>
        static void StationPrefab(string path, Vector2 size, System.Action<GameObject> component) => Prefab(path, station =>
        {
            Add<SpriteRenderer>(station).sprite = Resources.Load<Sprite>("Sprites/" + path.Replace("Prefab", ""));
            Trigger(station, size);
            component(station);
        });

        /// <summary>A dropped ore: the item asset is loaded after the prefab is registered, since it names it.</summary>
        static void PickupPrefab(string item) => Prefab("Pickups/" + item, pickup =>
        {
            pickup.layer = Pickup;
            Add<SpriteRenderer>(pickup).sprite = Resources.Load<Sprite>("Sprites/Items/" + item);
            Add<PickupSparkle>(pickup);
            var body = Add<Rigidbody2D>(pickup);
            body.gravityScale = 2f;
            Add<BoxCollider2D>(pickup).size = new Vector2(0.4f, 0.4f);
            var itemPickup = Add<ItemPickup>(pickup);
            Set(itemPickup, "body", body);
            Set(itemPickup, "item", Resources.Load<Item>("Items/" + item));
        });
    }
}
