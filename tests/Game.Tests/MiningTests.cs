/*
 * Checks pickaxe digging in the mine of the level scene: how blocks crack and break, how many hits
 * they take, where digging is refused, how ore drops are picked up, and how the bag stacks items.
 * InMine loads the level, can give the lantern, and places the player at a chosen point.
 * HitsToBreak swings until a ground cell is gone and counts the direct-hit sounds logged after a
 * mark. Tests that clear cells by hand rebuild the chunk collider at once, so the player can stand
 * or walk in the gap in the same frame.
 */
using System.Linq;
using GamePlay;
using HeartOfTheForge.Mine;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    public class MiningTests
    {
        /// <summary>
        /// The ground block just right of the default start point (6.4, -9.55).
        /// </summary>
        static readonly Vector3Int WallCell = new Vector3Int(7, -10, 0);

        /// <summary>The level with the lantern given and the player at (x, y) in the mine.</summary>
        static Play InMine(float x = 6.4f, float y = -9.55f, bool lantern = true)
        {
            var play = new Play("LevelGame");
            play.Wait(0.3f);
            if (lantern)
                CharacterMain.I.GetComponent<PlayerLantern>().GiveLantern();
            CharacterMain.I.transform.position = new Vector3(x, y, 0f);
            play.Wait(0.3f);
            return play;
        }

        static Tilemap Map(string name) => GameObject.Find(name).GetComponent<Tilemap>();

        static int Count(Play play, int mark, string text) => play.Since(mark).Count(line => line.Contains(text));

        /// <summary>Swings toward (dx, dy) until the cell is gone; returns the number of hits.</summary>
        static int HitsToBreak(Play play, Vector3Int cell, string direction)
        {
            int mark = play.Mark();
            // The short hold turns the player toward the cell before the first swing. The cap of
            // 40 swings ends the loop even when the cell never breaks.
            play.Hold(0.1f, direction);
            for (int i = 0; i < 40 && Map("Ground").HasTile(cell); i++)
                play.Hold(0.5f, "f", direction);
            return Count(play, mark, "[sound] PickaxeDirectHit");
        }

        [Fact]
        public void DiggingCracksThenBreaksABlockAndOpensTheWay()
        {
            using var play = InMine();
            play.Hold(0.1f, "d");
            // The first swing leaves the 50% crack tile. The second removes both the ground and
            // crack tiles and logs the break sound and rumble.
            play.Hold(0.5f, "f");

            Assert.Equal(MiningTile("Crack50"), Map("Cracks").GetTile(WallCell));
            play.Hold(0.5f, "f");
            Assert.False(Map("Ground").HasTile(WallCell));
            Assert.Null(Map("Cracks").GetTile(WallCell));
            Assert.True(play.Printed("[sound] BlockBreak"));
            Assert.True(play.Printed("[rumble] low=0.45 high=0.70"));

            play.Wait(1f);
            // The two Enter presses advance past whatever the first break shows. The player can
            // then walk right past x = 7.3 into the opened cell.
            play.Press("enter");
            play.Wait(0.3f);
            play.Press("enter");
            play.Hold(1f, "d");
            Assert.True(CharacterMain.I.transform.position.x > 7.3f);
        }

        static TileBase MiningTile(string name) => Example.LevelGameScene.Tile(name);

        [Fact]
        public void DeeperBlocksTakeMoreHitsAndAStrongerPickaxeFewer()
        {
            using var play = InMine(2.5f, -9.55f);
            var ground = Map("Ground");
            var collider = ground.GetComponent<ChunkTilemapCollider2D>();
            // Clearing these two cells at depth 30 gives the player room to stand there with
            // blocks on both sides.
            foreach (var cell in new[] { new Vector3Int(2, -30, 0), new Vector3Int(2, -29, 0) })
            {
                ground.SetTile(cell, null);
                collider.RebuildCellImmediately(cell);
            }
            // A block 11 rows down takes 2 hits. The block at depth 30 takes more, and after one
            // pickaxe upgrade a block at the same depth takes 1.
            int shallow = HitsToBreak(play, new Vector3Int(2, -11, 0), "s");
            // Escape closes whatever the first break opened, so that it cannot catch the later key
            // presses.
            play.Press("escape");

            CharacterMain.I.transform.position = new Vector3(2.5f, -29.55f, 0f);
            play.Wait(0.3f);
            int deep = HitsToBreak(play, new Vector3Int(3, -30, 0), "d");
            CharacterMain.I.GetComponent<PlayerMiner>().UpgradePickaxe();
            int strong = HitsToBreak(play, new Vector3Int(1, -30, 0), "a");

            Assert.Equal(2, shallow);
            Assert.True(deep > shallow);
            Assert.Equal(1, strong);
        }

        [Fact]
        public void DiggingIsRefusedInTheSurfaceRowsInTheDarkAndUnderForegroundRock()
        {
            using (var play = InMine(0.5f, -5f))
            {
                // Zero gravity keeps the player at y = -5, in the surface rows. There a swing only
                // brings up a dialog and leaves the ground tile in place.
                CharacterMain.I.GetComponent<Rigidbody2D>().gravityScale = 0f;
                play.Hold(0.1f, "d");
                play.Hold(0.5f, "f");
                Assert.True(play.Printed("[text] ActorName: Малодуб"));
                Assert.True(Map("Ground").HasTile(new Vector3Int(1, -5, 0)));
            }
            // Without a lantern the same swing at the default spot is refused in the same way.
            using (var play = InMine(lantern: false))
            {
                play.Hold(0.1f, "d");
                play.Hold(0.5f, "f");
                Assert.True(play.Printed("[text] ActorName: Малодуб"));
                Assert.True(Map("Ground").HasTile(WallCell));
            }
            using (var play = InMine(-3.5f))
            {
                // At x = -3.5 the block below is foreground rock. The swing logs the
                // invulnerable-hit sound and its rumble and leaves no crack.
                play.Hold(0.5f, "f", "s");
                Assert.True(play.Printed("[sound] PickaxeInvulnerableHit"));
                Assert.True(play.Printed("[rumble] low=0.60 high=0.20"));
                Assert.Null(Map("Cracks").GetTile(new Vector3Int(-4, -11, 0)));
            }
        }

        [Fact]
        public void OreDropsAPickupThatGoesIntoTheBagAndAFullBagRefuses()
        {
            using var play = InMine(7.5f, -8.55f);
            var ore = new Vector3Int(7, -9, 0);
            // Removing the wall block lets the player stand in cell (7, -10) and dig the ore
            // directly above at (7, -9).
            Map("Ground").SetTile(WallCell, null);
            Map("Ground").GetComponent<ChunkTilemapCollider2D>().RebuildCellImmediately(WallCell);
            CharacterMain.I.transform.position = new Vector3(7.5f, -9.55f, 0f);
            play.Wait(0.3f);
            HitsToBreak(play, ore, "w");
            play.Wait(1f);
            Assert.Null(Map("Ores").GetTile(ore));
            var pickup = Object.FindFirstObjectByType<ItemPickup>();
            Assert.NotNull(pickup);

            play.Press("enter");
            play.Wait(0.3f);
            // The two Enter presses must leave input unblocked before the player can walk onto the
            // pickup.
            play.Press("enter");
            play.Wait(0.3f);
            Assert.False(PlayerInputController.I.IsInputBlocked);
            CharacterMain.I.transform.position = pickup.transform.position;
            play.Wait(0.1f);
            play.Press("e");
            play.Wait(0.1f);
            Item coal = Resources.Load<Item>("Items/Coal");
            Assert.Equal(1, Inventory.I.GetAmount(coal));
            Assert.True(play.Printed("[text] DropTitle: УГОЛЬ"));

            // Adding 8 to the 1 coal gives 9, three full stacks of 3. A further pickup is
            // therefore refused both times: two error sounds, one full-bag title, and the pickup
            // left in the world.
            Inventory.I.TryAdd(coal, 8);
            CharacterMain.I.transform.position = new Vector3(2.5f, -9.55f, 0f);
            var more = Object.Instantiate(Resources.Load<ItemPickup>("Pickups/Coal"), CharacterMain.I.transform.position, Quaternion.identity);
            play.Wait(0.1f);
            play.Press("e");
            play.Wait(0.3f);
            play.Press("e");
            play.Wait(0.1f);

            Assert.NotNull(more);
            Assert.Equal(9, Inventory.I.GetAmount(coal));
            Assert.Equal(2, play.Lines.Count(line => line.Contains("[sound] Error")));
            Assert.Equal(1, play.Lines.Count(line => line.Contains("[text] UpgradeTitle: СУМКА ЗАПОЛНЕНА")));
            Assert.True(play.Printed("[rumble] low=0.80 high=0.30"));
        }

        [Fact]
        public void APickaxeUpgradeIsAnnounced()
        {
            using var play = InMine();
            var miner = CharacterMain.I.GetComponent<PlayerMiner>();

            Assert.True(miner.UpgradePickaxeBy(2));
            play.Wait(0.5f);

            Assert.Equal(6, miner.PickaxePower);
            Assert.True(play.Printed("[text] UpgradeTitle: КИРКА"));
            Assert.True(play.Printed("Получено уровней: 2"));
        }

        [Fact]
        public void TheBagStacksByItemUpToItsSlotsAndKeepsEachUnitsQuality()
        {
            using var play = InMine();
            Item coal = Resources.Load<Item>("Items/Coal"), iron = Resources.Load<Item>("Items/Iron");

            // Adding 2 coal at quality 1 and then 2 at quality 0 fills one stack of 3 and starts
            // another with 1. Iron takes the third slot, so with every slot used, more iron is
            // refused, and coal can only top up its second stack (2 fits, 3 does not).
            Assert.True(Inventory.I.TryAdd(coal, 2, ItemQualityData.FromScore(1f)));
            Assert.True(Inventory.I.TryAdd(coal, 2, ItemQualityData.FromScore(0f)));
            Assert.True(Inventory.I.TryAdd(iron, 3));
            Assert.False(Inventory.I.CanAdd(iron, 1));
            Assert.True(Inventory.I.CanAdd(coal, 2));
            Assert.False(Inventory.I.TryAdd(coal, 3));

            Assert.Equal(new[] { 3, 1, 3 }, Inventory.I.Stacks.Select(s => s.amount));
            // The first stack holds two units scored 1 and one scored 0, an average of 2/3. Its
            // single unit scored 0 is the one removed.
            Assert.Equal(2f / 3f, Inventory.I.Stacks[0].Quality.Score, 3);
            Assert.True(Inventory.I.TryRemove(coal, 1, out var removed));
            Assert.Equal(0f, removed[0].Score);
        }
    }
}
