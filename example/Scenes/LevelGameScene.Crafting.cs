/*
 * Builds the crafting side of the level: the oven object under the forge buildings parent, and the
 * recipe, smelting and result windows on the canvas. Each UI component has its fields wired by
 * name to the elements created for it. BuildCrafting builds the oven, then the three windows, then
 * hands both parents to BuildStations. Positions are anchored offsets in canvas units.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static partial class LevelGameScene
    {
        /// <summary>
        /// Local position under the forge buildings parent that BuildCrafting receives. It is
        /// exposed publicly.
        /// </summary>
        public static readonly Vector3 OvenPosition = new Vector3(9.5f, 0.5f, 0f);

        /// <summary>
        /// Crafting: the oven among the forge's buildings, the recipe window, the oven's bellows
        /// window, the minigame results window and the other stations.
        /// </summary>
        static void BuildCrafting(Transform forgeBuildings, Transform canvas)
        {
            GameObject oven = Go("Oven", forgeBuildings, OvenPosition);
            Trigger(oven, Vector2.one);
            var station = Add<Oven>(oven);
            // The oven's recipe list holds exactly one recipe, loaded from resources.
            Set(station, "recipes", new List<CraftRecipe> { Resources.Load<CraftRecipe>("Recipes/IronIngot") });
            Set(station, "minigameSettings", Resources.Load<OvenMinigameSettings>("Settings/OvenMinigame"));

            BuildCraftUi(canvas);
            BuildOvenUi(canvas);
            BuildMinigameResult(canvas);
            // BuildStations gets the same two parents, so other stations sit beside the oven and
            // their windows share the canvas.
            BuildStations(forgeBuildings, canvas);
        }

        static void BuildCraftUi(Transform canvas)
        {
            var craft = Add<CraftUI>(Ui("CraftUI", canvas));
            // The window holds a single Layout child, and every control of the recipe window hangs
            // under that layout.
            GameObject window = Panel("CraftWindow", craft.transform);
            Transform layout = Ui("Layout", window.transform).transform;
            Set(craft, "window", window);
            Set(craft, "closeButton", Button(layout, "CloseButton", "×", new Vector2(760f, 410f)));
            Set(craft, "windowTitle", Text(layout, "CraftTitle", "", new Vector2(0f, 410f)));
            Set(craft, "windowSubtitle", Text(layout, "CraftSubtitle", "", new Vector2(0f, 350f)));
            Set(craft, "recipesRoot", Ui("Recipes", layout).transform);

            // The centre card; the side cards are its copies.
            GameObject card = Panel("RecipeCard", layout);
            ((RectTransform)card.transform).sizeDelta = new Vector2(360f, 480f);
            // resultIcon is the Image on a child of the frame, not the frame object itself.
            Set(craft, "resultIcon", Icon(Ui("ResultIconFrame", card.transform, new Vector2(0f, 140f)).transform, "ResultIcon"));
            Set(craft, "resultTitle", Text(card.transform, "ResultTitle", "", new Vector2(0f, 40f)));
            Transform scroll = Ui("IngredientsScroll", card.transform, new Vector2(0f, -120f)).transform;
            // The nesting is IngredientsScroll, then Viewport, then Ingredients. Only the
            // innermost object becomes ingredientsRoot, and the template row is built there.
            Transform ingredients = Ui("Ingredients", Ui("Viewport", scroll).transform).transform;
            Set(craft, "ingredientsRoot", ingredients);
            Set(craft, "ingredientTemplate", Row(ingredients, "Ingredient", "Icon", "Name", "Count"));

            Set(craft, "recipeStatusText", Text(layout, "RecipeStatus", "", new Vector2(0f, -300f)));
            Button start = Button(layout, "StartButton", "", new Vector2(0f, -380f));
            Set(craft, "startButton", start);
            // InputPromptText is added on the start button's label object. The field then takes
            // that object's TMP_Text, which is the same label that Button created.
            Set(craft, "startButtonText", Add<InputPromptText>(start.GetComponentInChildren<TMP_Text>().gameObject).GetComponent<TMP_Text>());
            Set(craft, "previousRecipeButton", Button(layout, "PreviousRecipe", "<", new Vector2(-600f, 0f)));
            Set(craft, "nextRecipeButton", Button(layout, "NextRecipe", ">", new Vector2(600f, 0f)));
        }

        static void BuildOvenUi(Transform canvas)
        {
            var oven = Add<OvenUI>(Ui("OvenUI", canvas));
            GameObject window = Panel("SmeltingWindow", oven.transform, default, false);
            Transform panel = Panel("SmeltingPanel", window.transform).transform;
            Set(oven, "smeltingWindow", window);
            Set(oven, "smeltingPanel", panel);
            Set(oven, "titleText", Text(panel, "SmeltingTitle", "", new Vector2(0f, 300f)));
            Set(oven, "statusText", Text(panel, "SmeltingStatus", "", new Vector2(0f, 220f)));
            Set(oven, "progressText", Text(panel, "SmeltingProgress", "", new Vector2(0f, -60f)));
            Set(oven, "airText", Text(panel, "Air", "", new Vector2(0f, -160f)));
            Set(oven, "mistakeText", Text(panel, "Mistakes", "", new Vector2(0f, -240f)));

            // The heat fill, safe zone and both boundaries are all children of the one heat bar,
            // so their positions share its 800 by 40 rect.
            Transform heat = Bar(panel, "HeatBar", new Vector2(0f, 100f));
            Set(oven, "heatFill", Icon(heat, "HeatFill"));
            // This field takes the Image's RectTransform rather than the Image itself.
            Set(oven, "safeZone", Icon(heat, "SafeZone").rectTransform);
            Set(oven, "leftBoundary", Ui("LeftBoundary", heat).transform);
            Set(oven, "rightBoundary", Ui("RightBoundary", heat).transform);
            Set(oven, "progressFill", Icon(Bar(panel, "ProgressBar", new Vector2(0f, -20f)), "ProgressFill"));
            Set(oven, "airFill", Icon(Bar(panel, "AirBar", new Vector2(0f, -120f)), "AirFill"));
            Set(oven, "pumpButton", Button(panel, "PumpButton", "", new Vector2(0f, -330f)));
        }

        /// <summary>
        /// Every bar is a panel resized to 800 by 40 at the given position. The heat, progress and
        /// air bars sit at y 100, -20 and -120.
        /// </summary>
        static Transform Bar(Transform parent, string name, Vector2 position)
        {
            GameObject bar = Panel(name, parent, position);
            ((RectTransform)bar.transform).sizeDelta = new Vector2(800f, 40f);
            return bar.transform;
        }

        static void BuildMinigameResult(Transform canvas)
        {
            var result = Add<MinigameResultWindow>(Ui("MinigameResult", canvas));
            GameObject window = Panel("ResultWindow", result.transform, default, false);
            Transform w = window.transform;
            Set(result, "window", window);
            Set(result, "titleText", Text(w, "ResultTitle", "", new Vector2(0f, 350f)));
            Set(result, "itemIcon", Icon(w, "ResultItemIcon"));
            Set(result, "itemName", Text(w, "ResultItem", "", new Vector2(0f, 200f)));
            Set(result, "qualityText", Text(w, "ResultQuality", "", new Vector2(0f, 130f)));
            Set(result, "recordText", Text(w, "ResultRecord", "", new Vector2(0f, 70f)));
            // The badge shares the record text's y of 70 and sits 300 units to its right.
            GameObject badge = Ui("NewRecordBadge", w, new Vector2(300f, 70f));
            Text(badge.transform, "NewRecordLabel", "НОВЫЙ РЕКОРД!");
            Set(result, "newRecordBadge", badge);
            Transform stats = Ui("Stats", w, new Vector2(0f, -100f)).transform;
            Set(result, "statsRoot", stats);
            // Stat template: a Label text and a Value text 300 units to its right, grouped by the
            // UIScope added below.
            GameObject stat = Ui("Stat", stats);
            Text(stat.transform, "Label", "");
            Text(stat.transform, "Value", "", new Vector2(300f, 0f));
            Set(result, "statTemplate", Add<UIScope>(stat));
            // The close button at y -350 is the lowest element; the title at y 350 is the highest.
            Set(result, "closeButton", Button(w, "ResultCloseButton", "ЗАБРАТЬ", new Vector2(0f, -350f)));
        }
    }
}
