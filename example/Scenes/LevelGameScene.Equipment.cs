/*
 * Builds the equipment stand and its two windows, a shop and an upgrade window. One window builder
 * wires the fields both windows share: window, fading group, layout, close button and balance. The
 * shop gets one item-cell template and a details pane. The upgrade window gets a fixed set of
 * three rows, configured directly through the row view. The stand is placed without a parent,
 * unlike the oven and the drafting table.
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
        /// The equipment stand by the mine descent, with its shop of mine buildings and its upgrade
        /// window.
        /// </summary>
        static void BuildEquipment(Ui ui)
        {
            // Without a parent, this position is the stand's world position.
            GameObject stand = Go("Equipment", null, new Vector3(2f, 0.5f, 0f));
            Trigger(stand, Vector2.one);
            Add<Equipment>(stand);
            BuildEquipmentShopUi(ui.Canvas);
            BuildEquipmentUpgradeUi(ui.Canvas);
        }

        /// <summary>A window under a UI object: the window, its fading group and its scaled layout.</summary>
        static RectTransform EquipmentWindow(Component owner, string name)
        {
            // Whichever owner is passed in receives the same five field names, so the shop and the
            // upgrade window share this wiring.
            GameObject window = Panel(name, owner.transform);
            var layout = (RectTransform)Ui("Layout", window.transform).transform;
            // The layout is 1600 by 900, half-extents 800 and 450. The close button at (760, 410)
            // and the balance at (600, 410) therefore fall in its top-right corner.
            layout.sizeDelta = new Vector2(1600f, 900f);
            Set(owner, "window", window);
            Set(owner, "windowGroup", Add<CanvasGroup>(window));
            Set(owner, "layout", layout);
            Set(owner, "closeButton", Button(layout, "CloseButton", "×", new Vector2(760f, 410f)));
            Set(owner, "balance", Text(layout, "Balance", "", new Vector2(600f, 410f)));
            return layout;
        }

        static void BuildEquipmentShopUi(Transform canvas)
        {
            var shop = Add<EquipmentShopUI>(Ui("EquipmentShopUI", canvas));
            RectTransform layout = EquipmentWindow(shop, "EquipmentShopWindow");
            Set(shop, "catalogCount", Text(layout, "CatalogCount", "", new Vector2(-400f, 330f)));

            // Item cells go under the ScrollRect's content child, and the shop's itemsRoot points
            // at that same child.
            ScrollRect items = Scroll(layout, "Items", "ItemsContent");
            Set(shop, "itemsScroll", items);
            Set(shop, "itemsRoot", items.content);
            // The template cell sits inside the content. Its background, button, icon and three
            // texts are all on or under this one object.
            GameObject cell = Ui("ItemTemplate", items.content);
            var view = Add<EquipmentShopItemView>(cell);
            Set(view, "background", Add<Image>(cell));
            Set(view, "button", Add<Button>(cell));
            Set(view, "icon", Icon(cell.transform, "Icon"));
            Set(view, "title", Text(cell.transform, "ItemTitle", ""));
            Set(view, "price", Text(cell.transform, "ItemPrice", ""));
            Set(view, "status", Text(cell.transform, "ItemStatus", ""));
            Set(view, "normalSprite", UiSprite("Slot"));
            Set(view, "selectedSprite", UiSprite("SlotSelected"));
            Set(shop, "itemTemplate", view);

            GameObject details = Ui("Details", layout, new Vector2(400f, 0f));
            // The details pane has its own CanvasGroup, separate from the window's fading group.
            Set(shop, "detailsGroup", Add<CanvasGroup>(details));
            Transform d = details.transform;
            Set(shop, "detailIcon", Icon(d, "DetailIcon"));
            Set(shop, "detailCategory", Text(d, "DetailCategory", "", new Vector2(0f, 300f)));
            Set(shop, "detailTitle", Text(d, "DetailTitle", "", new Vector2(0f, 250f)));
            Set(shop, "detailDescription", Text(d, "DetailDescription", "", new Vector2(0f, 180f)));
            // The label, current value and purchased value sit in one row at x 0, 150 and 300.
            Transform stats = Ui("Stats", d, new Vector2(0f, 100f)).transform;
            Set(shop, "statLabel", Text(stats, "StatLabel", ""));
            Set(shop, "currentValue", Text(stats, "CurrentValue", "", new Vector2(150f, 0f)));
            Set(shop, "purchasedValue", Text(stats, "PurchasedValue", "", new Vector2(300f, 0f)));
            Set(shop, "detailStatus", Text(d, "DetailStatus", "", new Vector2(0f, 50f)));
            Set(shop, "price", Text(d, "Price", "", new Vector2(0f, -250f)));
            Set(shop, "message", Text(d, "Message", "", new Vector2(0f, -300f)));
            Button buy = Button(d, "BuyButton", "", new Vector2(0f, -350f));
            Set(shop, "buyButton", buy);
            Set(shop, "buyPrompt", Add<InputPromptText>(buy.GetComponentInChildren<TMP_Text>().gameObject));
        }

        static void BuildEquipmentUpgradeUi(Transform canvas)
        {
            var upgrades = Add<EquipmentUpgradeUI>(Ui("EquipmentUpgradeUI", canvas));
            RectTransform layout = EquipmentWindow(upgrades, "EquipmentUpgradeWindow");
            var rows = new List<EquipmentUpgradeItemView>();
            // Rows are made in the order Pickaxe, Lantern, Backpack. The icon list below is loaded
            // in the same order: pickaxe, lantern, inventory.
            foreach (EquipmentShopKind kind in new[] { EquipmentShopKind.Pickaxe, EquipmentShopKind.Lantern, EquipmentShopKind.Backpack })
            {
                // rows.Count is taken before each Add, so the rows land at y 250, 50 and -150.
                GameObject row = Ui(kind.ToString(), layout, new Vector2(0f, 250f - rows.Count * 200f));
                Transform r = row.transform;
                var view = Add<EquipmentUpgradeItemView>(row);
                // These rows are passed to Configure rather than set by field name. Their columns
                // run from x -600 to 650 in steps of 250.
                view.Configure(kind, Add<Button>(row), Add<Image>(row), Icon(r, "Icon"), Text(r, kind + "Title", "", new Vector2(-600f, 0f)),
                    Text(r, kind + "Level", "", new Vector2(-350f, 0f)), Text(r, kind + "Stat", "", new Vector2(-100f, 0f)),
                    Text(r, kind + "NextLevel", "", new Vector2(150f, 0f)), Text(r, kind + "NextStat", "", new Vector2(400f, 0f)),
                    Text(r, kind + "Price", "", new Vector2(650f, 0f)), UiSprite("Slot"), UiSprite("SlotSelected"));
                rows.Add(view);
            }
            Set(upgrades, "items", rows);
            Set(upgrades, "upgradeIcons", new List<Sprite> { Resources.Load<Sprite>("Sprites/pickaxe"), Resources.Load<Sprite>("Sprites/lantern"), Resources.Load<Sprite>("Sprites/inventory") });
            // The start button at y -380 sits below the last row at y -150.
            Button start = Button(layout, "StartButton", "", new Vector2(0f, -380f));
            Set(upgrades, "startButton", start);
            Set(upgrades, "startPrompt", Add<InputPromptText>(start.GetComponentInChildren<TMP_Text>().gameObject));
        }
    }
}
