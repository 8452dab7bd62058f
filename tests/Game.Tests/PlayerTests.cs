/*
 * Drives the level scene through simulated time and key input to check walking, jumping, ladder
 * climbing, the barrel pickup, dialogue typing and cancelling, and the day-night clock. Each test
 * opens its own Play on LevelGame through InLevel and disposes it with using. Teleport moves
 * CharacterMain.I directly and then lets time pass so the position settles. Assertions read live
 * game state through the game's static members and through the lines the Play has logged.
 */
using Cysharp.Threading.Tasks;
using Febucci.TextAnimatorForUnity;
using GamePlay;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// The half-second wait lets the loaded scene start before a test reads or drives it.
        /// </summary>
        static Play InLevel()
        {
            var play = new Play("LevelGame");
            play.Wait(0.5f);
            return play;
        }

        static Vector3 PlayerAt => CharacterMain.I.transform.position;

        /// <summary>
        /// Writes the transform directly, so no movement code runs; z is pinned to 0, and the 0.3 s
        /// wait lets the player land before the next input.
        /// </summary>
        static void Teleport(Play play, float x, float y)
        {
            CharacterMain.I.transform.position = new Vector3(x, y, 0f);
            play.Wait(0.3f);
        }

        [Fact]
        public void WalksOnTheSurfaceRunsInTheMineAndStopsAtWalls()
        {
            using var play = InLevel();
            float start = PlayerAt.x;
            play.Hold(1f, "d");
            // One second of d on the surface covers about 3 units, which is the baseline for the
            // mine speed checked next.
            Assert.InRange(PlayerAt.x - start, 2.7f, 3.3f);

            // At y -9.55 the player stands on the mine floor. Half a second there covers 2.2 to
            // 2.8 units, near 5 a second against the surface's 3. Two more seconds end between 6.6
            // and 6.75, where a wall stops the player.
            Teleport(play, 2.5f, -9.55f);
            play.Hold(0.5f, "d");
            Assert.InRange(PlayerAt.x - 2.5f, 2.2f, 2.8f);
            play.Hold(2f, "d");
            Assert.InRange(PlayerAt.x, 6.6f, 6.75f);
        }

        [Fact]
        public void JumpsHigherPerLevelButNotOnTheSurface()
        {
            using var play = InLevel();
            // Two upgrades give a jump speed of 10 on the surface but 13 once teleported into the
            // mine, with the level reading 3. A further upgrade returns false, so the test treats
            // 3 as the cap.
            CharacterMain.I.UpgradeJumpHeightBy(2);
            Assert.Equal(10f, CharacterMain.I.CurrentJumpSpeed);

            play.Press("space");
            play.Wait(0.1f);
            Assert.True(PlayerAt.y > 0.8f);
            // The one-second wait lets the jump land before the teleport.
            play.Wait(1f);

            Teleport(play, 2.5f, -9.55f);
            Assert.Equal(13f, CharacterMain.I.CurrentJumpSpeed, 3);
            Assert.Equal(3, CharacterMain.I.JumpHeightLevel);
            Assert.False(CharacterMain.I.UpgradeJumpHeightBy(1));
        }

        [Fact]
        public void ClimbsDownAndUpTheLadderStandsOnItsTopAndStepsOff()
        {
            using var play = InLevel();
            // Starts at the ladder's top at surface height; 4.5 s of s reaches the mine floor, and
            // arriving there switches the area to Mine.
            Teleport(play, 0.5f, 0.45f);

            play.Hold(4.5f, "s");
            Assert.InRange(PlayerAt.y, -9.6f, -9.5f);
            Assert.Equal(AreaMode.Mine, GameModeController.I.Area.State);

            // Enter is pressed between the two climbs. At the end the player must stand on the
            // ladder's top at surface height, grounded and no longer climbing.
            play.Hold(5f, "w");
            play.Press("enter");
            play.Hold(1f, "w");
            play.Wait(0.5f);
            Assert.InRange(PlayerAt.y, 0.44f, 0.5f);
            Assert.True(CharacterMain.I.IsGrounded);
            Assert.False(CharacterMain.I.IsClimbing);

            // Stepping right off the top keeps y within 0.44 to 0.46, so the player walks on at
            // the same height.
            play.Hold(0.5f, "d");
            Assert.True(PlayerAt.x > 1.2f);
            Assert.InRange(PlayerAt.y, 0.44f, 0.46f);
        }

        [Fact]
        public void TheBarrelGivesMoneyAndTheLanternOnce()
        {
            using var play = InLevel();
            // At x 9.2 on the mine floor, the barrel's interaction prompt is printed.
            Teleport(play, 9.2f, -9.55f);
            Assert.True(play.Printed("[text] InteractionPrompt: [E] Бочка"));

            play.Press("e");
            play.Wait(0.5f);
            Assert.Equal(50, ForgeManager.I.Money);
            Assert.True(CharacterMain.I.GetComponent<PlayerLantern>().HasLantern);
            Assert.True(play.Printed("[text] DialogueText: Ага, фонарь Бродача."));
            play.Wait(1f);
            // Enter dismisses the dialogue line. The second e must then add no money and leave
            // input unblocked, so no new dialogue opens.
            play.Press("enter");
            play.Wait(0.5f);

            play.Press("e");
            play.Wait(0.5f);
            Assert.Equal(50, ForgeManager.I.Money);
            Assert.False(PlayerInputController.I.IsInputBlocked);
        }

        [Fact]
        public void DialogueTypesThenConfirmCompletesMovesOnAndInputReturns()
        {
            using var play = InLevel();
            var line = Play.Get<TypewriterComponent>(DialogueService.I, "typewriter").GetComponent<TMPro.TMP_Text>();
            bool done = false;
            // done is set only after Say's task finishes. Forget starts the UniTaskVoid without
            // awaiting it, so the test keeps advancing frames while the line plays.
            async UniTaskVoid Talk()
            {
                await DialogueService.I.Say(Actor.Longbeard, "Длинная строка, которую печатают по буквам, пока игрок ждёт.");
                done = true;
            }
            Talk().Forget();
            play.Wait(0.3f);

            Assert.True(PlayerInputController.I.IsInputBlocked);
            // After 0.3 s the typewriter shows some but not all characters. The first enter
            // reveals the rest without finishing Say; only the second enter completes it and
            // unblocks input.
            Assert.InRange(line.maxVisibleCharacters, 1, line.text.Length - 1);
            play.Press("enter");
            Assert.True(line.maxVisibleCharacters >= line.text.Length);
            Assert.False(done);

            play.Wait(0.2f);
            play.Press("enter");
            play.Wait(0.3f);
            Assert.True(done);
            Assert.False(PlayerInputController.I.IsInputBlocked);
        }

        [Fact]
        public void CancelSkipsTheDialogueAndKeepsAnEarlierBlock()
        {
            using var play = InLevel();
            // Input is blocked before Say, so the test can check that ending the dialogue leaves
            // this earlier block in place instead of clearing it.
            PlayerInputController.I.SetBlockInput(true);
            bool done = false;
            async UniTaskVoid Talk()
            {
                await DialogueService.I.Say(Actor.Oakling, "Строка.");
                done = true;
            }
            Talk().Forget();
            play.Wait(0.3f);

            // Escape ends Say without the confirm key.
            play.Press("escape");
            play.Wait(0.3f);

            Assert.True(done);
            Assert.True(PlayerInputController.I.IsInputBlocked);
        }

        [Fact]
        public void TheClockRunsFasterWhenHeldAndTheRoosterCrowsOnceAt7()
        {
            using var play = InLevel();
            var clock = Object.FindFirstObjectByType<DayNightController>();
            var lamp = Object.FindFirstObjectByType<DayNightLight>().GetComponent<Light2D>();
            Assert.True(lamp.enabled);
            float hour = clock.Hour;

            // normal is the hours gained in 2 s at normal speed. fast takes that away from the
            // total after 2 more seconds with t held, so a ratio of about 10 means t runs the
            // clock ten times faster. By then the rooster has crowed exactly once and the lamp is
            // off.
            play.Wait(2f);
            float normal = clock.Hour - hour;
            play.Hold(2f, "t");
            float fast = clock.Hour - hour - normal;

            Assert.InRange(normal, 0.12f, 0.2f);
            Assert.InRange(fast / normal, 9f, 11f);
            Assert.Single(play.Lines.FindAll(l => l.Contains("[sound] Rooster")));
            Assert.False(lamp.enabled);

            // Going back to 6.9 and passing 7 again still leaves a single crow in the log.
            clock.SetHour(6.9f);
            play.Hold(2f, "t");
            Assert.Single(play.Lines.FindAll(l => l.Contains("[sound] Rooster")));
        }

        [Fact]
        public void HoursWrapIntoTheNextDay()
        {
            using var play = InLevel();
            var clock = Object.FindFirstObjectByType<DayNightController>();
            int day = clock.CurrentDay;

            // 23.5 plus one hour crosses midnight: the day count rises by one and the hour wraps
            // to 0.5.
            clock.SetHour(23.5f);
            clock.AdvanceHours(1f);

            Assert.Equal(day + 1, clock.CurrentDay);
            Assert.Equal(0.5f, clock.Hour, 3);
        }
    }
}
