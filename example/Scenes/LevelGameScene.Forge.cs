/*
 * Builds the forge area and its tools. A trigger box bounds the forge camera, and a Cinemachine
 * camera follows the player. A root object holds the drafting table and shelves. The building
 * system is tied to the level's grid and tilemaps, and a building menu lists what can be built.
 * The construction and storage windows are added last. The file also holds small helpers
 * (LoadBuilding, UiSprite, Icon, Scroll) that the other parts of this class call. BuildForge
 * returns the buildings root.
 */
using System.Collections.Generic;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static partial class LevelGameScene
    {
        /// <summary>Where the forge's buildings go: the drafting table, the shelves and what is built.</summary>
        public const string ForgeBuildingsRoot = "ForgeBuildings";

        /// <summary>
        /// The forge: its bounds and camera, the building system over the level's grid, the drafting
        /// table and the shelves, the building lists, and the construction and storage windows; returns
        /// where the forge's buildings go.
        /// </summary>
        static Transform BuildForge(World world, Ui ui, GameObject player)
        {
            GameObject bounds = Go("CameraBoundsForge", null, new Vector3(0f, 3f, 0f));
            // Layer 2 is Unity's built-in Ignore Raycast layer.
            bounds.layer = 2;
            var area = Add<BoxCollider2D>(bounds);
            // Centred at (0, 3), the 40 by 6 box spans x -20 to 20 and y 0 to 6.
            area.size = new Vector2(40f, 6f);
            area.isTrigger = true;

            // A z of -10 puts the camera in front of the scene's objects, which sit at z 0.
            var camera = Add<CinemachineCamera>(Go("CinemachineCameraForge", null, new Vector3(0f, 1f, -10f)));
            camera.Target.TrackingTarget = player.transform;
            // Orthographic size is half the view height, so the camera shows 10 units vertically.
            camera.Lens.OrthographicSize = 5f;

            // The root has no parent. The table at x 3.5 and the shelves at x -8.5 are positioned
            // relative to it.
            Transform root = Go(ForgeBuildingsRoot).transform;
            GameObject table = Go("DraftingTable", root, new Vector3(3.5f, 0.5f, 0f));
            Trigger(table, Vector2.one);
            var draftingTable = Add<DraftingTable>(table);
            GameObject shelves = Go("Shelfs", root, new Vector3(-8.5f, 0.5f, 0f));
            Trigger(shelves, Vector2.one);
            Add<Shelfs>(shelves);

            var system = Add<BuildingSystem>(Go("BuildingSystem"));
            // The grid is found above the ground tilemap, and the preview tilemap is created on
            // that same grid.
            Grid grid = world.Ground.GetComponentInParent<Grid>();
            Set(system, "grid", grid);
            Set(system, "groundTilemap", world.Ground);
            Set(system, "buildingTilemap", world.Buildings);
            Set(system, "previewTilemap", Tilemap(grid, "Preview", 0));
            // The building system gets the same camera and trigger box created above.
            Set(system, "forgeCamera", camera);
            Set(system, "forgeBounds", area);
            Set(system, "buildingsRoot", root);

            var menu = Add<BuildingMenu>(Go("BuildingMenu"));
            // Two separate lists: Stool and Candle for the forge, Ladder and Lamp for the mine.
            Set(menu, "forgeBuildings", new List<Building> { LoadBuilding("Stool"), LoadBuilding("Candle") });
            Set(menu, "mineBuildings", new List<Building> { LoadBuilding("Ladder"), LoadBuilding("Lamp") });
            // The menu references the same drafting table instance placed under the root.
            Set(menu, "draftingTable", draftingTable);

            BuildConstructionUi(ui.Canvas);
            BuildStorageUi(ui.Canvas);
            return root;
        }

        static Building LoadBuilding(string name) => Resources.Load<Building>("Buildings/" + name);

        static Sprite UiSprite(string name) => Resources.Load<Sprite>("Sprites/UI/" + name);

        static Image Icon(Transform parent, string name) => Add<Image>(Ui(name, parent));

        /// <summary>
        /// The ScrollRect uses its own rect as the viewport and a newly created child as its
        /// content. Callers place their templates under that content.
        /// </summary>
        static ScrollRect Scroll(Transform parent, string name, string content)
        {
            var scroll = Add<ScrollRect>(Ui(name, parent));
            scroll.viewport = (RectTransform)scroll.transform;
            scroll.content = (RectTransform)Ui(content, scroll.transform).transform;
            return scroll;
        }

        static void BuildConstructionUi(Transform canvas)
        {
            var construction = Add<ConstructionUI>(Ui("ConstructionUI", canvas));
            GameObject window = Panel("ConstructionWindow", construction.transform);
            var layout = (RectTransform)Ui("Layout", window.transform).transform;
            // The layout size and the close and balance positions match EquipmentWindow, but here
            // the fields are set one by one.
            layout.sizeDelta = new Vector2(1600f, 900f);
            Set(construction, "window", window);
            Set(construction, "layout", layout);
            Set(construction, "closeButton", Button(layout, "CloseButton", "×", new Vector2(760f, 410f)));
            Set(construction, "balance", Text(layout, "Balance", "", new Vector2(600f, 410f)));
            Set(construction, "moneyIcon", UiSprite("Coin"));
            // The previous and next buttons at x -760 and -100 bracket the category tabs.
            Set(construction, "previousCategoryButton", Button(layout, "PreviousCategory", "<", new Vector2(-760f, 330f)));
            Set(construction, "nextCategoryButton", Button(layout, "NextCategory", ">", new Vector2(-100f, 330f)));
            var categories = new List<Button>();
            var labels = new List<TMP_Text>();
            string[] titles = { "СТАНКИ", "ДЕКОР", "КОМФОРТ" };
            for (int i = 0; i < titles.Length; i++)
            {
                // With i from 0 to 2, the tabs land at x -600, -400 and -200 on the same row of y
                // 330.
                Button category = Button(layout, "Category" + (i + 1), titles[i], new Vector2(-600f + i * 200f, 330f));
                categories.Add(category);
                // The labels list is filled in step with the buttons, so index i of each refers to
                // the same tab.
                labels.Add(category.GetComponentInChildren<TMP_Text>());
            }
            Set(construction, "categoryButtons", categories);
            Set(construction, "categoryLabels", labels);
            Set(construction, "categoryNormalSprite", UiSprite("Tab"));
            Set(construction, "categorySelectedSprite", UiSprite("TabSelected"));
            Set(construction, "catalogCount", Text(layout, "CatalogCount", "", new Vector2(-400f, 260f)));

            ScrollRect items = Scroll(layout, "Items", "ItemsContent");
            Set(construction, "itemsScroll", items);
            Set(construction, "itemsRoot", items.content);
            GameObject cell = Ui("ItemTemplate", items.content);
            var view = Add<ConstructionItemView>(cell);
            Set(view, "background", Add<Image>(cell));
            Set(view, "button", Add<Button>(cell));
            Set(view, "icon", Icon(cell.transform, "Icon"));
            Set(view, "normalSprite", UiSprite("Slot"));
            Set(view, "selectedSprite", UiSprite("SlotSelected"));
            Set(construction, "itemTemplate", view);

            Transform details = Ui("Details", layout, new Vector2(400f, 0f)).transform;
            Set(construction, "detailIcon", Icon(details, "DetailIcon"));
            Set(construction, "detailTitle", Text(details, "DetailTitle", "", new Vector2(0f, 250f)));
            Set(construction, "detailDescription", Text(details, "DetailDescription", "", new Vector2(0f, 180f)));
            Set(construction, "requirementsTitle", Text(details, "RequirementsTitle", "", new Vector2(0f, 100f)));
            Transform costs = Ui("Requirements", details).transform;
            Set(construction, "requirementsRoot", costs);
            // Template for one cost line: an icon, a title and an amount 200 units to the right.
            GameObject row = Ui("RequirementTemplate", costs);
            var requirement = Add<ConstructionRequirementView>(row);
            Set(requirement, "icon", Icon(row.transform, "CostIcon"));
            Set(requirement, "label", Text(row.transform, "CostTitle", ""));
            Set(requirement, "amount", Text(row.transform, "CostAmount", "", new Vector2(200f, 0f)));
            Set(construction, "requirementTemplate", requirement);
            Button start = Button(details, "StartButton", "", new Vector2(0f, -350f));
            Set(construction, "startButton", start);
            Set(construction, "startPrompt", Add<InputPromptText>(start.GetComponentInChildren<TMP_Text>().gameObject));
            // The window is deactivated only after all its children are built and wired.
            window.SetActive(false);
        }

        static void BuildStorageUi(Transform canvas)
        {
            var storage = Add<StorageUI>(Ui("StorageUI", canvas));
            GameObject window = Panel("StorageWindow", storage.transform);
            Transform panel = Ui("Panel", window.transform).transform;
            Set(storage, "window", window);
            Set(storage, "closeButton", Button(panel, "CloseButton", "×", new Vector2(760f, 410f)));
            Set(storage, "moneyText", Text(panel, "Money", "", new Vector2(600f, 410f)));
            Set(storage, "previousTabButton", Button(panel, "PreviousTab", "<", new Vector2(-760f, 330f)));
            Set(storage, "nextTabButton", Button(panel, "NextTab", ">", new Vector2(760f, 330f)));
            ScrollRect tabs = Scroll(panel, "Tabs", "TabsContent");
            Set(storage, "tabsScroll", tabs);
            Set(storage, "tabsRoot", tabs.content);
            // The tab template is a plain Button at the default position inside the tabs content.
            Set(storage, "tabTemplate", Button(tabs.content, "Tab", "", default));
            Set(storage, "tabNormal", UiSprite("Tab"));
            Set(storage, "tabSelected", UiSprite("TabSelected"));

            ScrollRect items = Scroll(panel, "Items", "ItemsContent");
            Set(storage, "itemsScroll", items);
            Set(storage, "itemsRoot", items.content);
            // A storage slot is built from plain parts under a UIScope: a background Image, a
            // child Button, an Icon and an Amount text.
            GameObject slot = Ui("Slot", items.content);
            Add<Image>(slot);
            // The Image added on the button's own object gives the button a graphic of its own,
            // separate from the slot background.
            Add<Button>(Ui("Button", slot.transform)).gameObject.AddComponent<Image>();
            Icon(slot.transform, "Icon");
            Text(slot.transform, "Amount", "");
            Set(storage, "itemTemplate", Add<UIScope>(slot));
            Set(storage, "itemNormal", UiSprite("Slot"));
            Set(storage, "itemSelected", UiSprite("SlotSelected"));

            Transform details = Ui("Details", panel, new Vector2(400f, 0f)).transform;
            Set(storage, "detailIcon", Icon(details, "DetailIcon"));
            Set(storage, "detailTitle", Text(details, "DetailTitle", "", new Vector2(0f, 250f)));
            Set(storage, "detailStats", Text(details, "DetailStats", "", new Vector2(0f, 180f)));
            Set(storage, "detailDescription", Text(details, "DetailDescription", "", new Vector2(0f, 100f)));
            // As with the construction window, the storage window starts inactive.
            window.SetActive(false);
        }
    }
}
