using System.Linq;
using GamePlay;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class OvenTests
    {
        static OvenMinigameSettings Settings => Resources.Load<OvenMinigameSettings>("Settings/OvenMinigame");

        static Oven Oven => Object.FindFirstObjectByType<Oven>();

        /// <summary>The level with the player at the oven and iron ore and coal in storage.</summary>
        static Play AtOven(int iron = 0, int coal = 0)
        {
            var play = new Play("LevelGame");
            play.Wait(0.5f);
            Storage.I.TryAdd(Play.Item("Iron"), iron);
            Storage.I.TryAdd(Play.Item("Coal"), coal);
            // Stands the player just below the oven position.
            CharacterMain.I.transform.position = Example.LevelGameScene.OvenPosition - new Vector3(0f, 0.04f, 0f);
            play.Wait(0.3f);
            return play;
        }

        /// <summary>Opens the oven and starts its first recipe, the iron ingot, then presses to begin.</summary>
        static void StartIronIngot(Play play)
        {
            play.Keys("e", "enter");
            play.Wait(0.3f);
            play.Keys("e");
        }

        /// <summary>Pumps in short strokes, as a careful player does, until the smelt is done.</summary>
        static void SmeltCarefully(Play play)
        {
            // Capped at 400 ticks (40 s).
            for (int i = 0; i < 400 && !OvenUI.I.State.IsComplete; i++)
            {
                OvenMinigameState state = OvenUI.I.State;
                // Pumps only while the heat plus the carried-over inertia stays under the mark.
                // This keeps clear of overheating, and the 100% result expected later depends on
                // that.
                if (state.Heat + 0.3f * state.HeatInertia < 0.52f)
                    play.Hold(0.1f, "e");
                else
                    play.Wait(0.1f);
            }
        }

        [Fact]
        public void TheCraftWindowShowsTheRecipesWithWhatIsOwnedAndRefusesWhatCannotBeMade()
        {
            using var play = AtOven(iron: 1);
            play.Keys("e");
            Assert.True(CraftUI.I.IsOpenFor(OvenUI.I));
            Assert.True(play.Printed("[text] CraftTitle: ПЛАВИЛЬНАЯ ПЕЧЬ"));
            Assert.True(play.Printed("[text] ResultTitle: Железный слиток"));
            Assert.True(play.Printed("[text] Count: 1/1"));
            Assert.True(play.Printed("[text] Count: 0/1"));
            // Only 0 of 1 coal is owned, so starting is unavailable.
            Assert.True(play.Printed("[text] StartButtonLabel: [Enter]  НЕДОСТУПНО"));

            // The refused start takes nothing from storage.
            play.Keys("enter");
            Assert.False(Oven.IsBusy);
            Assert.Equal(1, Storage.I.GetAmount(Play.Item("Iron")));

            play.Keys("escape");
            Assert.False(CraftUI.I.IsOpen);
            Assert.False(PlayerInputController.I.IsInputBlocked);
            Assert.Empty(OvenUI.I.Recipes);
        }

        [Fact]
        public void StartingTakesTheIngredientsAndTheBellowsHeatUntilCoolingOrOverheatingCountsAsMistakes()
        {
            using var play = AtOven(iron: 2, coal: 1);
            play.Keys("e");
            // The Enter that starts the smelt, held on, neither begins nor pumps it.
            play.Hold(1f, "enter");
            Assert.True(Oven.IsBusy);
            // Starting takes one iron and the one coal.
            Assert.Equal(1, Storage.I.GetAmount(Play.Item("Iron")));
            Assert.Equal(0, Storage.I.GetAmount(Play.Item("Coal")));
            Assert.True(play.Printed("[text] SmeltingTitle: ПЛАВКА: Железный слиток"));
            Assert.True(play.Printed("[text] PumpButtonLabel: ЗАЖАТЬ МЕХИ  [Enter] / [E]"));

            // Nothing runs before the start press.
            play.Wait(1f);
            // Heat stays exactly at the start value until the start press.
            Assert.Equal(Settings.StartHeat, OvenUI.I.State.Heat);
            play.Keys("e");
            Assert.True(play.Printed("[text] SmeltingStatus: ЗАЖМИТЕ КНОПКУ ДЛЯ РАЗОГРЕВА"));

            // Enter pumps as E does, as the pump button shows.
            play.Hold(1.5f, "enter");
            Assert.Equal(OvenHeatZone.Safe, OvenUI.I.State.Zone);
            Assert.True(play.Printed("[sound] OvenPump"));
            Assert.True(play.Printed("[text] SmeltingStatus: РАБОЧАЯ ТЕМПЕРАТУРА — удерживайте жар"));
            // Another second of pumping overheats.
            play.Hold(1f, "e");
            Assert.Equal(1, OvenUI.I.State.OverheatCount);
            Assert.True(play.Printed("[text] SmeltingStatus: ПЕРЕГРЕВ — ждите, пока жар спадёт!"));
            // Four seconds idle cool the oven to cold, the second mistake.
            play.Wait(4f);
            Assert.Equal(OvenHeatZone.Cold, OvenUI.I.State.Zone);
            Assert.Equal(2, OvenUI.I.State.MistakeCount);
            Assert.True(play.Printed("[text] SmeltingStatus: ОСТЫВАНИЕ — верните жар в зелёную зону"));
            Assert.True(play.Printed("[text] Mistakes: СБОИ  2"));
        }

        [Fact]
        public void TheResultShowsQualityAndRecordAndClosingItStoresTheIngotWithThatQuality()
        {
            using var play = AtOven(iron: 1, coal: 1);
            StartIronIngot(play);
            SmeltCarefully(play);
            play.Wait(1f);
            Assert.True(MinigameResultWindow.I.IsOpen);
            Assert.True(play.Printed("[text] ResultTitle: ПЛАВКА ЗАВЕРШЕНА"));
            Assert.True(play.Printed("[text] ResultQuality: КАЧЕСТВО  <color=#56CCF2>100% — ШЕДЕВР</color>"));
            Assert.True(play.Printed("[text] ResultRecord: РЕКОРД  100%"));
            Assert.True(play.Printed("[text] NewRecordLabel: НОВЫЙ РЕКОРД!"));
            Assert.True(play.Printed("[text] Label: Перегревы"));
            // The ingot is stored only when the window closes.
            Assert.Equal(0, Storage.I.GetAmount(Play.Item("IronIngot")));

            play.Keys("enter");
            Assert.False(MinigameResultWindow.I.IsOpen);
            Assert.False(Oven.IsBusy);
            Assert.False(PlayerInputController.I.IsInputBlocked);
            var ingot = Storage.I.Stacks.Single(stack => stack.item == Play.Item("IronIngot"));
            Assert.Equal(1, ingot.amount);
            Assert.Equal(1f, ingot.Quality.Score);
        }

        [Fact]
        public void ABusyOvenReopensItsSmeltAndItsResultWaitsForRoomInStorage()
        {
            using var play = AtOven(iron: 1, coal: 1);
            StartIronIngot(play);
            // Fills storage so the result has no room.
            while (Storage.I.TryAdd(Play.Item("Sandstone"), 1)) { }
            SmeltCarefully(play);
            play.Wait(1f);
            Assert.True(play.Printed("[text] SmeltingStatus: В хранилище нет места для результата"));
            Assert.False(OvenUI.I.IsSmelting);
            Assert.True(Oven.IsBusy);
            Assert.False(PlayerInputController.I.IsInputBlocked);

            // Removing 3 sandstone makes room.
            Storage.I.TryRemove(Play.Item("Sandstone"), 3);
            int mark = play.Mark();
            // "e" on a busy oven reopens its smelt instead of the craft window.
            play.Keys("e");
            Assert.True(OvenUI.I.IsSmelting);
            Assert.False(CraftUI.I.IsOpen);
            Assert.Contains(play.Since(mark), line => line.Contains("[text] SmeltingTitle: ПЛАВКА: Железный слиток"));
            play.Keys("e");
            SmeltCarefully(play);
            play.Wait(1f);
            play.Keys("enter");
            Assert.False(Oven.IsBusy);
            Assert.Equal(1, Storage.I.GetAmount(Play.Item("IronIngot")));
        }

        [Fact]
        public void PumpingHeatsAndSpendsAirWhileIdlingCoolsAndRefillsAndEmptyBellowsLockUntilRefilled()
        {
            var state = new OvenMinigameState(Settings);
            state.SetPumping(true);
            Advance(state, 1f);
            Assert.True(state.Heat > Settings.StartHeat);
            // One second of pumping spends 0.3 air.
            Assert.Equal(0.7f, state.Air, 3);
            Assert.Equal(Settings.MaxHeatInertia, state.HeatInertia);

            state.SetPumping(false);
            float heat = state.Heat;
            Advance(state, 0.1f);
            // Inertia keeps heating for a moment after release.
            Assert.True(state.Heat > heat && state.HeatInertia > 0f);
            Advance(state, 1f);
            heat = state.Heat;
            Advance(state, 0.5f);
            Assert.Equal(0f, state.HeatInertia);
            // Once inertia is spent, heat falls linearly at the cooling rate.
            Assert.Equal(heat - Settings.CoolingRate * 0.5f, state.Heat, 3);
            Assert.True(state.Air > 0.7f);

            state.SetPumping(true);
            Advance(state, 4f, () => state.IsAirLocked);
            Assert.Equal(0f, state.Air);
            Assert.False(state.IsPumping);
            Assert.Equal(1, state.ExhaustionCount);
            // The lock ends between 0.9 and 1.1 s after running dry. Pumping then resumes by
            // itself, since pumping was still set on.
            Advance(state, 0.9f);
            Assert.True(state.IsAirLocked);
            Advance(state, 0.2f);
            Assert.False(state.IsAirLocked);
            Assert.True(state.IsPumping);
        }

        [Fact]
        public void TheZoneFollowsTheHeatAndOnlyTheWorkingZoneSmelts()
        {
            var state = new OvenMinigameState(Settings);
            Assert.Equal(OvenHeatZone.Cold, state.Zone);
            state.SetPumping(true);
            Advance(state, 1f);
            Assert.Equal(OvenHeatZone.Cold, state.Zone);
            Assert.Equal(0f, state.Progress);
            Advance(state, 0.5f);
            Assert.Equal(OvenHeatZone.Safe, state.Zone);
            Assert.True(state.HasReachedWorkingZone && state.Progress > 0f);
            Advance(state, 1f);
            Assert.Equal(OvenHeatZone.Hot, state.Zone);
            float progress = state.Progress;
            Advance(state, 0.2f);
            // No progress is made while hot.
            Assert.Equal(progress, state.Progress);

            state.SetPumping(false);
            Advance(state, 30f, () => state.IsExtinguished);
            Assert.Equal(0f, state.Heat);
            // Cooling out of the working zone counts as the third mistake, besides the overheat
            // and the going out.
            Assert.Equal(new[] { 1, 1, 3 }, new[] { state.OverheatCount, state.ExtinguishCount, state.MistakeCount });
            state.SetPumping(true);
            Advance(state, 0.05f);
            Assert.False(state.IsExtinguished);
        }

        [Fact]
        public void QualityFallsByAStepPerMistakeDownToItsFloor()
        {
            var state = new OvenMinigameState(Settings);
            Assert.Equal(1f, state.QualityScore);
            // Left alone, the fire goes out: one mistake.
            Advance(state, 2f);
            Assert.Equal(1, state.MistakeCount);
            Assert.Equal(1f - Settings.MistakePenalty, state.QualityScore, 3);

            // Held without a break, the bellows overheat and run dry again and again.
            state.SetPumping(true);
            Advance(state, 30f);
            Assert.True(state.MistakeCount > 6);
            // Quality never drops below the floor.
            Assert.Equal(Settings.MinimumQuality, state.QualityScore);
        }

        [Fact]
        public void TheRecordIsKeptOnlyWhenBeatenAndClosingHandsBack()
        {
            using var play = AtOven();
            int closed = 0;
            foreach (float quality in new[] { 0.8f, 0.6f, 0.9f })
            {
                MinigameResultWindow.I.Show(new MinigameResultData(ForgeMinigameType.Oven, Play.Item("IronIngot"), quality, null), () => closed++);
                play.Wait(0.1f);
                bool isNew = Play.Get<GameObject>(MinigameResultWindow.I, "newRecordBadge").activeSelf;
                string record = Play.Get<TMPro.TMP_Text>(MinigameResultWindow.I, "recordText").text;
                // Only 0.6 fails to beat the record so far.
                Assert.Equal(quality != 0.6f, isNew);
                Assert.Equal(quality == 0.9f ? "РЕКОРД  90%" : "РЕКОРД  80%", record);
                // Escape closes the window and calls back each time.
                play.Keys("escape");
            }
            Assert.Equal(3, closed);
            Assert.Equal(90, MinigameRecordStore.GetBestPercent(ForgeMinigameType.Oven));
        }

        /// <summary>Runs the state in small steps for the given time, or until the condition holds.</summary>
        static void Advance(OvenMinigameState state, float seconds, System.Func<bool> until = null)
        {
            // 0.01 s steps, so 1 s is 100 steps. The condition is checked before each step.
            for (int step = 0; step < Mathf.RoundToInt(seconds * 100f) && until?.Invoke() != true; step++)
                state.Advance(0.01f);
        }
    }
}
