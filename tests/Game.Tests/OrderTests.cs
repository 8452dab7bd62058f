using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using GamePlay;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class OrderTests
    {
        static CraftOrder Order(string name) => Resources.Load<CraftOrder>("Orders/" + name);

        static AbstractCharacter Customer(string name) => GameObject.Find(name).GetComponent<AbstractCharacter>();

        static Play AtTheCounter()
        {
            var play = new Play("LevelGame");
            play.Wait(0.3f);
            CharacterMain.I.transform.position = new Vector3(-13.5f, 0.45f, 0f);
            play.Wait(0.2f);
            return play;
        }

        /// <summary>Opens the counter by jumping beside it and brings the customer there.</summary>
        static void Receive(Play play, AbstractCharacter customer)
        {
            play.Press("space");
            play.Wait(0.5f);
            bool received = false;
            async UniTaskVoid Walk() => received = await OrderCounter.I.ReceiveCustomer(customer);
            Walk().Forget();
            play.Wait(6f);
            Assert.True(received);
        }

        /// <summary>Confirms dialogue lines until the offer window shows (or the cutscene waits).</summary>
        static void TalkUntilOffer(Play play)
        {
            for (int i = 0; i < 40; i++)
            {
                play.Wait(0.5f);
                if (RegularOrderOfferUI.I.IsVisible)
                    return;
                play.Press("enter");
            }
        }

        [Fact]
        public void ACustomerComesToTheCounterItsCutsceneOffersTheOrderAndThePanelShowsIt()
        {
            using var play = AtTheCounter();
            AbstractCharacter horse = Customer("Horse");
            bool refused = false;
            // Before the counter is opened the request is refused at once, with no wait needed.
            async UniTaskVoid Early() => refused = !await OrderCounter.I.ReceiveCustomer(horse);
            Early().Forget();
            Assert.True(refused);
            Receive(play, horse);

            Assert.True(horse.CurrentCutscene.IsPlaying);
            Assert.True(play.Printed("[sound] HorseFootstep"));
            Assert.True(play.Printed("[sound] DoorOpen"));
            TalkUntilOffer(play);
            Assert.True(play.Printed("[text] OfferTitle: Две железные подковы"));

            // Escape does not dismiss a story offer.
            play.Press("escape");
            Assert.True(RegularOrderOfferUI.I.IsVisible);
            play.Press("enter");
            play.Wait(0.5f);

            Assert.Equal(Order("Horseshoes"), OrderSystem.I.CurrentOrder.Order);
            Assert.True(play.Printed("[text] OrderTitle: Две железные подковы"));
            Assert.True(play.Printed("[text] Amount: 0/2"));
        }

        [Fact]
        public void CraftsMoveTheObjectivesAndTheGuideHighlightsTheNextStation()
        {
            using var play = AtTheCounter();
            Receive(play, Customer("Horse"));
            TalkUntilOffer(play);
            play.Press("enter");
            play.Talk(2);
            // Ingredients in storage move the guide on to loading the oven.
            Storage.I.TryAdd(Play.Item("Coal"), 2);
            Storage.I.TryAdd(Play.Item("Iron"), 2);
            play.Wait(1f);

            Assert.True(play.Printed("Загрузи <color=#F2C94C>железо и уголь</color> в печь"));
            play.Talk(2);
            Assert.Single(Object.FindObjectsByType<TutorialObjectHighlight>(FindObjectsSortMode.None));

            OrderObjective ingot = OrderSystem.I.CurrentOrder.Objectives.First(o => o.Item == Play.Item("IronIngot"));
            var recipe = Resources.Load<CraftRecipe>("Recipes/IronIngot");
            // Two crafted ingots complete the objective, even with the first taken out of storage
            // between the crafts.
            Storage.I.TryAdd(Play.Item("IronIngot"), 1);
            OrderSystem.I.OnItemCrafted(Play.Item("IronIngot"), recipe, 0.9f);
            Assert.Equal(1, ingot.Progress);
            Storage.I.TryRemove(Play.Item("IronIngot"));
            OrderSystem.I.OnItemCrafted(Play.Item("IronIngot"), recipe, 0.9f);
            Assert.True(ingot.IsComplete);
        }

        [Fact]
        public void HandingInTakesTheGoodsPaysByQualityAndTheCustomerWalksHome()
        {
            using var play = AtTheCounter();
            AbstractCharacter knight = Customer("Knight");
            // The knight's order needs the grindstone.
            BuildingSystem.I.DebugEnsureBuilding(Resources.Load<Building>("Buildings/Grindstone"));
            Receive(play, knight);
            TalkUntilOffer(play);
            play.Press("enter");
            play.Wait(0.5f);
            // Accepting puts the customer's dull sword into storage.
            Assert.Equal(1, Storage.I.GetAmount(Play.Item("DullSword")));

            int money = ForgeManager.I.Money;
            // Storing the sharpened sword hands it in by itself. Quality 0.3 is Rough (x0.75),
            // which pays 90.
            Storage.I.TryAdd(Play.Item("SharpenedSword"), 1, ItemQualityData.FromScore(0.3f));
            play.Wait(0.5f);
            Assert.Null(OrderSystem.I.CurrentOrder);
            Assert.Equal(0, Storage.I.GetAmount(Play.Item("SharpenedSword")));
            Assert.Equal(money + 90, ForgeManager.I.Money);
            Assert.True(play.Printed("[sound] Sell"));

            play.Talk(12);
            Assert.True(knight.CurrentCutscene.IsFinished);
            // Releasing sends the knight home to x -30.
            OrderCounter.I.ReleaseCustomer(knight).Forget();
            play.Wait(8f);
            Assert.Equal(-30f, knight.transform.position.x, 2);
        }

        [Fact]
        public void RegularCustomersComeOnceUnlockedAndMayBeSentAwayOrServed()
        {
            using var play = AtTheCounter();
            // Opens the counter without the jump used in Receive.
            OrderCounter.I.OpenForTutorial();
            CraftOrder order = Order("RegularHorseshoe");
            RegularOrderManager.I.Unlock(order);
            Assert.True(RegularOrderManager.I.TrySpawnOrderNow(order));
            Assert.True(RegularOrderManager.I.HasActiveOrder(order));
            // A second spawn is refused while the first order is active.
            Assert.False(RegularOrderManager.I.TrySpawnOrderNow(order));
            play.Wait(6f);

            Assert.True(play.Printed("[text] OfferTitle: Подкова"));
            // Escape sends the customer away. After 8 s the order is gone and can spawn again.
            play.Press("escape");
            play.Wait(8f);
            Assert.Null(OrderSystem.I.CurrentOrder);
            Assert.False(RegularOrderManager.I.HasActiveOrder(order));
            Assert.True(RegularOrderManager.I.TrySpawnOrderNow(order));
            // The offer waits while a dialogue or cutscene blocks the player.
            PlayerInputController.I.SetBlockInput(true);
            play.Wait(6f);
            Assert.False(RegularOrderOfferUI.I.IsVisible);
            PlayerInputController.I.SetBlockInput(false);
            play.Wait(0.2f);
            play.Press("enter");
            Assert.Equal(OrderType.Regular, OrderSystem.I.CurrentOrder.Type);
            Storage.I.TryAdd(Play.Item("Horseshoe"), 1);
            play.Wait(0.5f);
            Assert.Equal(30, ForgeManager.I.Money);
        }

        [Fact]
        public void ARegularSharpeningCustomerBringsTheBladeOnceStorageHasRoom()
        {
            using var play = AtTheCounter();
            OrderCounter.I.OpenForTutorial();
            Item sword = Play.Item("DullSword");
            // Fills storage so the customer's blade has no room.
            while (Storage.I.CanAdd(sword))
                Storage.I.TryAdd(sword);
            int swords = Storage.I.GetAmount(sword);
            Assert.True(RegularOrderManager.I.TrySpawnOrderNow(Order("Sword")));
            play.Wait(6f);

            // Enter does not accept while storage is full.
            play.Press("enter");
            Assert.True(RegularOrderOfferUI.I.IsVisible);
            Assert.Null(OrderSystem.I.CurrentOrder);
            // Removing every sword makes room, so the next Enter accepts and the blade arrives.
            Storage.I.TryRemove(sword, swords);
            play.Press("enter");
            Assert.Equal(1, Storage.I.GetAmount(sword));
            Assert.True(play.Printed("[text] Amount: 1/1"));

            Storage.I.TryAdd(Play.Item("SharpenedSword"), 1);
            play.Wait(0.5f);
            Assert.Null(OrderSystem.I.CurrentOrder);
            Assert.True(ForgeManager.I.Money > 0);
        }

        [Fact]
        public void EachStoryOrderPlaysThroughToPayment()
        {
            var cases = new[] { ("Horse", "Horseshoe", 2), ("Lumberjack", "Axe", 1), ("Knight", "SharpenedSword", 1) };
            foreach (var (name, goods, amount) in cases)
            {
                // Each case loads a fresh level, since the play is disposed at the end of each
                // pass.
                using var play = AtTheCounter();
                BuildingSystem.I.DebugEnsureBuilding(Resources.Load<Building>("Buildings/Grindstone"));
                AbstractCharacter customer = Customer(name);
                Receive(play, customer);
                TalkUntilOffer(play);
                play.Press("enter");
                play.Talk(6);
                Storage.I.TryAdd(Play.Item(goods), amount);
                play.Talk(14);

                Assert.True(customer.CurrentCutscene.IsFinished, name);
                Assert.True(ForgeManager.I.Money > 0, name);
                Assert.False(PlayerInputController.I.IsInputBlocked, name);
            }
        }

        [Fact]
        public void QualityBandsSetThePay()
        {
            // The values sit on both sides of each edge: 0.45, 0.7 and 0.9 already count as the
            // higher band.
            var bands = new[] { 0.44f, 0.45f, 0.69f, 0.7f, 0.89f, 0.9f }.Select(CraftQualityUtility.FromScore);
            Assert.Equal(new[] { CraftQuality.Rough, CraftQuality.Standard, CraftQuality.Standard, CraftQuality.Fine, CraftQuality.Fine, CraftQuality.Masterwork }, bands);
            Assert.Equal(new[] { 0.75f, 1f, 1.25f, 1.5f }, new[] { CraftQuality.Rough, CraftQuality.Standard, CraftQuality.Fine, CraftQuality.Masterwork }.Select(q => q.GetRewardMultiplier()));
        }

        [Fact]
        public void AProductionPlanCountsWhatIsOwned()
        {
            using var play = new Play("LevelGame");
            CraftOrder axe = Order("Axe");
            var owned = new Dictionary<Item, int> { [Play.Item("IronIngot")] = 1, [Play.Item("Coal")] = 5 };

            // Plan for 2 axes, given 1 owned ingot and 5 coal.
            ProductionPlan plan = ProductionPlanner.Build(axe.Production, axe.Result, 2, item => owned.TryGetValue(item, out int n) ? n : 0);

            Assert.True(plan.IsValid);
            Assert.Equal(new[] { 1, 2, 2 }, plan.Steps.Select(s => s.RequiredCrafts));
            var raw = plan.RawMaterials.ToDictionary(r => r.Item.name, r => r);
            Assert.Equal(1, raw["Iron"].Required);
            Assert.True(raw["Coal"].IsSatisfied);
            Assert.False(raw["Wood"].IsSatisfied);
            // Null inputs give an invalid plan.
            Assert.False(ProductionPlanner.Build(null, null, 0, _ => 0).IsValid);
        }

        [Fact]
        public void ASecondOfferOverAShownOneDismissesTheFirst()
        {
            using var play = AtTheCounter();
            var dismissed = new List<string>();
            RegularOrderOfferUI.I.Show(new CustomerOrderRequest(Order("RegularHorseshoe")), () => true, null, () => dismissed.Add("first"));
            RegularOrderOfferUI.I.Show(new CustomerOrderRequest(Order("RegularAxe")), () => true, null, () => dismissed.Add("second"));
            play.Wait(0.1f);

            // Showing the second offer dismisses the first through its callback. The second offer
            // stays shown.
            Assert.Equal(new[] { "first" }, dismissed);
            Assert.True(play.Printed("[text] OfferTitle: Топор"));
        }
    }
}
