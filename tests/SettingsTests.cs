/*
 * Checks how layout and zoom settings shape the blocks on the canvas: which pages share a block
 * and where each sits, how each zoom mode sizes the bitmap, and how continuous mode loads blocks
 * scrolled into view and drops those scrolled out.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Alleza.PDFViewer.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void FacingAndBookViewPutTheRightPagesSideBySide()
        {
            using (Host host = new Host())
            {
                host.Open("One", "Two", "Three");
                // page 1 is still loading for the single page block
                host.View.View = View.Facing;
                Bitmap bitmap = host.WaitFor(0);
                PageBlock block = host.View.getPageBlock(0);
                // Facing gives pages 1 and 2 half the bitmap width each. The order getPage returns
                // them in is not checked.
                Assert.Equal(new[] { 1, 2 }, new[] { block.getPage(0).PageNumber, block.getPage(1).PageNumber }.OrderBy(n => n));
                Assert.Equal(new Rectangle(0, 0, bitmap.Width / 2, bitmap.Height), block.getPageRect(1));
                Assert.Equal(new Rectangle(bitmap.Width / 2, 0, bitmap.Width / 2, bitmap.Height), block.getPageRect(2));

                host.View.PageNumber = 3;
                bitmap = host.WaitFor(1);
                // Page 3 has block 1 to itself, in one column spanning the bitmap.
                Assert.Equal(new Rectangle(0, 0, bitmap.Width, bitmap.Height), host.View.getPageBlock(1).getPageRect(3));
                Assert.Equal(1, host.View.getPageBlock(1).Columns);

                // Book view pairs pages 2 and 3 in block 1 and leaves page 1 alone in block 0. The
                // current page becomes 2, the first page of page 3's block.
                host.View.View = View.BookView;
                bitmap = host.WaitFor(1);
                block = host.View.getPageBlock(1);
                Assert.Equal(new Rectangle(0, 0, bitmap.Width / 2, bitmap.Height), block.getPageRect(2));
                Assert.Equal(new Rectangle(bitmap.Width / 2, 0, bitmap.Width / 2, bitmap.Height), block.getPageRect(3));
                Assert.Equal(2, host.View.PageNumber);

                host.View.PageNumber = 1;
                host.WaitFor(0);
                Assert.Equal(1, host.View.getPageBlock(0).Columns);
            }
        }

        [Fact]
        public void ZoomModesScaleTheBlockAndFitModesFollowTheCanvasSize()
        {
            using (Host host = new Host())
            {
                host.Open("Hello world");
                host.WaitFor(0);
                host.Form.Height -= 100;
                // With less height the page fits by height, so the wait ends when the bitmap
                // reaches the room's height.
                Host.Until(() => host.View.Canvas.findBitmap(0).Height >= room(host).Height - 1);

                int width = room(host).Width;
                Control picture = host.View.Canvas.Controls[0];
                host.View.Zoom = Zoom.FitWidth;
                Assert.InRange(host.WaitFor(0).Width, width - 1, width);
                // After a zoom change the old picture has been disposed.
                Assert.True(picture.IsDisposed);

                host.View.Zoom = Zoom.ActualSize;
                // At actual size, 816 pixels is the 612 pt Letter width times 96/72; 50 percent
                // halves it to 408.
                Assert.Equal(816, host.WaitFor(0).Width);
                host.View.Zoom = Zoom.Percent50;
                Assert.Equal(408, host.WaitFor(0).Width);
            }
        }

        [Fact]
        public void FitContentFitsTheContentBoxAndScrollsToIt()
        {
            using (Host host = new Host())
            {
                host.Open(string.Join("\n", Enumerable.Repeat("A line of text that is long enough", 30)));
                host.View.Zoom = Zoom.FitContent;
                Bitmap bitmap = host.WaitFor(0);
                PDFPage page = host.View.getPageBlock(0).getPage(0);
                Rectangle content = page.ContentBox;
                // The factor fits the content box, not the page, into the room. The whole page is
                // then taller than the room, and the canvas is scrolled to near the content's top,
                // content.Y times the factor.
                float factor = Math.Min((float)room(host).Width / content.Width, (float)room(host).Height / content.Height);
                Assert.Equal((int)(page.Width * factor), bitmap.Width);
                Assert.True(bitmap.Height > room(host).Height);
                Assert.InRange(-host.View.Canvas.AutoScrollPosition.Y, content.Y * factor - 1, content.Y * factor + 4);
            }
        }

        [Fact]
        public void ContinuousLoadsTheBlocksInViewAndDropsThoseScrolledOut()
        {
            using (Host host = new Host())
            {
                host.Open("One", "Two", "Three", "Four");
                host.View.Continuous = true;
                Bitmap bitmap = host.WaitFor(0);
                Canvas canvas = host.View.Canvas;
                // Each block takes its bitmap plus 4 pixels, so four single pages make the canvas
                // four blocks tall.
                int height = bitmap.Height + 4;
                Assert.Equal(new Size(bitmap.Width + 4, 4 * height), canvas.WindowSize);
                PictureBox first = canvas.Controls.Cast<PictureBox>().Single(picture => (int)picture.Tag == 0);
                ContextMenu menu = first.ContextMenu;

                // Scrolling one and a half blocks down brings blocks 1 and 2 into view. OnScroll
                // is protected, so reflection raises the scroll event the view acts on.
                canvas.AutoScrollPosition = new Point(0, height + height / 2);
                typeof(ScrollableControl).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(canvas, new object[] { new ScrollEventArgs(ScrollEventType.ThumbPosition, height + height / 2) });
                host.WaitFor(1);
                host.WaitFor(2);
                Assert.Equal(height, canvas.getBitmapPosition(1).Y);
                Assert.Equal(2 * height, canvas.getBitmapPosition(2).Y);
                // Block 0 is dropped: its bitmap and block are gone, its picture is disposed and
                // its menu emptied. The current page becomes the first page in view.
                Assert.False(canvas.hasBitmap(0));
                Assert.True(first.IsDisposed);
                Assert.Empty(menu.MenuItems);
                Assert.Null(host.View.getPageBlock(0));
                Assert.Equal(2, host.View.PageNumber);

                host.View.PageNumber = 4;
                host.WaitFor(3);
                Assert.Equal(4, host.View.PageNumber);
            }
        }

        static Size room(Host host)
        {
            return host.View.Canvas.clientSize() - new Size(4, 4);
        }
    }
}
