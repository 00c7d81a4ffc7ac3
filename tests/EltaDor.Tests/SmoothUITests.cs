using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EltaDor.SmoothUI;
using EltaDor.SmoothUI.Utility;
using Xunit;

namespace EltaDor.Tests
{
    public class SmoothUITests
    {
        static SmoothList ListOf(int count, int height)
        {
            var list = new SmoothList { Size = new Size(200, 300) };
            for (int i = 0; i < count; i++)
                list.AddItem(new SmoothListItem("item " + i) { Height = height });
            return list;
        }

        static int ScrollAndSettle(SmoothList list, int velocity)
        {
            list.OnKeyDownScroll(velocity);
            var timer = (System.Windows.Forms.Timer)Ui.Field(list, "animationTimer");
            Ui.PumpUntil(() => !timer.Enabled);
            return list.TopOffset;
        }

        [Fact]
        public void ListStacksVisibleItemsAndSkipsHiddenOnes()
        {
            Ui.Run(() =>
            {
                SmoothList list = ListOf(3, 100);
                list.Items[1].Visible = false;
                Assert.Equal(new[] { 0, 100, 100 }, list.Items.Select(item => item.Bounds.Y));
                list.Items[0].Height = 150;
                Assert.Equal(150, list.Items[2].Bounds.Y);
            });
        }

        [Fact]
        public void ListFlickStopsAtTheLastItemAndAtTheTop_AShortListReturnsToTheTop()
        {
            Ui.Run(() =>
            {
                SmoothList list = ListOf(9, 100);
                Assert.Equal(300 - 900, ScrollAndSettle(list, -2000));
                Assert.Equal(0, ScrollAndSettle(list, 2000));
                Assert.Equal(0, ScrollAndSettle(ListOf(2, 100), -40));
            });
        }

        [Fact]
        public void EveryGlossyColorHasItsOwnColours()
        {
            Ui.Run(() =>
            {
                var tops = new HashSet<Color>();
                foreach (GlossyColor color in Enum.GetValues(typeof(GlossyColor)))
                    using (var bitmap = new Bitmap(10, 20))
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.FillGlossy(0, 0, 10, 20, color);
                        Assert.Equal(255, bitmap.GetPixel(5, 15).A);
                        tops.Add(bitmap.GetPixel(5, 0));
                    }
                Assert.Equal(Enum.GetValues(typeof(GlossyColor)).Length, tops.Count);
            });
        }

        [Fact]
        public void BackgroundsAreSharedPerColourAndSize()
        {
            Ui.Run(() =>
            {
                Func<Size, GlossyColor, Bitmap> background = (size, color) =>
                    (Bitmap)Ui.Field(new SmoothButton("b") { Size = size, BackColor = color }, "background");
                Bitmap first = background(new Size(90, 40), GlossyColor.GlossyBlack);
                Assert.Same(first, background(new Size(90, 40), GlossyColor.GlossyBlack));
                Assert.NotSame(first, background(new Size(91, 40), GlossyColor.GlossyBlack));
                Assert.NotSame(first, background(new Size(90, 40), GlossyColor.GlossyBlue));
                Assert.Equal(new Size(91, 40), background(new Size(91, 40), GlossyColor.GlossyBlack).Size);
            });
        }
    }
}
