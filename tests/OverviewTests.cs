/*
 * Tests for the storage overview window. Each test builds a sign at the origin with wood chests
 * along the x axis, opens it, and reads the drawn lines or clicks buttons by their text. Click
 * asserts that a button with that text was found, optionally in the row holding a given word. It
 * then runs 0.1 s so that ownership claims and the action finish before the checks. A chest owned
 * by another player is imitated by setting its ZNetView m_owner to 2.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ItemDrop.ItemData.ItemType;

namespace StorageSign.Tests
{
    public class OverviewTests : Game
    {
        // Clicks, then lets the ownership claims and the action happen.
        private static void Click(string text, string word = null)
        {
            Assert.True(EngineLoop.Click(text, word));
            EngineLoop.Run(0.1f);
        }

        private static string[] ItemNames()
        {
            // The rows between the "All items" and "Chests" headers are kept, and each is cut at
            // its first double space. For example, "Wood  35  2 chests  [Select]" gives "Wood".
            return EngineLoop.LastGUI.SkipWhile(l => l != "All items").Skip(1).TakeWhile(l => l != "Chests")
                .Select(l => l.Split("  ")[0]).ToArray();
        }

        [Fact]
        public void ListsItemsAndNearestChestsFirstAndResortsByTheButtons()
        {
            Config("[General]\nSortMode = Count\n");
            Start();
            Chest(4, 0, Item("Wood", 25), Item("Resin", 5, Consumable), Item("Stone", 1));
            Chest(2, 0, Item("Wood", 10), Item("Stone", 30));
            Open(Build(0, 0));

            // With SortMode = Count, items sum across chests (Wood 25+10=35, Stone 1+30=31, Resin
            // 5), largest first. Chests are listed nearest first: the chest at x=2 uses 2 of 10
            // slots and the one at x=4 uses 3. The range shown is 12 m, since the config sets
            // none.
            Assert.Equal(new[]
            {
                "Storage Overview  [Name]  [Type]  [Count]  [Sort All]  [Consolidate]  [Quick Stack]  [Close]",
                "Range: 12m   |   2 chests   |   3 item types",
                "All items",
                "Wood  35  2 chests  [Select]",
                "Stone  31  2 chests  [Select]",
                "Resin  5  1 chests  [Select]",
                "Chests",
                "Wood chest  2/10  [Select]",
                "Wood chest  3/10  [Select]",
                "Selected: (none)"
            }, EngineLoop.LastGUI);
            Click("Type");
            // The Type sort puts the Materials (Stone and Wood, by name) ahead of the Consumable
            // Resin.
            Assert.Equal(new[] { "Stone", "Wood", "Resin" }, ItemNames());
            Click("Name");
            Assert.Equal(new[] { "Resin", "Stone", "Wood" }, ItemNames());
        }

        [Fact]
        public void SortAllLaysOutTheClaimedChestsByTypeNameAndStackAndBlocksAnotherAction()
        {
            Start();
            var chest = Chest(2, 0, Item("Resin", 5, Consumable), Item("Wood", 3), Item("Stone", 7), Item("Wood", 9),
                Item("Arrow", 20, Ammo), Item("Bark", 1));
            var theirs = Chest(3, 0, Item("Wood", 1), Item("Stone", 1));
            theirs.GetComponent<ZNetView>().m_owner = 2;
            Open(Build(0, 0));

            // No time is run after Sort All, so the sort is still under way when Consolidate is
            // clicked. The expected status names only the sort.
            Assert.True(EngineLoop.Click("Sort All"));
            Click("Consolidate");

            // Types come in this order: Materials by name (Bark, Stone, Wood), with the larger
            // Wood stack first (9 before 3), then Consumable Resin, then Ammo Arrow.
            Assert.Equal("Bark:1 Stone:7 Wood:9 Wood:3 Resin:5 Arrow:20", Contents(chest));
            var arrows = chest.GetInventory().GetAllItems().Single(i => i.m_stack == 20);
            // The sixth stack lands at column 0 of row 1, so this chest's rows are five slots
            // wide.
            Assert.Equal((0, 1), (arrows.m_gridPos.x, arrows.m_gridPos.y));
            Assert.Equal("Wood:1 Stone:1", Contents(theirs));
            Assert.Equal("Sorted 1 chest(s). (1 chest(s) could not be taken ownership of)", Status);
        }

        [Fact]
        public void ConsolidateStacksFartherChestsIntoNearerOnesHoldingTheItem()
        {
            Start();
            var first = Chest(2, 0, Item("Wood", 10));
            var second = Chest(4, 0, Item("Stone", 4), Item("Wood", 5));
            var third = Chest(6, 0, Item("Wood", 2), Item("Stone", 3), Item("Resin", 1));
            Open(Build(0, 0));

            Click("Consolidate");

            // Each stack moves to the nearest chest already holding its item. Both farther Wood
            // stacks go to the chest at x=2, and the Stone from x=6 goes to x=4. Resin has nowhere
            // to go and stays, so 3 stacks move.
            Assert.Equal("Wood:10 Wood:5 Wood:2", Contents(first));
            Assert.Equal("Stone:4 Stone:3", Contents(second));
            Assert.Equal("Resin:1", Contents(third));
            Assert.Equal("Consolidated 3 stack(s).", Status);
        }

        [Fact]
        public void QuickStackPullsFromThePlayerAndTheListsRefreshLater()
        {
            Start();
            var player = LocalPlayer(Item("Wood", 20), Item("Resin", 4));
            var chest = Chest(2, 0, Item("Wood", 1));
            Open(Build(0, 0));

            Click("Quick Stack");
            // Only Wood, which the chest already holds, leaves the player; the Resin stack stays,
            // so one item is left.
            Assert.Equal("Wood:1 Wood:20", Contents(chest));
            Assert.Equal(1, player.GetInventory().NrOfItems());
            Assert.Equal("Quick-stack requested for 1 chest(s).", Status);
            // The item list still shows the old count right after the action. After 1.2 s it is
            // redrawn with 1+20=21.
            Assert.Contains("Wood  1  1 chests  [Select]", EngineLoop.LastGUI);
            EngineLoop.Run(1.2f);
            Assert.Contains("Wood  21  1 chests  [Select]", EngineLoop.LastGUI);

            // With the player's object destroyed, Quick Stack finds no local player and reports
            // that.
            Object.Destroy(player.gameObject);
            Click("Quick Stack");
            Assert.Equal("No local player.", Status);
        }

        [Fact]
        public void MoveBringsEveryStackOfTheSelectedItemIntoTheSelectedChest()
        {
            Start();
            var first = Chest(2, 0, Item("Wood", 10));
            var second = Chest(4, 0, Item("Wood", 5), Item("Stone", 2));
            var target = Chest(6, 0, Item("Resin", 1), Item("Resin", 1), Item("Wood", 7));
            Open(Build(0, 0));

            Click("Select", "Wood");
            // "3/10" picks the chest at x=6, the only one holding three stacks.
            Click("Select", "3/10");
            Click("Move 'Wood' to 'Wood chest'");

            // The 10 and 5 from the other chests are added after the target's own stacks, 15 in
            // all; Stone stays behind.
            Assert.Equal("Resin:1 Resin:1 Wood:7 Wood:10 Wood:5", Contents(target));
            Assert.Equal(("", "Stone:2"), (Contents(first), Contents(second)));
            Assert.Equal("Moved 15 of 'Wood' to 'Wood chest'.", Status);
        }

        [Fact]
        public void MoveIntoAChestAnotherPlayerOwnsMovesNothing()
        {
            Start();
            var first = Chest(2, 0, Item("Wood", 10));
            var target = Chest(4, 0, Item("Stone", 1), Item("Stone", 1));
            target.GetComponent<ZNetView>().m_owner = 2;
            Open(Build(0, 0));

            Click("Select", "Wood");
            // "2/10" picks the chest at x=4, which another player owns.
            Click("Select", "2/10");
            Click("Move 'Wood' to 'Wood chest'");

            // Nothing leaves the source chest when ownership of the target cannot be taken.
            Assert.Equal("Wood:10", Contents(first));
            Assert.Equal("Could not take ownership of the target chest.", Status);
        }
    }
}
