/*
 * Builds the interface under one canvas and records, in a Ui object, the parts that other builders
 * need. BuildUi creates its parts in this order: HUD, interaction prompt, dialogue box, choice
 * menu, inventory, notifications and fade layer. Each part is a component whose fields are filled
 * by name through Set. Templates such as resource rows, inventory slots, choice actions and drop
 * views are built once and left inactive. WireUi runs only after the player exists, because it
 * reads the player's components into the notification components.
 */
using Febucci.TextAnimatorForUnity;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static partial class LevelGameScene
    {
        /// <summary>
        /// Carries the canvas and the UI parts that BuildPlayer, the forge builders and WireUi read
        /// after BuildUi returns.
        /// </summary>
        public sealed class Ui
        {
            public Transform Canvas;
            public TMP_Text InteractionPrompt;
            public DropNotifications Drops;
            public UpgradeNotifications Upgrades;
            public MineRescueUI Rescue;
            public Inventory Inventory;
        }

        static Ui BuildUi()
        {
            var ui = new Ui { Canvas = Canvas("UI").transform };
            Transform root = ui.Canvas;

            BuildHud(root, ui);
            // The prompt sits 200 units below centre and starts hidden.
            ui.InteractionPrompt = Text(root, "InteractionPrompt", "", new Vector2(0f, -200f));
            ui.InteractionPrompt.gameObject.SetActive(false);
            BuildDialogue(root);
            BuildChoiceAction(root);
            ui.Inventory = BuildInventory(root);
            BuildNotifications(root, ui);

            // Fade is the last child added under the canvas, so under Unity UI sibling ordering it
            // draws over the other windows. Its overlay is a CanvasGroup on the same object.
            var fade = Add<UIFade>(Ui("Fade", root));
            Set(fade, "overlay", Add<CanvasGroup>(fade.gameObject));
            // The input icon service gets its own scene object, outside the canvas.
            Add<InputIconService>(Go("InputIcons"));
            return ui;
        }

        /// <summary>
        /// A UI object with an Image. Passing false keeps it in the hierarchy but hidden, which is
        /// how most windows here start.
        /// </summary>
        static GameObject Panel(string name, Transform parent, Vector2 position = default, bool active = true)
        {
            GameObject panel = Ui(name, parent, position);
            Add<Image>(panel);
            panel.SetActive(active);
            return panel;
        }

        static void BuildHud(Transform root, Ui ui)
        {
            var hud = Add<HUD>(Ui("HUD", root));
            Transform t = hud.transform;
            // Three HUD panels sit near the corners at (±800, ±450), all hidden at start.
            GameObject building = Panel("PlayerBuilding", t, new Vector2(-800f, -450f), false);
            Set(hud, "playerBuilding", building);
            Set(hud, "playerBuildingImage", Add<Image>(Ui("Icon", building.transform)));
            Set(hud, "playerBuildingCount", Text(building.transform, "PlayerBuildingCount", ""));
            GameObject lantern = Panel("Lantern", t, new Vector2(-800f, 450f), false);
            Set(hud, "lantern", lantern);
            Set(hud, "lanternFill", Add<Image>(Ui("Fill", lantern.transform)));
            Set(hud, "lanternTime", Text(lantern.transform, "LanternTime", ""));
            GameObject depth = Panel("Depth", t, new Vector2(800f, 450f), false);
            Set(hud, "depth", depth);
            Set(hud, "depthValue", Text(depth.transform, "DepthValue", ""));

            var summary = Add<MineRunSummaryWindow>(Ui("MineRunSummary", t));
            GameObject window = Panel("Window", summary.transform, default, false);
            Transform w = window.transform;
            Text(w, "Title", "ИТОГИ ВЫЛАЗКИ", new Vector2(0f, 300f));
            Set(summary, "window", window);
            Set(summary, "runDepthValue", Text(w, "RunDepthValue", "", new Vector2(0f, 200f)));
            Set(summary, "maxDepthValue", Text(w, "MaxDepthValue", "", new Vector2(0f, 150f)));
            GameObject record = Ui("NewRecordBadge", w, new Vector2(200f, 200f));
            Text(record.transform, "NewRecordLabel", "НОВЫЙ РЕКОРД!");
            Set(summary, "newRecordBadge", record);
            Transform rows = Ui("Resources", w).transform;
            Set(summary, "resourcesRoot", rows);
            // Row hands back an inactive UIScope template with an Icon image and Name and Count
            // texts.
            Set(summary, "resourceTemplate", Row(rows, "ResourceTemplate", "Icon", "Name", "Count"));
            GameObject empty = Ui("EmptyState", w);
            Text(empty.transform, "EmptyLabel", "Ничего не добыто");
            Set(summary, "emptyState", empty);
            Button close = Button(w, "CloseButton", "ЗАКРЫТЬ", new Vector2(0f, -300f));
            Set(summary, "closeButton", close);
            // Passing true also searches inactive children. That matters here because the summary
            // window is still inactive, and without it the close button's label would not be
            // found.
            Set(summary, "textCloseButton", close.GetComponentInChildren<TMP_Text>(true));
            Set(summary, "secondaryCloseButton", Button(w, "SecondaryCloseButton", "×", new Vector2(400f, 300f)));
            Set(hud, "mineRunSummary", summary);

            var rescue = Add<MineRescueUI>(Ui("MineRescue", t));
            GameObject sos = Ui("SosButtonRoot", rescue.transform, new Vector2(800f, 350f));
            Set(rescue, "sosButtonRoot", sos);
            Set(rescue, "sosButton", Button(sos.transform, "SosButton", "SOS", default));
            // Unlike the other windows in this file, the confirmation panel is created active.
            GameObject confirm = Panel("ConfirmationWindow", rescue.transform);
            Text(confirm.transform, "Question", "Позвать Бородача на помощь?", new Vector2(0f, 100f));
            Set(rescue, "confirmationWindow", confirm);
            Set(rescue, "confirmButton", Button(confirm.transform, "ConfirmButton", "Да", new Vector2(-150f, -100f)));
            Set(rescue, "cancelButton", Button(confirm.transform, "CancelButton", "Нет", new Vector2(150f, -100f)));
            // RescuePoint is a world object at the scene root, not a UI element. Its y of 0.46 is
            // the same height as PlayerStart.
            Set(rescue, "rescuePoint", Go("RescuePoint", null, new Vector3(-1.5f, 0.46f, 0f)).transform);
            Set(hud, "mineRescue", rescue);
            ui.Rescue = rescue;
        }

        /// <summary>A row template: a UIScope with an icon and texts found by name.</summary>
        static UIScope Row(Transform parent, string name, string icon, params string[] texts)
        {
            GameObject row = Ui(name, parent);
            Add<Image>(Ui(icon, row.transform));
            foreach (string text in texts)
                Text(row.transform, text, "");
            // The row is deactivated before UIScope is added. Unity therefore delays that
            // component's Awake until the row, or a copy of it, becomes active.
            row.SetActive(false);
            return Add<UIScope>(row);
        }

        static void BuildDialogue(Transform root)
        {
            var dialogue = Add<DialogueService>(Ui("Dialogue", root));
            GameObject panel = Panel("DialoguePanel", dialogue.transform, new Vector2(0f, -380f), false);
            Set(dialogue, "dialoguePanel", panel);
            Set(dialogue, "actorName", Text(panel.transform, "ActorName", "", new Vector2(-500f, 60f)));
            TMP_Text line = Text(panel.transform, "DialogueText", "");
            Set(dialogue, "dialogueText", line);
            // The typewriter goes on the same object as the dialogue text it animates.
            Set(dialogue, "typewriter", Add<TypewriterComponent>(line.gameObject));
            Set(dialogue, "avatar", Add<Image>(Ui("Avatar", panel.transform, new Vector2(-700f, 0f))));
            // Each of the seven names fills the field <name>Avatar with the sprite
            // Sprites/Avatars/<name>.
            foreach (string actor in new[] { "oakling", "longbeard", "lumberjack", "knight", "horse", "horse1", "peasant" })
                Set(dialogue, actor + "Avatar", Resources.Load<Sprite>("Sprites/Avatars/" + actor));
        }

        static void BuildChoiceAction(Transform root)
        {
            var choice = Add<ChoiceAction>(Ui("ChoiceAction", root));
            // The cast assumes Ui gives its objects a RectTransform. If it did not, the cast would
            // throw.
            var window = (RectTransform)Ui("Window", choice.transform).transform;
            Set(choice, "window", window);
            Set(choice, "windowGroup", Add<CanvasGroup>(window.gameObject));
            var actions = (RectTransform)Ui("Actions", window).transform;
            Set(choice, "actionsRoot", actions);
            TMP_Text template = Text(actions, "ActionTemplate", "");
            // The action template is hidden before it is stored.
            template.gameObject.SetActive(false);
            Set(choice, "actionTemplate", template);
        }

        static Inventory BuildInventory(Transform root)
        {
            // The inventory window is created active at the bottom of the screen. The Inventory
            // component lives on a separate object and holds three slots.
            GameObject window = Panel("InventoryWindow", root, new Vector2(0f, -480f));
            var inventory = Add<Inventory>(Ui("Inventory", root));
            Set(inventory, "capacity", 3);
            Set(inventory, "inventoryWindow", window);
            Transform slots = Ui("Slots", window.transform).transform;
            Set(inventory, "slotsRoot", slots);
            // The slot template is stored as its GameObject, while the summary row above is stored
            // as its UIScope.
            Set(inventory, "slotTemplate", Row(slots, "SlotTemplate", "Icon", "Amount").gameObject);
            return inventory;
        }

        static void BuildNotifications(Transform root, Ui ui)
        {
            var drops = Add<DropNotifications>(Ui("DropNotifications", root, new Vector2(700f, 0f)));
            GameObject view = Ui("DropTemplate", drops.transform);
            var template = Add<NotificationDropUI>(view);
            Set(template, "canvasGroup", Add<CanvasGroup>(view));
            Set(template, "icon", Add<Image>(Ui("Icon", view.transform)));
            Set(template, "title", Text(view.transform, "DropTitle", ""));
            Set(template, "amount", Text(view.transform, "DropAmount", ""));
            // The drop view is hidden only after all its parts are attached.
            view.SetActive(false);
            Set(drops, "template", template);
            Set(drops, "lanternIcon", Resources.Load<Sprite>("Sprites/Lantern"));
            ui.Drops = drops;

            GameObject panel = Panel("UpgradeNotification", root, new Vector2(0f, 250f));
            var upgrades = Add<UpgradeNotifications>(Ui("UpgradeNotifications", root));
            // The upgrade panel's CanvasGroup is what fills the panel field. The panel object
            // itself stays active.
            Set(upgrades, "panel", Add<CanvasGroup>(panel));
            Set(upgrades, "icon", Add<Image>(Ui("Icon", panel.transform)));
            Set(upgrades, "title", Text(panel.transform, "UpgradeTitle", ""));
            Set(upgrades, "details", Text(panel.transform, "UpgradeDetails", ""));
            // Fills pickaxeIcon, lanternIcon, inventoryIcon and bootsIcon from Sprites/<name>.
            foreach (string icon in new[] { "pickaxe", "lantern", "inventory", "boots" })
                Set(upgrades, icon + "Icon", Resources.Load<Sprite>("Sprites/" + icon));
            ui.Upgrades = upgrades;
        }

        static void WireUi(Ui ui, GameObject player, World world)
        {
            // Every reference is taken with GetComponent on the player. A component the player
            // lacks would be set as null.
            Set(ui.Drops, "buildingPlayer", player.GetComponent<BuildingPlayer>());
            Set(ui.Drops, "playerLantern", player.GetComponent<PlayerLantern>());
            Set(ui.Upgrades, "playerMiner", player.GetComponent<PlayerMiner>());
            Set(ui.Upgrades, "playerLantern", player.GetComponent<PlayerLantern>());
            Set(ui.Upgrades, "inventory", ui.Inventory);
            Set(ui.Upgrades, "character", player.GetComponent<CharacterMain>());
        }
    }
}
