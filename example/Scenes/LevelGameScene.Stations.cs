/*
 * Builds the forge's crafting stations: the anvil in the world, and the minigame windows of the
 * anvil, grindstone and workbench on the canvas. MinigameWindow creates the hidden window, its
 * panel and four texts shared by every station, and stores them on the UI component under fixed
 * field names. Each caller then adds its own bar, icons or button to the returned panel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Example.Build;

namespace Example
{
    public static partial class LevelGameScene
    {
        /// <summary>
        /// World centre of the anvil. y = 0.5 is the middle of cell row 0, the first row above the
        /// ground cells, which end at row -1.
        /// </summary>
        public static readonly Vector3 AnvilPosition = new Vector3(12.5f, 0.5f, 0f);

        /// <summary>
        /// The anvil among the forge's buildings and the windows of the anvil, the grindstone and the
        /// workbench (the last two are built from the drafting table: their prefabs carry them).
        /// </summary>
        static void BuildStations(Transform forgeBuildings, Transform canvas)
        {
            GameObject anvil = Go("Anvil", forgeBuildings, AnvilPosition);
            Trigger(anvil, Vector2.one);
            // The anvil gets a one-cell interaction trigger and a recipe list holding only the
            // Horseshoe recipe.
            Set(Add<Anvil>(anvil), "recipes", Recipes("Horseshoe"));

            var anvilUi = Add<AnvilUI>(Ui("AnvilUI", canvas));
            // The bar sits 100 units above the panel centre. Target and marker are created inside
            // it, so they move in the bar's space.
            Transform forging = Bar(MinigameWindow(anvilUi, "Forging"), "ForgingBar", new Vector2(0f, 100f));
            Set(anvilUi, "target", Icon(forging, "Target").rectTransform);
            Set(anvilUi, "marker", Icon(forging, "Marker").rectTransform);

            var grindstoneUi = Add<GrindstoneUI>(Ui("GrindstoneUI", canvas));
            Transform sharpening = MinigameWindow(grindstoneUi, "Sharpening");
            // The cursor icon is a child of the Wheel panel, which sits 60 units up.
            Set(grindstoneUi, "cursor", Icon(Panel("Wheel", sharpening, new Vector2(0f, 60f)).transform, "Cursor").rectTransform);
            GameObject hold = Panel("HoldButton", sharpening, new Vector2(0f, -330f));
            Text(hold.transform, "HoldButtonLabel", "ТОЧИТЬ (удерживать)");
            // The holdButton field receives the GrindstoneHoldButton component itself, not its
            // GameObject.
            Set(grindstoneUi, "holdButton", Add<GrindstoneHoldButton>(hold));

            var workbenchUi = Add<WorkbenchUI>(Ui("WorkbenchUI", canvas));
            Transform assembly = Bar(MinigameWindow(workbenchUi, "Assembly"), "AssemblyBar", new Vector2(0f, 100f));
            Set(workbenchUi, "goldenArea", Icon(assembly, "GoldenArea").rectTransform);
            Set(workbenchUi, "marker", Icon(assembly, "Marker").rectTransform);
        }

        /// <summary>
        /// Loads one CraftRecipe from Recipes/&lt;name&gt; for each name, in the order given. With
        /// no names it returns an empty list.
        /// </summary>
        static List<CraftRecipe> Recipes(params string[] names) => names.Select(name => Resources.Load<CraftRecipe>("Recipes/" + name)).ToList();

        /// <summary>The window every station's minigame shares: its panel, title, status and counters.</summary>
        static Transform MinigameWindow(Component ui, string name)
        {
            // The window is created inactive, so the minigame stays hidden until its UI turns the
            // window on. The inner panel is left active.
            GameObject window = Panel(name + "Window", ui.transform, default, false);
            Transform panel = Panel(name + "Panel", window.transform).transform;
            Set(ui, "minigameWindow", window);
            Set(ui, "minigamePanel", panel);
            // The four texts start empty and are stacked at y = 300, 220, -60 and -160. A bar at y
            // = 100 therefore falls between the status and progress lines.
            Set(ui, "titleText", Text(panel, name + "Title", "", new Vector2(0f, 300f)));
            Set(ui, "statusText", Text(panel, name + "Status", "", new Vector2(0f, 220f)));
            Set(ui, "progressText", Text(panel, name + "Progress", "", new Vector2(0f, -60f)));
            Set(ui, "mistakeText", Text(panel, name + "Mistakes", "", new Vector2(0f, -160f)));
            return panel;
        }
    }
}
