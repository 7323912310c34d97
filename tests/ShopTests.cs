/*
 * Drives the shop screen through the console's "tienda" command and checks what the item grid
 * draws in each mode: the plain list, one page at a time with wrap-around page buttons, or a
 * masked window moved by the mouse wheel. The static helpers reread the live ShopViewScreen on
 * every call, so each assertion sees the grid as the step before it redrew it. Patches owned by
 * the CWMissing Harmony ID must be removed before paging takes over. A category change restarts
 * both the page and the scroll position.
 */
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace ConsolaCW.Tests
{
    public class ShopTests
    {
        static ShopViewScreen View => Object.FindObjectOfType<ShopViewScreen>();
        /// <summary>
        /// Keeps only children that carry ShopInteractibleItem, so the page buttons, which lack it,
        /// never show up among the drawn item names.
        /// </summary>
        static string[] Shown => View.m_ItemsGrid.Cast<Transform>().Select(t => t.GetComponent<ShopInteractibleItem>()).Where(s => s != null).Select(s => s.item.Item.name).ToArray();
        static string[] Listed => View.CurrentShopItems.Select(s => s.Item.name).ToArray();
        /// <summary>
        /// Single throws unless exactly one button of that direction exists, so every lookup also
        /// checks that a redraw did not duplicate buttons.
        /// </summary>
        static ShopPageButton Button(int dir) => View.m_ItemsGrid.GetComponentsInChildren<ShopPageButton>().Single(b => b.Dir == dir);
        /// <summary>
        /// Page buttons keep their arrow in the Name label and the page count in the Price label.
        /// </summary>
        static string Text(Component c, string child) => c.transform.Find(child).GetComponent<TMPro.TMP_Text>().text;

        [Fact]
        public void Tienda_SetsTheMode_RedrawsTheOpenShop_AndPrintsTheState()
        {
            var h = Game.Loaded();
            Assert.Equal(9, Shown.Length); // scroll on by default: every item drawn
            // Six slots show four items, and three slots show one, so two slots on each page go to
            // the page buttons.
            Assert.Contains("Scroll de tienda: OFF | páginas: ON | casillas por página: auto (6)", h.Type("tienda paginas"));
            Assert.Equal(Listed.Take(4), Shown);
            // A request of 99 is capped at 60 slots, enough to fit all nine items on one page.
            Assert.Contains("Scroll de tienda: OFF | páginas: ON | casillas por página: 60", h.Type("tienda 99"));
            Assert.Equal(9, Shown.Length);
            // A request of 2 is raised to 3, which leaves room for a single item beside the two
            // buttons.
            Assert.Contains("Scroll de tienda: OFF | páginas: ON | casillas por página: 3", h.Type("tienda 2"));
            Assert.Single(Shown);
            Assert.Contains("Scroll de tienda: OFF | páginas: ON | casillas por página: auto (6)", h.Type("tienda auto"));
            // Turning pages off draws the whole list again and removes every page button.
            Assert.Contains("Scroll de tienda: OFF | páginas: OFF | casillas por página: auto (6)", h.Type("tienda off"));
            Assert.Equal(9, Shown.Length);
            Assert.Empty(View.GetComponentsInChildren<ShopPageButton>());
            Assert.Contains("Scroll de tienda: ON | páginas: OFF | casillas por página: auto (6)", h.Type("tienda scroll"));
            // Scroll mode lives in a ShopScroller component added to the screen.
            Assert.NotNull(View.GetComponent<ShopScroller>());
        }

        [Fact]
        public void Pages_AfterScrolling_ShowOnePage_ButtonsTurnAndWrap_NewCategoryStartsAtPageOne()
        {
            var h = Game.Loaded();
            h.Type("tienda scroll"); // as in the game: the grid now sits, grown, in the scroll window
            Assert.Contains("Scroll de tienda: OFF | páginas: ON | casillas por página: auto (6)", h.Type("tienda paginas"));
            string[] all = Listed;
            Assert.Equal(9, all.Length); // the postfix put the whole list back
            ShopPageButton prev = Button(-1), next = Button(1);
            // Nine items at four per page make 3 pages.
            Assert.Equal(new[] { "<<", "1 / 3" }, new[] { Text(prev, "Name"), Text(prev, "Price") });
            Assert.Equal(">>", Text(next, "Name"));
            // The buttons are item-shaped cells without the purchase component, with the discount
            // badge hidden and the icon disabled.
            Assert.Null(next.GetComponent<ShopInteractibleItem>());
            Assert.False(next.transform.Find("Discount").gameObject.activeSelf);
            Assert.False(next.transform.Find("Icon").GetComponent<Behaviour>().enabled);
            // Next goes to page 2, which holds list items 5 to 8, plays the shop click once and
            // renumbers the buttons.
            next.Interact(Player.localPlayer);
            Assert.Equal(all.Skip(4).Take(4), Shown);
            Assert.Equal("2 / 3", Text(Button(1), "Price"));
            Assert.Equal(1, ShopHandler.Instance.clickSFX.timesPlayed);
            // From page 2, two presses of previous go to page 1 and then wrap to page 3, which
            // holds only the ninth item.
            Button(-1).Interact(Player.localPlayer);
            Button(-1).Interact(Player.localPlayer);
            Assert.Equal(new[] { all[8] }, Shown);
            Assert.Equal("3 / 3", Text(Button(-1), "Price"));
            // Next on the last page wraps back to page 1.
            Button(1).Interact(Player.localPlayer);
            Assert.Equal(all.Take(4), Shown);
            // Lights on page 3, then Gadgets (7 items) opens at page 1 of 2.
            Button(-1).Interact(Player.localPlayer);
            // Gadgets has 7 items, so it has 2 pages of 4, and it opens on page 1 even though page
            // 3 was showing.
            View.ChangeCategory(ShopItemCategory.Gadgets);
            Assert.Equal(Listed.Take(4), Shown);
            Assert.Equal("1 / 2", Text(Button(1), "Price"));
        }

        /// <summary>
        /// Counts runs of the postfix patched in under the CWMissing Harmony ID, so the test can
        /// prove it was unpatched.
        /// </summary>
        static int cwDraws;
        static void CWMissingDraw() => cwDraws++;

        [Fact]
        public void Pages_RemoveCWMissingsShopPatchesFirst()
        {
            var h = Game.New();
            // A plugin entry under this GUID, plus a DrawItems postfix owned by the same Harmony
            // ID, makes CWMissing look loaded with one shop patch.
            Chainloader.PluginInfos["off_grid.CWMissing"] = new BepInEx.PluginInfo();
            var draw = AccessTools.Method(typeof(ShopViewScreen), "DrawItems");
            new Harmony("off_grid.CWMissing").Patch(draw, postfix: new HarmonyMethod(typeof(ShopTests), nameof(CWMissingDraw)));
            h.Run(6f);
            // Six seconds of game time give the mod a chance to find that patch, log it and drop
            // its owner from DrawItems.
            Assert.Contains("páginas viejas de CWMissing desactivadas (1 parches", Game.Log);
            Assert.DoesNotContain("off_grid.CWMissing", Harmony.GetPatchInfo(draw).Owners);
            cwDraws = 0;
            h.Type("tienda paginas");
            // A paged redraw no longer calls the removed postfix, and only the mod's own two
            // buttons exist.
            Assert.Equal(0, cwDraws);
            Assert.Equal(2, View.GetComponentsInChildren<ShopPageButton>().Length);
        }

        [Fact]
        public void Scroll_WheelMovesTheMaskedGridHalfARow_WhileFacingTheShop_OnlyVisibleCellsCollide()
        {
            var h = Game.Loaded();
            Player.localPlayer.data.lookDirection = Vector3.back; // the shop stands behind the start
            h.Type("tienda scroll");
            RectTransform grid = View.m_ItemsGrid, window = (RectTransform)grid.parent;
            // Scroll mode moves the grid into a named window whose RectMask2D clips cells outside
            // it.
            Assert.Equal("ConsolaCW_ScrollVentana", window.name);
            Assert.NotNull(window.GetComponent<RectMask2D>());
            bool[] On() => grid.Cast<Transform>().Select(t => t.GetComponent<Collider>().enabled).ToArray();
            // In rows of three, only the first two rows lie inside the window, so only their six
            // colliders are on.
            Assert.Equal(new[] { true, true, true, true, true, true, false, false, false }, On());
            float top = grid.anchoredPosition.y;
            // A delta of -1 scrolls down: one frame lifts the grid 55 units, so the first row's
            // colliders turn off and the third row's turn on.
            Input.mouseScrollDelta = new Vector2(0f, -1f);
            h.Frame();
            Assert.Equal(top + 55f, grid.anchoredPosition.y, 3);
            Assert.Equal(new[] { false, false, false, true, true, true, true, true, true }, On());
            h.Frame(); // clamped at the bottom: 320 of content in a 220 window
            // Content of 320 in a window of 220 caps the offset at 100, so the second step adds
            // only 45.
            Assert.Equal(top + 100f, grid.anchoredPosition.y, 3);
            // Facing away, or facing it from 7 m: the wheel does nothing.
            Player.localPlayer.data.lookDirection = Vector3.forward;
            Input.mouseScrollDelta = new Vector2(0f, 1f);
            h.Frame();
            Player.localPlayer.data.lookDirection = Vector3.back;
            View.transform.position += new Vector3(0f, 0f, -4f);
            h.Frame();
            // Neither of the last two frames moved the grid.
            Assert.Equal(top + 100f, grid.anchoredPosition.y, 3);
            Input.mouseScrollDelta = Vector2.zero;
            View.ChangeCategory(ShopItemCategory.Gadgets); // 7 items: it scrolls too, from the top
            // Redrawing for the new category puts the grid back at its top position.
            Assert.Equal(top, grid.anchoredPosition.y, 3);
        }
    }
}
