/*
 * Drives the level scene through keyboard input at the equipment stand and checks both of its
 * menus, the shop and the upgrades. AtStand loads the level, sets the money, optionally unlocks
 * upgrades and moves the player to the stand. Each test then presses keys and checks the game
 * state and the printed log lines. Money is set before the player arrives, so every price check is
 * measured against a known balance.
 */
using GamePlay;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EquipmentTests
    {
        /// <summary>In the level at the equipment stand with the money given.</summary>
        static Play AtStand(int money, bool unlocked = false)
        {
            var play = new Play("LevelGame");
            play.Wait(0.5f);
            ForgeManager.I.Money = money;
            if (unlocked)
                Object.FindFirstObjectByType<Equipment>().UnlockUpgrades();
            // The short wait after moving gives the stand time to register the player before the
            // first key press.
            CharacterMain.I.transform.position = new Vector3(2f, 0.46f, 0f);
            play.Wait(0.3f);
            return play;
        }

        static Building Building(string name) => Resources.Load<Building>("Buildings/" + name);

        [Fact]
        public void TheStandOffersTheShopAndUpgradesThatStayLockedUntilUnlocked()
        {
            using var play = AtStand(0);
            play.Keys("e");
            Assert.True(ChoiceAction.I.IsOpen);
            Assert.True(play.Printed("[text] Action: Экипировка"));
            Assert.True(play.Printed("[text] Action: Улучшение"));

            // With two choices, leftArrow from the first lands on the second, the locked upgrades
            // entry. Confirming it leaves the choice menu open instead of opening the upgrade
            // window.
            play.Keys("leftArrow", "enter");
            Assert.Equal(1, ChoiceAction.I.SelectedIndex);
            Assert.True(ChoiceAction.I.IsOpen);
            // Two escape presses must close everything and leave exactly one select sound after
            // the mark, with input no longer blocked.
            int mark = play.Mark();
            play.Press("escape");
            play.Keys("escape");
            Assert.False(ChoiceAction.I.IsOpen);
            Assert.Single(play.Since(mark), line => line.Contains("[sound] UISelect"));
            Assert.False(EquipmentUpgradeUI.I.IsOpen);
            Assert.False(PlayerInputController.I.IsInputBlocked);

            // Once unlocked, the same entry reached by rightArrow opens the upgrade window.
            // Reopening the stand and confirming the first entry opens the shop.
            Object.FindFirstObjectByType<Equipment>().UnlockUpgrades();
            play.Keys("e", "rightArrow", "enter");
            Assert.True(EquipmentUpgradeUI.I.IsOpen);
            play.Keys("escape", "e", "enter");
            Assert.True(EquipmentShopUI.I.IsOpen);
        }

        [Fact]
        public void TheShopSellsMineBuildingsForMoneyAndRefusesWithoutIt()
        {
            using var play = AtStand(12);
            play.Keys("e", "enter");
            Assert.True(play.Printed("[text] ItemPrice: 10 монет"));
            Assert.True(play.Printed("[text] DetailStatus: В ИНВЕНТАРЕ: 0"));

            // Starting with 12, buying a ladder leaves 7, so the ladder costs 5. The following
            // lamp purchase is refused with 7 left, and the buy label changes.
            play.Keys("enter");
            Assert.Equal(7, ForgeManager.I.Money);
            Assert.Equal(1, BuildingPlayer.I.GetAmount(Building("Ladder")));
            Assert.True(play.Printed("[text] ItemStatus: В СНАРЯЖЕНИИ: 1"));

            play.Keys("rightArrow", "enter");
            Assert.Equal(7, ForgeManager.I.Money);
            Assert.Equal(0, BuildingPlayer.I.GetAmount(Building("Lamp")));
            Assert.True(play.Printed("[text] BuyButtonLabel: НЕДОСТУПНО"));
        }

        [Fact]
        public void UpgradesRaiseTheLevelForTheirPricePerLevelUpToTheTop()
        {
            using var play = AtStand(2000, true);
            var miner = CharacterMain.I.GetComponent<PlayerMiner>();
            play.Keys("e", "rightArrow", "enter");
            Assert.True(play.Printed("[text] PickaxePrice: 100"));
            Assert.True(play.Printed("[text] LanternStat: ФОНАРЬ НЕ ПОЛУЧЕН"));
            Assert.True(play.Printed("[text] BackpackPrice: 120"));

            // The first pickaxe step costs the printed 100 (2000 to 1900).
            play.Keys("enter");
            Assert.Equal(2, miner.PickaxeLevel);
            Assert.Equal(1900, ForgeManager.I.Money);
            Assert.True(play.Printed("[text] UpgradeTitle: КИРКА"));
            Assert.True(play.Printed("[text] PickaxePrice: 350"));
            // Three presses reach level 4 and leave 550. 1900 - 550 = 1350, of which 350 is the
            // level-3 price, so level 4 costs 1000 and the third press buys nothing at the top.
            play.Keys("enter", "enter", "enter");
            Assert.Equal(4, miner.PickaxeLevel);
            Assert.Equal(550, ForgeManager.I.Money);
            Assert.True(play.Printed("[text] StartButtonLabel: МАКСИМУМ"));

            CharacterMain.I.GetComponent<PlayerLantern>().GiveLantern();
            // Lantern level 2 costs 80 and the first backpack step costs 120, which brings
            // capacity to 4. The next prices shown are 300 and 250.
            play.Keys("downArrow", "enter", "downArrow", "enter");
            Assert.Equal(2, CharacterMain.I.GetComponent<PlayerLantern>().LanternLevel);
            Assert.Equal(4, Inventory.I.Capacity);
            Assert.Equal(550 - 80 - 120, ForgeManager.I.Money);
            Assert.True(play.Printed("[text] LanternPrice: 300"));
            Assert.True(play.Printed("[text] BackpackPrice: 250"));
        }

        [Fact]
        public void AFailedUpgradeGivesTheMoneyBack()
        {
            using var play = AtStand(100, true);
            var miner = CharacterMain.I.GetComponent<PlayerMiner>();
            play.Keys("e", "rightArrow", "enter");
            // Maxing the pickaxe from the money-changed event makes the upgrade fail after the
            // money is taken. The test expects the full 100 back and no buy sound.
            ForgeManager.I.MoneyChanged += () => miner.UpgradePickaxe(PlayerMiner.MaxPickaxeLevel);
            int mark = play.Mark();
            play.Keys("enter");
            Assert.Equal(100, ForgeManager.I.Money);
            Assert.DoesNotContain(play.Since(mark), line => line.Contains("[sound] Buy"));
        }
    }
}
