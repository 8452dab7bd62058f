/*
 * Plays whole trips between the forge and the mine shaft in the level scene. It checks music, the
 * lantern timer and its HUD, the slime, the SOS rescue, the summary shown at the end of a run, and
 * mine buildings. AtTheShaft gives the lantern and puts the player at the shaft top. GoDown holds
 * the down key long enough to reach the bottom. GoUp teleports the player to the bottom row and
 * climbs back out. Time passes only through the Play waits and holds, so durations such as the
 * lantern's 30 seconds are counted in those calls.
 */
using System.Linq;
using GamePlay;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Xunit;

namespace Game.Tests
{
    public class MineRunTests
    {
        static Play AtTheShaft()
        {
            var play = new Play("LevelGame");
            play.Wait(0.3f);
            Lantern.GiveLantern();
            CharacterMain.I.transform.position = new Vector3(0.5f, 0.45f, 0f);
            play.Wait(0.3f);
            return play;
        }

        static PlayerLantern Lantern => CharacterMain.I.GetComponent<PlayerLantern>();

        static GameObject HudPart(string name) => Play.Get<GameObject>(HUD.I, name);

        static void GoDown(Play play) => play.Hold(4.5f, "s");

        static void GoUp(Play play)
        {
            // Climbing always starts from the bottom row at y = -9.55, whatever depth the player
            // was at before.
            CharacterMain.I.transform.position = new Vector3(0.5f, -9.55f, 0f);
            play.Hold(5f, "w");
            play.Wait(0.3f);
        }

        [Fact]
        public void GoingDownPlaysTheMineAndBurnsTheLanternComingUpHidesItGoingDownRefills()
        {
            using var play = AtTheShaft();
            // A dip below the entrance and back within the crossfade keeps the forge music.
            play.Hold(0.75f, "s");
            play.Hold(0.4f, "w");
            play.Wait(1f);
            Assert.Equal("MusicForge", Play.Get<AudioSource>(SoundManager.I, "musicSource").clip.name);
            // The Enter presses between runs advance the game past whatever is shown in the
            // meantime, before the next descent.
            play.Press("enter");
            int mark = play.Mark();
            GoDown(play);

            Assert.Equal(AreaMode.Mine, GameModeController.I.Area.State);
            Assert.Contains(play.Since(mark), line => line.Contains("[sound] MusicMine"));
            Assert.Contains(play.Since(mark), line => line.Contains("[sound] AmbienceMine"));
            Assert.True(HudPart("lantern").activeSelf);
            // A level-1 lantern lasts 30 seconds, and part of that burns during the descent, which
            // leaves 25 to 29.
            Assert.InRange(Lantern.RemainingSeconds, 25f, 29f);

            GoUp(play);
            Assert.Equal(AreaMode.Surface, GameModeController.I.Area.State);
            Assert.False(HudPart("lantern").activeSelf);
            Assert.True(play.Printed("[sound] MusicForge"));

            play.Press("enter");
            CharacterMain.I.transform.position = new Vector3(0.5f, 0.45f, 0f);
            play.Wait(0.3f);
            GoDown(play);
            // The range reaching up to 30 shows the charge is refilled on the next descent rather
            // than continued from what was left.
            Assert.InRange(Lantern.RemainingSeconds, 25f, 30f);
        }

        [Fact]
        public void TheLanternLastsLongerPerLevelDimsWithItsChargeAndUpgradesRefillIt()
        {
            using var play = AtTheShaft();
            GoDown(play);
            var light = CharacterMain.I.GetComponentInChildren<Light2D>(true);
            float fullIntensity = light.intensity;
            play.Wait(10f);

            Assert.True(light.intensity < fullIntensity);
            // The upgrade refills the lantern to the full level-2 duration of 60. After a 61
            // second wait it is out.
            Assert.True(Lantern.UpgradeLantern());
            Assert.Equal(60f, Lantern.RemainingSeconds);
            Assert.Equal(new[] { 30, 60, 90, 150 }, new[] { 1, 2, 3, 4 }.Select(PlayerLantern.GetDurationSecondsForLevel));
            play.Wait(61f);
            Assert.False(Lantern.HasLight);
        }

        [Fact]
        public void TheSlimeChasesAndHurtsThePickaxeKillsItAndDeathStopsThePlayer()
        {
            using var play = AtTheShaft();
            CharacterMain.I.transform.position = new Vector3(-1f, -9.55f, 0f);
            var slime = GameObject.Find("Slime");
            play.Wait(3.2f);

            // Within 3.2 seconds the slime has moved toward the player and lowered the player's
            // health to 2.
            Assert.True(slime.transform.position.x > -2.2f);
            Assert.Equal(2, Play.Get<int>(CharacterMain.I.Health, "current"));
            play.Hold(1.2f, "f", "a");
            Assert.True(slime.GetComponent<Health>().IsDead);

            // Two more damage kills the player. The x position then stays put while "d" is held,
            // so a dead player does not move.
            CharacterMain.I.Health.TakeDamage(2);
            float x = CharacterMain.I.transform.position.x;
            play.Hold(0.5f, "d");
            Assert.False(CharacterMain.I.IsAlive);
            Assert.Equal(x, CharacterMain.I.transform.position.x, 3);
        }

        [Fact]
        public void SosFadesAndCarriesThePlayerToTheSurfaceWhereLongbeardScolds()
        {
            using var play = AtTheShaft();
            GoDown(play);
            Assert.True(play.Printed("[text] SosButtonLabel: SOS"));

            // The SOS button is clicked with the pointer; the cancel key does nothing here.
            play.Press("escape");
            Assert.False(play.Printed("[text] Question: Позвать Бородача на помощь?"));
            // The SOS button is reached only by a pointer click, which the host runs as a command.
            play.Host.Run("click SosButton");
            Assert.True(play.Printed("[text] Question: Позвать Бородача на помощь?"));
            play.Press("leftArrow");
            play.Press("enter");
            play.Wait(2f);

            // After the fade the player stands on the surface at x = -1.5. A second RescueFromMine
            // returns false, so the rescue works only once.
            Assert.Equal(new Vector3(-1.5f, 0.46f, 0f).x, CharacterMain.I.transform.position.x, 2);
            Assert.Equal(AreaMode.Surface, GameModeController.I.Area.State);
            Assert.True(play.Printed("Это последний раз, когда я вытаскиваю тебя из шахты."));
            Assert.False(GameModeController.I.RescueFromMine(CharacterMain.I.transform));
        }

        [Fact]
        public void LeavingShowsTheRunSummaryAndClosingMovesTheBagIntoStorage()
        {
            using var play = AtTheShaft();
            Item coal = Resources.Load<Item>("Items/Coal");
            // An active order that needs coal shows that coal moved into storage counts toward it.
            OrderSystem.I.TryStartOrder(Resources.Load<CraftOrder>("Orders/Horseshoes"), OrderType.Regular);
            GoDown(play);
            Inventory.I.TryAdd(coal, 1);
            GoUp(play);

            // A run to the bottom row reports 9 m, which is a new record the first time.
            Assert.True(play.Printed("[text] RunDepthValue: 9 м"));
            Assert.True(play.Printed("[text] NewRecordLabel: НОВЫЙ РЕКОРД!"));
            Assert.True(play.Printed("[text] Count: x1"));
            play.Press("enter");
            Assert.Equal(1, Storage.I.GetAmount(coal));
            Assert.Empty(Inventory.I.Stacks);
            // The order counted the moved coal once: 1 of the 2 it needs.
            Assert.Equal(1, OrderSystem.I.CurrentOrder.Objectives.First(o => o.Item == coal).Progress);

            // GoUp teleports to the bottom anyway, so the second run also reaches 9 m. Equal to
            // the record, it shows no badge.
            CharacterMain.I.transform.position = new Vector3(0.5f, -5f, 0f);
            play.Wait(0.5f);
            GoUp(play);
            var summary = Play.Get<MineRunSummaryWindow>(HUD.I, "mineRunSummary");
            Assert.Equal("ЗАКРЫТЬ", Play.Get<TMP_Text>(summary, "textCloseButton").text);
            Assert.False(Play.Get<GameObject>(summary, "newRecordBadge").activeSelf);
            Assert.Equal("9 м", Play.Get<TMP_Text>(summary, "maxDepthValue").text);

            // A stack storage has no room for stays in the bag.
            Item sword = Resources.Load<Item>("Items/DullSword");
            // Storage is filled with swords until it refuses one more, so the bag's sword has
            // nowhere to go.
            while (Storage.I.CanAdd(sword))
                Storage.I.TryAdd(sword);
            Inventory.I.TryAdd(sword, 1);
            Inventory.I.TransferAllTo(Storage.I);
            Assert.Equal(1, Inventory.I.GetAmount(sword));
        }
    
        [Fact]
        public void LaddersAndLampsArePlacedClimbedLitAndTakenBackWhileAnyAreLeft()
        {
            using var play = AtTheShaft();
            Building ladder = Resources.Load<Building>("Buildings/Ladder"), lamp = Resources.Load<Building>("Buildings/Lamp");
            BuildingPlayer.I.AddBuilding(ladder, 1);
            BuildingPlayer.I.AddBuilding(lamp, 1);
            CharacterMain.I.transform.position = new Vector3(4.5f, -9.55f, 0f);
            play.Wait(0.5f);

            // Two "b" presses place a ladder from the carried stock, and climbing it raises the
            // player above -8.6.
            play.Press("b");
            play.Press("b");
            Assert.Equal(0, BuildingPlayer.I.GetAmount(ladder));
            play.Hold(1f, "w");
            Assert.True(CharacterMain.I.transform.position.y > -8.6f);
            play.Hold(1f, "s");
            // "x" takes the ladder back into the stock, and "c" switches to the lamp, which is
            // placed one step to the right.
            play.Press("x");
            Assert.Equal(1, BuildingPlayer.I.GetAmount(ladder));

            play.Press("c");
            play.Hold(0.5f, "d");
            play.Press("b");
            Assert.Equal(0, BuildingPlayer.I.GetAmount(lamp));
            // After 31 seconds the 30-second level-1 lantern is out. The swing still cracks cell
            // (7, -10) under the lamp's light, while a point at x = 0.5 remains unlit.
            play.Wait(31f);
            Assert.False(Lantern.HasLight);
            play.Hold(0.5f, "f", "d");
            Assert.NotNull(GameObject.Find("Cracks").GetComponent<UnityEngine.Tilemaps.Tilemap>().GetTile(new Vector3Int(7, -10, 0)));
            Assert.False(Lamp.CheckIllumination(new Vector3(0.5f, -9.5f, 0f)));
        }
    }
}
