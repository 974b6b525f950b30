/*
 * Tests for the sign itself: face text summing the chests in range, hover text, and opening and
 * closing the overview by use, hotkey, Escape and Close. They also cover the StorageUtil helpers
 * that find chests, sum stacks and give names. Screen joins the last frame's GUI lines so a test
 * can look for text such as "1 chests".
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Xunit;

namespace StorageSign.Tests
{
    public class SignTests : Game
    {
        private static string Screen => string.Join("\n", EngineLoop.LastGUI);

        [Fact]
        public void FaceSumsTheChestsInRangeMostFirstAndRefreshesOnItsInterval()
        {
            Config("[General]\nRefreshInterval = 2\nSignMaxLines = 2\n");
            Start();
            Chest(3, 0, Item("Wood", 10), Item("Stone", 30));
            Chest(5, 0, Item("Wood", 25));
            var sign = Build(0, 0);
            // One frame gives the sign its first refresh. With two lines allowed, it shows Wood
            // 10+25=35 and Stone 30.
            EngineLoop.RunFrame();
            Assert.Equal("2 chests\nWood: 35\nStone: 30", Face(sign));

            Chest(0, 4, Item("Resin", 50));
            // With an interval of 2 s, nothing changes at 1.9 s. After 0.2 s more, the new chest
            // is counted, Resin 50 goes to the top, and Stone falls past the two-line limit.
            EngineLoop.Run(1.9f);
            Assert.Equal("2 chests\nWood: 35\nStone: 30", Face(sign));
            EngineLoop.Run(0.2f);
            Assert.Equal("3 chests\nResin: 50\nWood: 35", Face(sign));
        }

        [Fact]
        public void HoverShowsTheOverviewKeyAndUsingAnItemOnTheSignIsNotHandled()
        {
            Start();
            var sign = Build(0, 0).GetComponent<Interactable>();

            Assert.Equal("Storage Sign", sign.GetHoverName());
            Assert.Equal("Storage Sign\n[<color=yellow>E</color>] Overview", sign.GetHoverText());
            // Using an item on the sign returns false, so the sign does not take the item.
            Assert.False(sign.UseItem(LocalPlayer(), Item("Wood", 1)));
        }

        [Fact]
        public void OverviewOpensOnUseAndClosesByHotkeyEscapeAndCloseWhileBlockingGameplayInput()
        {
            Start();
            var input = LocalPlayer().GetComponent<PlayerController>();
            var near = Build(0, 0);
            // The far sign has a chest 3 m away; the near sign has none in range.
            var far = Build(50, 0);
            Chest(50, 3, Item("Wood", 1));

            Open(near);
            Assert.Contains("0 chests", Screen);
            // While the overview is open, player input is refused and the cursor is shown and
            // unlocked.
            Assert.False(input.TakeInput());
            Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));

            Open(far);
            Assert.Contains("1 chests", Screen);

            // Alt+O closes an open overview, restoring input and the locked, hidden cursor.
            EngineLoop.Press(KeyCode.LeftAlt, KeyCode.O);
            EngineLoop.RunFrame();
            Assert.False(StorageSignGUI.IsOpen);
            Assert.True(input.TakeInput());
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));

            // Pressed again, the hotkey reopens the sign opened last, the far one.
            EngineLoop.Press(KeyCode.LeftAlt, KeyCode.O);
            EngineLoop.RunFrame();
            Assert.Contains("1 chests", Screen);
            EngineLoop.Press(KeyCode.Escape);
            EngineLoop.RunFrame();
            Assert.False(StorageSignGUI.IsOpen);

            EngineLoop.Press(KeyCode.LeftAlt, KeyCode.O);
            EngineLoop.RunFrame();
            Assert.True(EngineLoop.Click("Close"));
            Assert.False(StorageSignGUI.IsOpen);
        }

        [Fact]
        public void HotkeyBeforeAnySignWasOpenedPicksTheSignNearestThePlayer()
        {
            Start();
            // The player at x=40 is 10 m from the far sign and 40 m from the near one, so the
            // hotkey opens the far sign.
            LocalPlayer().transform.position = new Vector3(40f, 0f, 0f);
            Build(0, 0);
            Build(50, 0);
            Chest(50, 3, Item("Wood", 1));

            EngineLoop.Press(KeyCode.LeftAlt, KeyCode.O);
            EngineLoop.RunFrame();
            Assert.Contains("1 chests", Screen);
        }

        [Fact]
        public void ChestsInRangeAreFoundNearestFirstLeavingOutChestsOfSignsAndInactiveOnes()
        {
            Start();
            var edge = Chest(12, 0);
            var near = Chest(0, 5);
            // With a range of 12, the chest at x=12 counts and the one at 12.1 does not. An
            // inactive chest and one placed under a sign are also left out. The near chest (5 m)
            // comes before the edge chest (12 m).
            Chest(12.1f, 0);
            Chest(0, 3).gameObject.SetActive(false);
            Chest(0, 1).transform.SetParent(Build(0, 0).transform);

            Assert.Equal(new[] { near, edge }, StorageUtil.FindContainers(new Vector3(0f, 0f, 0f), 12f));
        }

        [Fact]
        public void ZeroLinesLeaveTheChestCountAndASignWithoutTextIsSkipped()
        {
            Config("[General]\nSignMaxLines = 0\n");
            Start();
            Chest(2, 0, Item("Wood", 5));
            var sign = Build(0, 0);
            EngineLoop.RunFrame();
            // With zero lines, only the chest count is shown, in the singular for one chest.
            Assert.Equal("1 chest", Face(sign));

            // Once the text object is destroyed, RefreshText must return without throwing; the
            // test has no assertion after it.
            UnityEngine.Object.Destroy(sign.GetComponentInChildren<TextMeshProUGUI>(true).gameObject);
            sign.RefreshText();
        }

        [Fact]
        public void AggregateSumsStacksPerChestAndLeavesOutEmptyStacks()
        {
            Start();
            var a = Chest(0, 1, Item("Wood", 10), Item("Wood", 5), Item("Stone", 0));
            var b = Chest(0, 2, Item("Wood", 3));

            var wood = Assert.Single(StorageUtil.Aggregate(new List<Container> { a, b }));
            // Wood sums to 10+5=15 in a and 3 in b, 18 in all across 2 chests. The Stone stack of
            // 0 is left out, so Wood is the only entry.
            Assert.Equal(("Wood", 18, 15, 3, 2), (wood.displayName, wood.totalCount, wood.perChest[a], wood.perChest[b], wood.ChestCount));
        }

        [Fact]
        public void NamesFallBackWithoutATranslationOrAChestName()
        {
            Start();
            var chest = Chest(0, 1);
            // With the chest name empty, the piece name is used, and it is translated to "Sign".
            chest.m_name = "";
            chest.GetComponent<Piece>().m_name = "$piece_sign";
            Assert.Equal("Sign", StorageUtil.ChestName(chest));

            chest.GetComponent<Piece>().m_name = "";
            Localization.instance = null;
            // With no piece name and no Localization, the object's name is used, and Localize only
            // drops the leading "$".
            Assert.Equal("piece_chest_wood", StorageUtil.ChestName(chest));
            Assert.Equal("item_wood", StorageUtil.Localize("$item_wood"));
        }
    }
}
