/*
 * Builds the orders part of the level. This covers the order system and a counter with a service
 * point beside it. A regular-order manager gets one customer. Three story customers each get their
 * cutscene and order. The order HUD and the offer window are added last. Every customer starts at
 * the shared home x, and BuildOrders returns a Story holding the counter's collider and the three
 * story characters.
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
        public static readonly Vector3 CounterPosition = new Vector3(-14.5f, 0.5f, 0f);
        /// <summary>
        /// Home is 15.5 units left of the counter at x -14.5.
        /// </summary>
        public const float CustomerHomeX = -30f;

        /// <summary>The counter with its customers, the order system, the order panel and the offer window.</summary>
        static Story BuildOrders(Transform canvas)
        {
            Add<OrderSystem>(Go("OrderSystem"));

            GameObject counterObject = Go("OrderCounter", null, CounterPosition);
            Trigger(counterObject, new Vector2(2f, 1f));
            Add<SpriteRenderer>(counterObject).sprite = Resources.Load<Sprite>("Sprites/Buildings/Counter");
            var counter = Add<OrderCounter>(counterObject);
            // The service point is one unit left of the counter, at (-15.5, 0.5, 0), and is
            // created without a parent.
            Set(counter, "servicePoint", Go("ServicePoint", null, CounterPosition + Vector3.left).transform);

            // The regular-order list holds only the peasant; the other three customers are wired
            // to their story orders instead.
            var regulars = new List<AbstractCharacter> { Customer<AbstractCharacter>("Peasant", SoundID.Footstep) };
            Set(Add<RegularOrderManager>(Go("RegularOrders")), "customers", regulars);

            // This box repeats the forge camera bounds: centre (0, 3), size 40 by 6, layer 2,
            // trigger. It is a separate object. The horse and lumberjack orders reference it.
            GameObject forgeArea = Go("ForgeArea", null, new Vector3(0f, 3f, 0f));
            forgeArea.layer = 2;
            var area = Add<BoxCollider2D>(forgeArea);
            area.size = new Vector2(40f, 6f);
            area.isTrigger = true;

            var horse = Customer<CharacterHorse>("Horse", SoundID.HorseFootstep);
            var horseOrder = Cutscene<HorseOrder>(horse, "horseOrder", "Orders/Horseshoes");
            // The horse order takes the area through a property; the lumberjack order gets it
            // through Set.
            horseOrder.ForgeAreaCollider = area;
            var lumberjack = Customer<AbstractCharacter>("Lumberjack", SoundID.Footstep);
            var lumberjackOrder = Cutscene<LumberjackOrder>(lumberjack, "lumberjackOrder", "Orders/Axe");
            Set(lumberjackOrder, "AxeHeadRecipe", Resources.Load<CraftRecipe>("Recipes/AxeHead"));
            Set(lumberjackOrder, "buildingWorkbench", Resources.Load<Building>("Buildings/Workbench"));
            Set(lumberjackOrder, "returnForgeCollider", area);
            var knight = Customer<AbstractCharacter>("Knight", SoundID.Footstep);
            var knightOrder = Cutscene<KnightOrder>(knight, "sharpeningOrder", "Orders/Sword");
            Set(knightOrder, "dullSword", Resources.Load<Item>("Items/DullSword"));
            Set(knightOrder, "grindstoneBuilding", Resources.Load<Building>("Buildings/Grindstone"));

            BuildOrderHud(canvas);
            BuildOfferWindow(canvas);
            return new Story { Counter = counterObject.GetComponent<BoxCollider2D>(), Horse = horse, Lumberjack = lumberjack, Knight = knight };
        }

        /// <summary>The customer's story order, played at the counter.</summary>
        static T Cutscene<T>(AbstractCharacter customer, string orderField, string order) where T : AbstractCutscene
        {
            // The cutscene lives on the customer's object. The customer's currentCutscene field
            // points back to it, and orderField names the field that takes the order on that
            // cutscene type.
            var cutscene = Add<T>(customer.gameObject);
            Set(cutscene, orderField, Resources.Load<CraftOrder>(order));
            Set(customer, "currentCutscene", cutscene);
            return cutscene;
        }

        /// <summary>A customer waiting out of sight at its home, shown while it walks to the counter and back.</summary>
        static T Customer<T>(string name, SoundID footstep) where T : AbstractCharacter
        {
            // Every customer starts at x -30, y 0.5, left of the counter.
            GameObject customer = Go(name, null, new Vector3(CustomerHomeX, 0.5f, 0f));
            Trigger(customer, new Vector2(0.8f, 1f));
            // As a kinematic body, the customer is not moved by gravity or forces.
            Add<Rigidbody2D>(customer).bodyType = RigidbodyType2D.Kinematic;
            GameObject view = Go("View", customer.transform);
            Add<SpriteRenderer>(view).sprite = Resources.Load<Sprite>("Sprites/Customers/" + name);
            var mover = Add<CustomerMover>(customer);
            Set(mover, "speed", 3f);
            Set(mover, "footstep", footstep);
            // The character is added after the mover so that the mover can be set on it next.
            var character = Add<T>(customer);
            Set(character, "customerMover", mover);
            return character;
        }

        static void BuildOrderHud(Transform canvas)
        {
            var hud = Add<OrderHUD>(Ui("OrderHUD", canvas, new Vector2(-700f, 300f)));
            GameObject panel = Panel("OrderPanel", hud.transform);
            Text(panel.transform, "Header", "");
            Set(hud, "panel", panel);
            Set(hud, "title", Text(panel.transform, "OrderTitle", ""));
            Set(hud, "targetIcon", Add<Image>(Ui("TargetIcon", panel.transform)));
            Set(hud, "targetAmount", Text(panel.transform, "TargetAmount", ""));
            Set(hud, "productionChain", Text(panel.transform, "ProductionChain", ""));
            Set(hud, "requirementsLabel", Text(panel.transform, "RequirementsLabel", ""));
            Transform rows = Ui("Requirements", panel.transform).transform;
            Set(hud, "requirementsRoot", rows);
            // Beyond the row's three named parts, the template gets extra Completed and CrossedOut
            // children.
            UIScope row = Row(rows, "RequirementTemplate", "Icon", "NameText", "Amount");
            Ui("Completed", row.transform);
            Ui("CrossedOut", row.transform);
            Set(hud, "requirementTemplate", row);
        }

        static void BuildOfferWindow(Transform canvas)
        {
            var offer = Add<RegularOrderOfferUI>(Ui("OrderOffer", canvas));
            GameObject window = Panel("OfferWindow", offer.transform);
            Set(offer, "window", window);
            Set(offer, "title", Text(window.transform, "OfferTitle", "", new Vector2(0f, 150f)));
            Set(offer, "icon", Add<Image>(Ui("OfferIcon", window.transform, new Vector2(0f, 60f))));
            Set(offer, "amount", Text(window.transform, "OfferAmount", "", new Vector2(0f, 0f)));
            Set(offer, "reward", Text(window.transform, "OfferReward", "", new Vector2(0f, -50f)));
            // Accept and reject buttons sit side by side at x -150 and 150, below the reward text.
            Set(offer, "acceptButton", Button(window.transform, "AcceptButton", "ПРИНЯТЬ", new Vector2(-150f, -150f)));
            Set(offer, "rejectButton", Button(window.transform, "RejectButton", "ОТКАЗАТЬ", new Vector2(150f, -150f)));
        }
    }
}
