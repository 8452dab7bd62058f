/*
 * Tests the three crafting stations end to end in the level, and also their minigame state classes
 * on their own. At sets up the level with items stored and the player at the anvil or at a built
 * station, and Begin starts the first recipe. Each level test then steers its minigame frame by
 * frame from the state object's live values, and TakeResult closes the result window and checks
 * the stored product. The last three tests build the state classes directly and step them by fixed
 * times, so the scores can be traced exactly.
 */
using System;
using System.Linq;
using GamePlay;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StationTests
    {
        /// <summary>
        /// One frame at 60 frames a second: the step used when steering a minigame by its live
        /// state.
        /// </summary>
        const float Frame = 1f / 60f;

        /// <summary>The level with the player at the anvil, or at the grindstone or workbench built as the orders build them.</summary>
        static Play At(string building, params (string item, int amount)[] stored)
        {
            var play = new Play("LevelGame");
            play.Wait(0.5f);
            // Ingredients go into storage first. A null building keeps the player at the anvil's
            // position.
            foreach (var (item, amount) in stored)
                Storage.I.TryAdd(Play.Item(item), amount);
            Vector3 position = Example.LevelGameScene.AnvilPosition;
            if (building != null)
            {
                // The building is loaded from Resources under Buildings/ and forced into place
                // through the debug entry point. The player then stands at its x on the surface,
                // at y 0.46.
                Building placed = Resources.Load<Building>("Buildings/" + building);
                Assert.True(BuildingSystem.I.DebugEnsureBuilding(placed));
                position = BuildingSystem.I.GetPlacedBuildingInstance(placed).transform.position;
            }
            CharacterMain.I.transform.position = new Vector3(position.x, 0.46f, 0f);
            play.Wait(0.3f);
            return play;
        }

        /// <summary>Interact, confirm the first recipe, and press to begin the minigame.</summary>
        static void Begin(Play play)
        {
            // e opens the station, enter confirms the selected recipe, and the second e starts the
            // minigame; the 0.4 s after each press lets the UI react.
            foreach (string key in new[] { "e", "enter", "e" })
            {
                play.Press(key);
                play.Wait(0.4f);
            }
        }

        /// <summary>Closes the results and checks the item went into storage with the run's quality.</summary>
        static void TakeResult(Play play, string item, float quality)
        {
            // Single fails unless exactly one stack of the item exists, and that stack's quality
            // must match the run's score to three places.
            play.Wait(1f);
            Assert.True(MinigameResultWindow.I.IsOpen);
            play.Press("enter");
            play.Wait(0.2f);
            var stack = Storage.I.Stacks.Single(s => s.item == Play.Item(item));
            Assert.Equal(1, stack.amount);
            Assert.Equal(quality, stack.Quality.Score, 3);
            Assert.False(PlayerInputController.I.IsInputBlocked);
        }

        [Fact]
        public void TheAnvilForgesAHorseshoeWhereHitsOnTargetCountAndMissesLowerTheQuality()
        {
            using var play = At(null, ("IronIngot", 1));
            Begin(play);
            Assert.Equal(0, Storage.I.GetAmount(Play.Item("IronIngot")));
            Assert.True(Anvil.I.IsBusy);
            Assert.True(play.Printed("[text] ForgingTitle: КОВКА: Железная подкова"));

            var state = Play.Get<AnvilMinigameState>(AnvilUI.I, "state");
            // A strike right away lands off target and counts one miss with the fail sound. Before
            // each later strike, the loop waits frame by frame until the marker is within a
            // quarter of the target width from its centre, and it repeats until the count reaches
            // five.
            play.Press("space");
            Assert.Equal(1, state.MissCount);
            Assert.True(play.Printed("[sound] AnvilFail"));
            while (!state.IsComplete)
            {
                while (Mathf.Abs(state.Marker - state.TargetCenter) > state.TargetWidth / 4f)
                    play.Wait(Frame);
                play.Press("space");
            }
            Assert.True(play.Printed("[text] ForgingProgress: УДАРЫ  5/5"));
            Assert.True(play.Printed("[sound] AnvilWin"));
            // The one miss must pull quality at least 0.1 below perfect; the 0.001 absorbs float
            // error.
            Assert.True(state.QualityScore < 1f - 0.1f + 0.001f);

            TakeResult(play, "Horseshoe", state.QualityScore);
            Assert.True(play.Printed("[text] ResultTitle: КОВКА ЗАВЕРШЕНА"));
            Assert.True(play.Printed("[text] Label: Промахи"));
            Assert.False(Anvil.I.IsBusy);
        }

        [Fact]
        public void TheGrindstoneSharpensWhileHeldInGreenAndKeepsTheRunsMistakes()
        {
            using var play = At("Grindstone", ("DullSword", 1));
            Begin(play);
            var state = Play.Get<GrindstoneMinigameState>(GrindstoneUI.I, "state");
            // Held at once, in red: one mistake; then held from the approach of each green zone on.
            play.Hold(0.3f, "space");
            Assert.Equal(1, state.RedMistakeCount);
            while (!state.IsComplete)
            {
                // The loop holds in green, and holds in yellow only while the angle is short of
                // the zone's centre, that is, while coming into a green. It lets go in the yellow
                // after a green and in red, so the run ends with only the first red mistake.
                bool approaching = state.Angle < state.GetZoneCenter(state.ZoneIndex);
                bool hold = state.CurrentZone == GrindstoneMinigameState.Zone.Green
                    || state.CurrentZone == GrindstoneMinigameState.Zone.Yellow && approaching;
                play.Hold(Frame, hold ? new[] { "space" } : Array.Empty<string>());
            }
            Assert.Equal(1, state.MistakeCount);
            Assert.True(play.Printed("[sound] GrindstoneTouch"));
            Assert.True(play.Printed("[sound] GrindstoneWin"));
            Assert.True(play.Printed("[text] SharpeningMistakes: ОШИБКИ  1"));

            TakeResult(play, "SharpenedSword", state.QualityScore);
            Assert.Equal(0, Storage.I.GetAmount(Play.Item("DullSword")));
            // The station keeps the last run's mistake count after the result has been taken.
            Assert.Equal(1, UnityEngine.Object.FindFirstObjectByType<Grindstone>().LastMistakeCount);
        }

        [Fact]
        public void TheWorkbenchAssemblesTheAxeWhileTheMarkerIsKeptInTheGoldenArea()
        {
            using var play = At("Workbench", ("AxeHead", 1), ("Wood", 1));
            Begin(play);
            var state = Play.Get<WorkbenchMinigameState>(WorkbenchUI.I, "state");
            // Half a second of right arrow pushes the marker out of the golden area, which is the
            // run's one mistake. The loop then steers toward the area's centre and stops inside a
            // 0.02 dead band, so it doesn't overshoot every frame.
            play.Hold(0.5f, "rightArrow");
            Assert.False(state.IsInArea);
            Assert.True(play.Printed("[sound] WorkbenchTensionLoop"));
            while (!state.IsComplete)
            {
                float offset = state.AreaCenter - state.Marker;
                play.Hold(Frame, Mathf.Abs(offset) < 0.02f ? Array.Empty<string>() : new[] { offset < 0f ? "leftArrow" : "rightArrow" });
            }
            Assert.Equal(1, state.MistakeCount);
            Assert.True(play.Printed("[sound] WorkbenchZoneEnter"));
            Assert.True(play.Printed("[sound] WorkbenchWin"));

            TakeResult(play, "Axe", state.QualityScore);
            Assert.True(play.Printed("[text] ResultTitle: СБОРКА ЗАВЕРШЕНА"));
            // Both ingredients must be used up, so their summed amounts reach 0.
            Assert.Equal(0, Storage.I.GetAmount(Play.Item("AxeHead")) + Storage.I.GetAmount(Play.Item("Wood")));
        }

        [Fact]
        public void ARecipeWithoutItsIngredientsCannotStartAndCancelSpendsNothing()
        {
            using var play = At(null);
            // Nothing to start: the focus is on the close button, so confirming closes.
            foreach (string key in new[] { "e", "enter" })
            {
                play.Press(key);
                play.Wait(0.4f);
            }
            // The label shows the recipe can't start, and confirming closed the window without
            // making the anvil busy.
            Assert.True(play.Printed("[text] StartButtonLabel: [Enter]  НЕДОСТУПНО"));
            Assert.False(CraftUI.I.IsOpen);
            Assert.False(Anvil.I.IsBusy);

            // With the ingot stored and a second recipe added, the window can start a recipe;
            // escape then closes it, and the ingot is still in storage.
            Storage.I.TryAdd(Play.Item("IronIngot"), 1);
            Anvil.I.AddRecipe(Resources.Load<CraftRecipe>("Recipes/AxeHead"));
            play.Press("e");
            play.Wait(0.4f);
            Assert.True(play.Printed("[text] StartButtonLabel: [Enter]  НАЧАТЬ"));
            // With the axe head the lumberjack adds, the switcher moves between the anvil's two recipes.
            var shown = Play.Get<CraftRecipe>(CraftUI.I, "selectedRecipe");
            play.Press("rightArrow");
            play.Wait(0.4f);
            Assert.NotEqual(shown, Play.Get<CraftRecipe>(CraftUI.I, "selectedRecipe"));
            play.Press("escape");
            play.Wait(0.4f);
            Assert.False(CraftUI.I.IsOpen);
            Assert.False(PlayerInputController.I.IsInputBlocked);
            Assert.Equal(1, Storage.I.GetAmount(Play.Item("IronIngot")));
        }

        [Fact]
        public void AForgingsQualityIsTheHitsMeanPrecisionLessAPenaltyPerMiss()
        {
            // Three hits finish this run and each miss costs 0.1, as the later scores show. After
            // half a second the marker sits on the target, so the first strike hits at precision
            // 1.
            var state = new AnvilMinigameState(3, 1f, 0.2f, 0.1f);
            state.Advance(0.5f);
            Assert.True(state.Strike());
            Assert.Equal(1f, state.QualityScore, 3);

            // The target moved on: a strike where it was misses.
            Assert.False(state.Strike());
            Assert.Equal(0.9f, state.QualityScore, 3);

            // The marker turns at the end of the bar; a strike half way to the target's edge scores 0.75.
            float target = state.TargetCenter;
            // The marker reaches the bar's end at 1 after 0.5 s, turns, and travels back 1 -
            // (target + 0.05). It stops 0.05 past the target's centre, half of the 0.1 half width,
            // which scores 0.75. Quality then reads (1 + 0.75) / 2 - 0.1 = 0.775.
            state.Advance(0.5f + 1f - (target + 0.05f));
            Assert.True(state.Strike());
            Assert.Equal((1f + 0.75f) / 2f - 0.1f, state.QualityScore, 3);
            Assert.Equal(new[] { 2, 1 }, new[] { state.HitCount, state.MissCount });

            // Once the run is complete, a further strike returns false and isn't counted as a
            // miss.
            while (!state.IsOnTarget)
                state.Advance(0.01f);
            Assert.True(state.Strike());
            Assert.True(state.IsComplete);
            Assert.False(state.Strike());
            Assert.Equal(1, state.MissCount);
        }

        [Fact]
        public void GreenSharpensWhileHeldYellowIsFreeAndRedOrAMissedGreenCostQuality()
        {
            // Two zones at 90 and 270 degrees: green 60 wide, yellow 20 either side; 60 degrees a second.
            var state = new GrindstoneMinigameState(new GrindstoneMinigameSettings(2, 60f, 20f, 60f, 0f, 0.5f, 0.2f, 0.1f, 0.5f));
            // Unheld for 0.75 s, the wheel ends in yellow. Holding for 1 s sharpens one zone and
            // leaves it in yellow again. Holding through yellow costs nothing, so quality stays 1
            // with no mistakes.
            Run(state, 0.75f, false);
            Assert.Equal(GrindstoneMinigameState.Zone.Yellow, state.CurrentZone);
            Run(state, 1f, true);
            Assert.Equal(1, state.SharpenedZoneCount);
            Assert.Equal(GrindstoneMinigameState.Zone.Yellow, state.CurrentZone);
            Run(state, 0.5f, true);
            Assert.Equal(1f, state.QualityScore);
            Assert.Equal(0, state.MistakeCount);

            // Held into red: a mistake, and quality drains while it is held (about 10 degrees here).
            Run(state, 0.25f, true);
            Assert.Equal(GrindstoneMinigameState.Zone.Red, state.CurrentZone);
            Assert.Equal(1, state.RedMistakeCount);
            Assert.InRange(state.QualityScore, 0.8f, 0.83f);
            float quality = state.QualityScore;
            // Released in red, quality stays unchanged, so the drain applies only while held.
            Run(state, 1.25f, false);
            Assert.Equal(quality, state.QualityScore);

            // Green let go: one missed green for the whole pass.
            Run(state, 0.5f, false);
            // Passing the second green unheld costs 0.2 once; the red touch and the missed green
            // make the two mistakes at the end.
            Assert.Equal(1, state.MissedGreenCount);
            Assert.Equal(quality - 0.2f, state.QualityScore, 3);
            Run(state, 0.75f, true);
            Assert.True(state.IsComplete);
            Assert.Equal(2, state.MistakeCount);
        }

        [Fact]
        public void OnlyTimeInTheGoldenAreaAssemblesAndTimeOutsideCostsQuality()
        {
            // Direction 0 stays put and 1 or -1 pushes the marker. Half a second inside the area
            // adds 0.5 progress, so assembly takes one second in total. Then 0.2 s pushed outside
            // adds no progress, costs 0.1 (a rate of 0.5 a second) and counts one mistake.
            var state = new WorkbenchMinigameState(1f, 0.2f, 0f, 1f, 0.5f);
            state.Advance(0.5f, 0);
            Assert.Equal(0.5f, state.Progress);
            state.Advance(0.2f, 1);
            Assert.False(state.IsInArea);
            Assert.Equal(new[] { 0.5f, 0.9f }, new[] { state.Progress, state.QualityScore });
            state.Advance(0.2f, -1);
            Assert.True(state.IsInArea);
            state.Advance(0.5f, 0);
            Assert.True(state.IsComplete);
            Assert.Equal(1, state.MistakeCount);
            Assert.Equal(0.9f, state.QualityScore, 3);

            // A drifting area followed closely loses nothing.
            state = new WorkbenchMinigameState(5f, 0.2f, 0.2f, 0.5f, 0.5f);
            // Steps of 0.02 s steer toward the drifting centre. The int cast checks that quality
            // stayed a full 1, since any lower value truncates to 0.
            while (!state.IsComplete)
                state.Advance(0.02f, Math.Abs(state.AreaCenter - state.Marker) < 0.02f ? 0 : Math.Sign(state.AreaCenter - state.Marker));
            Assert.NotEqual(0.5f, state.AreaCenter);
            Assert.Equal(new[] { 0, 1 }, new[] { state.MistakeCount, (int)state.QualityScore });
        }

        static void Run(GrindstoneMinigameState state, float seconds, bool held)
        {
            // RoundToInt turns the seconds into a whole count of 0.01 s steps, for example 0.75
            // gives 75, so float error in seconds * 100 can't drop or add a step.
            for (int step = 0; step < Mathf.RoundToInt(seconds * 100f); step++)
                state.Advance(0.01f, held);
        }
    }
}
