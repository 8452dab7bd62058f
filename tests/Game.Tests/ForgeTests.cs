/*
 * Tests the forge floor in the level scene: the storage window, the drafting table catalog, and
 * placing, paying for, merging and removing buildings on the Buildings tilemap. OpenDecor walks
 * the player to the drafting table and switches its window to the decor tab. TryPlace skips the
 * menu and starts a placement directly at a world x, confirms it, and cancels it if it was
 * refused. That way a failed attempt does not leave placement mode active for the next call. Built
 * compares a tile in row 0 with a tile asset loaded from resources.
 */
using System.Collections;
using GamePlay;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    public class ForgeTests
    {
        static Play InLevel(int money = 0)
        {
            var play = new Play("LevelGame");
            play.Wait(0.5f);
            ForgeManager.I.Money = money;
            return play;
        }

        static Building Building(string name) => Resources.Load<Building>("Buildings/" + name);

        static Tilemap Buildings => GameObject.Find("Buildings").GetComponent<Tilemap>();

        /// <summary>
        /// Only row y = 0 is checked, because all forge buildings in these tests sit on that floor
        /// row.
        /// </summary>
        static bool Built(string tile, int x) => Buildings.GetTile(new Vector3Int(x, 0, 0)) == Resources.Load<TileBase>("Tiles/" + tile);

        /// <summary>At the drafting table with its window open on the decor: the candle, then the stool.</summary>
        static void OpenDecor(Play play)
        {
            CharacterMain.I.transform.position = new Vector3(3.5f, 0.46f, 0f);
            play.Wait(0.3f);
            // The "r" key moves the open window to the decor tab, which lists the candle first and
            // then the stool.
            play.Keys("e", "r");
        }

        /// <summary>Starts placing at x on the floor and confirms; a refused one is cancelled.</summary>
        static bool TryPlace(Play play, float x, string building)
        {
            // Placement is still active after confirming only when the spot was refused. Escape
            // then ends it so the next attempt starts clean.
            BuildingSystem.I.BeginPlacement(Building(building), new Vector3(x, 0.5f, 0f), () => { });
            play.Keys("enter");
            bool placed = !BuildingSystem.I.IsPlacementMode;
            if (!placed)
                play.Keys("escape");
            return placed;
        }

        [Fact]
        public void TheStorageWindowShowsTheGoodsByTabAndCloses()
        {
            using var play = InLevel();
            // A quality score of 0.95 is what prints the quality line checked below.
            Storage.I.TryAdd(Play.Item("Coal"), 2, ItemQualityData.FromScore(0.95f));
            play.Keys("tab");
            Assert.True(StorageUI.I.IsOpen);
            Assert.True(play.Printed("[text] Amount: 2"));
            Assert.True(play.Printed("[text] DetailTitle: Уголь"));
            Assert.True(play.Printed("КАЧЕСТВО:</color> ШЕДЕВР   <color=#B88A4A>КОЛИЧЕСТВО:</color> 2"));

            int mark = play.Mark();
            // On the next tab no Amount text is printed, because coal does not appear there.
            play.Keys("r");
            Assert.DoesNotContain("[text] Amount: ", play.Since(mark));
            play.Keys("r");
            // A second "r" reaches tab index 2. The first slot's Amount text is empty there, so
            // slots without goods show no number.
            Assert.Equal(2, Play.Get<int>(StorageUI.I, "tabIndex"));
            Assert.Equal("", Play.Get<System.Collections.Generic.List<UIScope>>(StorageUI.I, "slots")[0].Text("Amount").text);

            play.Keys("escape");
            Assert.False(StorageUI.I.IsOpen);
            Assert.False(PlayerInputController.I.IsInputBlocked);
        }

        [Fact]
        public void TheDraftingTableListsBuildingsAndOnlyAnAffordableOneStartsPlacement()
        {
            using var play = InLevel(50);
            OpenDecor(play);
            Assert.True(ConstructionUI.I.IsOpen);
            Assert.True(play.Printed("[text] CatalogCount: ДЕКОР  ·  2"));
            Assert.True(play.Printed("[text] DetailTitle: СВЕЧА"));
            // The candle needs one unit it lacks (0/1), so confirming it changes nothing.
            Assert.True(play.Printed("[text] CostAmount: 0/1"));
            Assert.True(play.Printed("[text] StartButtonLabel: НЕДОСТУПНО"));

            play.Keys("enter");
            Assert.True(ConstructionUI.I.IsOpen);
            Assert.False(BuildingSystem.I.IsPlacementMode);

            // The stool is affordable with 50. Confirming it closes the window and starts
            // placement.
            play.Keys("rightArrow", "enter");
            Assert.True(play.Printed("[text] StartButtonLabel: [Enter]  ПОСТРОИТЬ"));
            Assert.False(ConstructionUI.I.IsOpen);
            Assert.True(BuildingSystem.I.IsPlacementMode);
        }

        [Fact]
        public void PlacementMovesPlacesWhereItFitsPaysReturnsOnCancelAndRemoves()
        {
            using var play = InLevel(50);
            OpenDecor(play);
            // Starting placement costs nothing; the money stays at 50 until the piece is set down.
            play.Keys("rightArrow", "enter", "enter");
            Assert.True(BuildingSystem.I.IsPlacementMode);
            Assert.Equal(50, ForgeManager.I.Money);

            // One step right puts the stool on cell 4. Going from 50 to 40 shows the stool costs
            // 10.
            play.Keys("rightArrow", "enter");
            Assert.False(BuildingSystem.I.IsPlacementMode);
            Assert.True(Built("Stool", 4));
            Assert.Equal(40, ForgeManager.I.Money);
            Assert.False(PlayerInputController.I.IsInputBlocked);
            // Opening and closing storage prints the money, which confirms that the displayed
            // balance follows the payment.
            play.Keys("tab", "escape");
            Assert.True(play.Printed("[text] Money: 40"));

            play.Keys("e", "rightArrow", "enter", "rightArrow", "enter");
            Assert.True(BuildingSystem.I.IsPlacementMode);
            Assert.Equal(40, ForgeManager.I.Money);
            // Cancelling a placement returns to the construction window rather than to free play,
            // and nothing is charged.
            play.Keys("escape");
            Assert.False(BuildingSystem.I.IsPlacementMode);
            Assert.True(ConstructionUI.I.IsOpen);

            // The "x" key removes the stool that was just placed at cell 4.
            play.Keys("rightArrow", "enter", "rightArrow", "x");
            Assert.False(Built("Stool", 4));
        }

        [Fact]
        public void AWideBuildingFitsOnlyOnFreeFloorInsideTheForge()
        {
            using var play = InLevel(200);
            Building workbench = Building("Workbench");
            // The wide workbench placed at x = 5.5 snaps to (5, 0.5). The next three spots are
            // then refused, in turn because of the overlap, the forge floor around the drafting
            // table, and the area outside the forge.
            Assert.True(TryPlace(play, 5.5f, "Workbench"));
            Assert.Equal(new Vector3(5f, 0.5f, 0f), BuildingSystem.I.GetPlacedBuildingInstance(workbench).transform.position);
            Assert.False(TryPlace(play, 6.5f, "Workbench"));
            Assert.False(TryPlace(play, 3.5f, "Workbench"));
            Assert.False(TryPlace(play, 0.5f, "Workbench"));

            BuildingSystem.I.BeginPlacement(workbench, new Vector3(19.5f, 0.5f, 0f));
            // The cell stays at 19 after rightArrow, so the cursor cannot move past that edge.
            play.Keys("rightArrow");
            Assert.Equal(new Vector3Int(19, 0, 0), Play.Get<Vector3Int>(BuildingSystem.I, "_placementCell"));
            play.Keys("enter");
            Assert.Equal(140, ForgeManager.I.Money);
        }

        [Fact]
        public void ACandleOnAStoolMergesIntoOnePieceAndIsPaidFor()
        {
            using var play = InLevel(100);
            Storage.I.TryAdd(Play.Item("Coal"), 1);
            // Putting a candle on the cell where a stool stands replaces both with one merged
            // tile. 100 - 85 = 15 money and the single coal pay for the two pieces.
            Assert.True(TryPlace(play, 5.5f, "Stool"));
            Assert.True(TryPlace(play, 5.5f, "Candle"));
            Assert.True(Built("StoolWithCandle", 5));
            Assert.Equal(85, ForgeManager.I.Money);
            Assert.Equal(0, Storage.I.GetAmount(Play.Item("Coal")));
            // The merged piece occupies the cell, so another stool there is refused.
            Assert.False(TryPlace(play, 5.5f, "Stool"));
        }

        [Fact]
        public void BuildingsArePurchasableWithTheirMoneyAndItemsOnlyFromTheirList()
        {
            using var play = InLevel(49);
            Building grindstone = Building("Grindstone"), ladder = Building("Ladder");
            // The grindstone can be bought only after it is added to the forge list. The list
            // count read by reflection after two adds is 3.
            Assert.False(BuildingMenu.I.CanPurchaseForForge(grindstone));
            BuildingMenu.I.AddBuildingForForge(grindstone);
            BuildingMenu.I.AddBuildingForForge(grindstone);
            Assert.Equal(3, ((ICollection)Play.Get<object>(BuildingMenu.I, "forgeBuildings")).Count);
            // 49 is one short of the grindstone's 50 money. Even at 60 it also needs sandstone,
            // and with 2 sandstone the purchase becomes possible.
            Assert.False(BuildingMenu.I.CanPurchaseForForge(grindstone));
            ForgeManager.I.Money = 60;
            Assert.False(BuildingMenu.I.CanPurchaseForForge(grindstone));
            Storage.I.TryAdd(Play.Item("Sandstone"), 2);
            Assert.True(BuildingMenu.I.CanPurchaseForForge(grindstone));
            // Spend takes 50 money (60 to 10) and one sandstone (2 to 1).
            BuildingMenu.I.Spend(grindstone);
            Assert.Equal(10, ForgeManager.I.Money);
            Assert.Equal(1, Storage.I.GetAmount(Play.Item("Sandstone")));

            Assert.False(BuildingMenu.I.CanPurchaseForMine(grindstone));
            // Mine purchases use a separate list: the grindstone is not on it, and the ladder
            // costs 5 (10 to 5). The lamp is refused with 5 left.
            Assert.True(BuildingMenu.I.TryPurchaseForMine(ladder));
            Assert.Equal(5, ForgeManager.I.Money);
            Assert.Equal(1, BuildingPlayer.I.GetAmount(ladder));
            Assert.False(BuildingMenu.I.TryPurchaseForMine(Building("Lamp")));
        }

        [Fact]
        public void StorageTabsFilterByItemTypeAndLeaveOutEquipment()
        {
            using var play = InLevel();
            // Items created at run time and given the Parts and Equipment types check the tab
            // filters without relying on resource assets.
            foreach (ItemType type in new[] { ItemType.Parts, ItemType.Equipment })
            {
                var item = ScriptableObject.CreateInstance<Item>();
                Example.Build.Set(item, "type", type);
                Storage.I.TryAdd(item, 1);
            }
            Storage.I.TryAdd(Play.Item("Coal"), 1);
            Storage.I.TryAdd(Play.Item("Iron"), 1);
            play.Keys("tab");
            // The same entries list object is read again after each tab switch. Its count goes 3,
            // 2, 1, 0, and the first tab leaves out the equipment item.
            var entries = Play.Get<IList>(StorageUI.I, "entries");
            Assert.Equal(3, entries.Count);
            play.Keys("r");
            Assert.Equal(2, entries.Count);
            play.Keys("r");
            Assert.Single(entries);
            play.Keys("r");
            Assert.Empty(entries);
        }
    }
}
