/*
 * Checks the reader menu and the reader drop-down button. Items list each reader with its card, or
 * a disabled entry when there is none, and choosing one raises the handler with the reader name.
 * The button test also follows a card removal, which arrives at a separate handler asynchronously,
 * so the test polls for it.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using libSmartCard;
using libSmartCard.UI;
using Xunit;

namespace Tests.libSmartCard
{
    public class ReaderSelectMenuTests : IClassFixture<HBACard>
    {
        [Fact]
        public void ListsTheReadersAndRaisesTheChoice()
        {
            ReaderSelectMenu menu = new ReaderSelectMenu(new CardFactory());
            string chosen = null;
            int count = 0;
            menu.ReaderChanged += (s, e) => { chosen = e.Reader; count++; };
            Assert.Equal("Kartenleser", menu.Text);

            // SelectFirstNoEvent returns the first reader holding a card without raising
            // ReaderChanged; a click and SelectFirst do raise it.
            Assert.Equal(StandIn.Reader, menu.SelectFirstNoEvent());
            Assert.Null(chosen);
            ToolStripItem card = menu.DropDownItems[0];
            ToolStripItem empty = menu.DropDownItems[1];
            // Items read the reader name, a bar and the card's answer string; a reader without a
            // card is disabled and carries a tooltip.
            Assert.Equal(StandIn.Reader + " | 3B981101810005FF03000000F0", card.Text);
            Assert.True(card.Enabled);
            Assert.NotNull(card.Image);
            Assert.Equal("Virtual PCD 00 01 | keine Karte", empty.Text);
            Assert.False(empty.Enabled);
            Assert.Equal("Im Leser steckt keine Karte oder keine TCOS-Karte.", empty.ToolTipText);

            menu.updateItems();
            card.PerformClick();
            Assert.Equal(StandIn.Reader, chosen);
            Assert.Equal(1, count);
            chosen = null;
            menu.SelectFirst();
            Assert.Equal(StandIn.Reader, chosen);

            menu.Language = Languages.English;
            Assert.Equal("Card reader", menu.Text);
            // Item texts are read after SelectFirstNoEvent lists the readers again, now in
            // English.
            menu.SelectFirstNoEvent();
            Assert.Equal("Virtual PCD 00 01 | no card", menu.DropDownItems[1].Text);
        }
    }

    public class ReaderSelectButtonTests : IDisposable
    {
        private readonly CardFactory factory = new CardFactory(true);

        private static void open(ToolStripDropDownItem button)
        {
            // OnDropDownShow is protected; invoking it fills DropDownItems as opening the
            // drop-down would.
            typeof(ToolStripDropDownItem).GetMethod("OnDropDownShow", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void FollowsTheChosenReader()
        {
            StandIn card = new StandIn("HBA");
            string chosen = null, removed = null;
            ReaderSelectButton button = new ReaderSelectButton(factory, (s, e) => chosen = e.Reader, (s, e) => removed = e.Reader);
            open(button);
            Assert.Equal(new[] { StandIn.Reader, "Virtual PCD 00 01", "Remote Reader" }, new[] { button.DropDownItems[0].Text, button.DropDownItems[1].Text, button.DropDownItems[2].Text });
            Assert.True(button.DropDownItems[0].Enabled);
            Assert.False(button.DropDownItems[1].Enabled);

            button.DropDownItems[0].PerformClick();
            Assert.Equal(StandIn.Reader, chosen);
            card.Remove();
            // The removal handler is called asynchronously, so the test waits up to 50 × 100 ms =
            // 5 s; the removed reader is reported as an empty string.
            for (int i = 0; i < 50 && removed == null; i++) Thread.Sleep(100);
            Assert.Equal("", removed);
        }

        public void Dispose()
        {
            // CleanUp runs after every test, since xUnit disposes each test class instance.
            factory.CleanUp();
        }
    }
}
