/*
 * Plays the story from a new game through the first three tasks and checks the tutorial
 * highlights. NewGame goes from the main menu into the level. TalkUntil and CompleteNextOrder
 * advance dialogue in bounded loops and fail the test when their goal isn't reached.
 * CompleteNextOrder finishes each order through OrderSystem's debug entry point instead of
 * crafting it. Requests reads a highlight's active request count, which the tests use to see
 * whether a tutorial target is marked.
 */
using System.Linq;
using GamePlay;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StoryTests
    {
        /// <summary>A new game: the menu, Play, and the level with its story.</summary>
        static Play NewGame()
        {
            // Space, then enter, on the menu start a new game; the waits cover the menu and the
            // scene load.
            var play = new Play();
            play.Wait(1f);
            play.Press("space");
            play.Wait(0.6f);
            play.Press("enter");
            play.Wait(1f);
            return play;
        }

        static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

        static void TalkUntil(Play play, System.Func<bool> done)
        {
            // At most 200 confirmations are made, so a stalled story fails the assertion instead
            // of hanging the test.
            for (int i = 0; i < 200 && !done(); i++)
                play.Talk(1);
            Assert.True(done());
        }

        static int Requests(Component target) => Play.Get<int>(target.GetComponent<TutorialObjectHighlight>(), "activeRequests");

        /// <summary>
        /// Goes to the counter and confirms lines until an order runs, then completes it through
        /// the game's debug entry point.
        /// </summary>
        static void CompleteNextOrder(Play play)
        {
            // The player is moved to the counter only while input is free, so the teleport doesn't
            // cut into a running dialogue. At most 120 rounds run before the current order is
            // completed.
            for (int i = 0; i < 120 && OrderSystem.I.CurrentOrder == null; i++)
            {
                if (!PlayerInputController.I.IsInputBlocked)
                    CharacterMain.I.transform.position = new Vector3(-13.5f, 0.45f, 0f);
                play.Talk(1);
            }
            Assert.True(OrderSystem.I.DebugCompleteOrder(OrderSystem.I.CurrentOrder));
        }

        [Fact]
        public void TheFirstTaskWakesLongbeardOpensTheCounterAndRewardsTheHorseOrder()
        {
            using var play = NewGame();
            var fade = Play.Get<CanvasGroup>(UIFade.I, "overlay");
            // The screen starts fully faded and clears within 3.5 s. The clock starts between 3
            // and 5 and reaches about 7 three seconds later.
            Assert.Equal(1f, fade.alpha);
            play.Wait(3.5f);
            Assert.Equal(0f, fade.alpha);
            Assert.InRange(Find<DayNightController>().Hour, 3f, 5f);
            play.Wait(3f);
            Assert.InRange(Find<DayNightController>().Hour, 6.9f, 7.1f);

            // Dialogue runs until 10 ladders are granted, with 5 lamps held at that point, and
            // then until the counter opens.
            TalkUntil(play, () => BuildingPlayer.I.GetAmount(Resources.Load<Building>("Buildings/Ladder")) == 10);
            Assert.True(play.Printed("[text] DialogueText: А-а!?.. Уже утро?"));
            Assert.Equal(5, BuildingPlayer.I.GetAmount(Resources.Load<Building>("Buildings/Lamp")));
            TalkUntil(play, () => OrderCounter.I.IsOpen);
            Assert.True(play.Printed("[sound] DoorOpen x1.50"));
            // Walking right for 2 s and waiting 6 s gives the counter one highlight request;
            // walking 2 s back left withdraws it.
            play.Hold(2f, "d");
            play.Wait(6f);
            Assert.Equal(1, Requests(OrderCounter.I));
            play.Hold(2f, "a");
            Assert.Equal(0, Requests(OrderCounter.I));

            CompleteNextOrder(play);
            TalkUntil(play, () => Find<Task01>().IsFinished);
            // Finishing Task01 raises the jump level to 3.
            Assert.Equal(3, CharacterMain.I.JumpHeightLevel);
            Assert.True(play.Printed("Его завалило справа от лестницы в шахте."));
        }

        [Fact]
        public void TheSecondAndThirdTasksFollowWithUpgradesTheGrindstoneAndTheKnight()
        {
            using var play = NewGame();
            CompleteNextOrder(play);
            TalkUntil(play, () => Find<Task02>().IsPlaying);
            // Task02 turns on the equipment's upgrades flag.
            Assert.True(Play.Get<bool>(Find<Equipment>(), "upgradesUnlocked"));

            CompleteNextOrder(play);
            var task03 = Find<Task03>();
            TalkUntil(play, () => task03.IsPreparationActive);
            Assert.True(play.Printed("[text] NameText: Построить точильный круг"));

            // Before Task03 can end it needs two more orders, the debug preparation finish and one
            // more order.
            CompleteNextOrder(play);
            CompleteNextOrder(play);
            Assert.True(task03.DebugCompletePreparation());
            CompleteNextOrder(play);
            TalkUntil(play, () => task03.IsFinished);

            Assert.True(play.Printed("[text] ActorName: Рыцарь"));
            Assert.True(play.Printed("[text] OfferTitle: Заточить меч рыцаря"));
        }

        [Fact]
        public void TheDraftingTableIsHighlightedOnceTheGrindstoneIsAffordable()
        {
            using var play = NewGame();
            CompleteNextOrder(play);
            CompleteNextOrder(play);
            TalkUntil(play, () => Find<Task03>().IsPreparationActive);
            var table = Find<DraftingTable>();
            Assert.Equal(0, Requests(table));

            // Money plus one sandstone gives the drafting table one highlight request, and
            // removing the sandstone takes it away. Each 0.5 s wait gives the check time to run.
            ForgeManager.I.Money = 1000;
            Storage.I.TryAdd(Resources.Load<Item>("Items/Sandstone"), 1);
            play.Wait(0.5f);
            Assert.Equal(1, Requests(table));

            Storage.I.TryRemove(Resources.Load<Item>("Items/Sandstone"));
            play.Wait(0.5f);
            Assert.Equal(0, Requests(table));
        }

        [Fact]
        public void AHighlightPulsesItsTargetWithAnArrowUntilEveryHandleIsDisposed()
        {
            using var play = new Play("LevelGame");
            play.Wait(0.3f);
            var sprite = OrderCounter.I.GetComponent<SpriteRenderer>();
            Color original = sprite.color;

            // Two handles point at one target. Disposing the first twice must not release the
            // second's request, so the arrow stays up until the second handle is disposed. The
            // sprite then returns to the colour captured before.
            var first = TutorialObjectHighlight.Show(OrderCounter.I);
            var second = TutorialObjectHighlight.Show(OrderCounter.I);
            play.Wait(0.3f);
            var highlight = OrderCounter.I.GetComponent<TutorialObjectHighlight>();
            GameObject arrow = Play.Get<GameObject>(highlight, "arrowCanvas");
            Assert.NotEqual(original, sprite.color);
            Assert.True(arrow.activeSelf);

            first.Dispose();
            first.Dispose();
            play.Wait(0.1f);
            Assert.True(arrow.activeSelf);
            second.Dispose();
            play.Wait(0.1f);
            Assert.False(arrow.activeSelf);
            Assert.Equal(original, sprite.color);
        }
    }
}
