/*
 * Exercises the SmoothUI controls directly: list layout and flick scrolling, touch handling, label
 * measuring, the action box, glossy fills and shared button backgrounds. ListOf builds a 200×300
 * list of equal-height items. ScrollAndSettle flicks that list and waits for its private animation
 * timer to stop before reading the resting TopOffset. Private fields such as itemsHeight, textRect
 * and background are read to check state the controls do not expose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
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
        public void ListStacksVisibleItemsAndSkipsHiddenOnes_ClearEmptiesTheLayout()
        {
            Ui.Run(() =>
            {
                SmoothList list = ListOf(3, 100);
                list.Items[1].Visible = false;
                // Items stack by height. Hidden item 1 takes no space, so item 2 starts at 100,
                // the same as item 1.
                Assert.Equal(new[] { 0, 100, 100 }, list.Items.Select(item => item.Bounds.Y));
                list.Items[0].Height = 150;
                // Growing item 0 to 150 moves item 2 down to 150 at once.
                Assert.Equal(150, list.Items[2].Bounds.Y);

                list.Items[1].Visible = true;
                // 150 + 100 + 100 = 350 exceeds the 300-pixel list, so the scroll bar shows. Clear
                // brings the total height to 0 and hides it.
                Assert.True((bool)Ui.Field(list, "scrollBarVisible"));
                list.Clear();
                Assert.Equal(0, (int)Ui.Field(list, "itemsHeight"));
                Assert.False((bool)Ui.Field(list, "scrollBarVisible"));
            });
        }

        [Fact]
        public void TouchThatStopsAFlickNeitherSelectsNorClicks()
        {
            Ui.Run(() =>
            {
                SmoothList list = ListOf(9, 100);
                int clicks = 0;
                list.Items[0].Click += delegate { clicks++; };
                Ui.Tap(list, list.Items[0]);
                // A small flick sets the list moving, so the touch at y = 50 lands during the
                // motion.
                list.OnKeyDownScroll(-40);
                var touch = new MouseEventArgs(MouseButtons.Left, 1, 10, 50, 0);
                Ui.Call(list, "OnMouseDown", touch);
                Ui.Call(list, "OnMouseUp", touch);
                // A touch during motion only stops the flick: it raises no Click, and item 0 stays
                // selected from the earlier tap.
                Assert.Equal(0, clicks);
                Assert.Same(list.Items[0], list.SelectedItem);
            });
        }

        [Fact]
        public void LabelMeasuresNewText_TopLabelTakesTheHeightOfATallerImage()
        {
            Ui.Run(() =>
            {
                var label = new SmoothLabel("a") { Size = new Size(200, 40) };
                // The text's left edge in the same 200-pixel width. A longer caption must start
                // further left, which shows new text is measured again.
                int before = ((Rectangle)Ui.Field(label, "textRect")).X;
                label.Text = "a much longer caption";
                Assert.True(((Rectangle)Ui.Field(label, "textRect")).X < before);

                var parent = new Panel { Size = new Size(240, 80) };
                IImage arrow = IImaging.GetIImageFromResources(typeof(EltaDor.SmoothYoutubeDownloader.Downloader).Assembly, "EltaDor.SmoothYoutubeDownloader.Resources.ArrowLeft.png");
                var top = new SmoothTopLabel("Title", arrow, ImgAlign.Left);
                parent.Controls.Add(top);
                // Once the label is added to a parent, it takes the taller arrow image's height,
                // 30, rather than the text's.
                Assert.Equal(30, top.Height);
            });
        }

        [Fact]
        public void ActionBoxGivesItsIconTheSpaceOnce_AFocusedColourSetLaterIsDrawn()
        {
            Ui.Run(() =>
            {
                foreach (string label in new[] { "", "Download Path:" })
                {
                    var box = new SmoothActionBox { Label = label, Size = new Size(300, 100) };
                    // The width is 300 less 35 for the icon and 20 of padding, or 55 with a label:
                    // 245 or 210.
                    Assert.Equal(300 - (label == "" ? 20 : 55) - 35, box.BaseTextBox.Width);
                }
                var path = new SmoothActionBox { Size = new Size(300, 60) };
                // Corner pixel of the cached focused background, compared before and after the
                // colour changes.
                Func<Color> focusedCorner = () => ((Bitmap)Ui.Field(path, "backFocusedTextBox")).GetPixel(1, 1);
                Color blue = focusedCorner();
                path.BackColorFocused = GlossyColor.GlossyOrange;
                Assert.NotEqual(blue, focusedCorner());
                // Changing the colour does not subtract the icon's space a second time; the width
                // is still 245.
                Assert.Equal(300 - 20 - 35, path.BaseTextBox.Width);
            });
        }

        [Fact]
        public void ListFlickStopsAtTheLastItemAndAtTheTop_AShortListReturnsToTheTop()
        {
            Ui.Run(() =>
            {
                SmoothList list = ListOf(9, 100);
                // Nine items of 100 in a 300-high list stop at TopOffset 300 − 900 = −600, with
                // the last item at the bottom.
                Assert.Equal(300 - 900, ScrollAndSettle(list, -2000));
                Assert.Equal(0, ScrollAndSettle(list, 2000));
                // Two items, 200 high, fit inside 300, so even a small flick settles back to 0.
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
                        // The lower half must be fully opaque. The top row's colour must differ
                        // for every GlossyColor value.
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
