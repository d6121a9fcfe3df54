/*
 * Checks selection by mouse in the view and the core's lookup of the letter under a point. The
 * view tests call the picture's protected mouse handlers by reflection, at points found by
 * searching the text. They read the result through the context menu, whose first item copies and
 * whose second selects all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using AllezaPDFCore;
using Xunit;

namespace Alleza.PDFViewer.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void DragsSelectTheLettersPassedOverAndCopyPutsThemOnTheClipboard()
        {
            using (Host host = new Host())
            {
                host.Open("Hello world", "Second page");
                // Facing puts pages 1 and 2 in block 0, so one drag can cross from one page to the
                // other.
                host.View.View = View.Facing;
                host.WaitFor(0);
                Point[] ellow = ends(host, 1, "ello w");

                drag(host, ellow[0], ellow[1]);
                Assert.Equal("ello w", copy(host));
                // Dragging right to left selects the same letters as dragging left to right.
                drag(host, ellow[1], ellow[0]);
                Assert.Equal("ello w", copy(host));

                drag(host, ends(host, 1, "world")[0], ends(host, 2, "Sec")[1]);
                // Text from the two pages is joined with nothing between.
                Assert.Equal("worldSec", copy(host));

                // A click with no move leaves nothing to copy, so the clipboard keeps what was
                // set.
                mouse(host, "OnMouseDown", ellow[0]);
                mouse(host, "OnMouseUp", ellow[0]);
                Clipboard.SetText("unchanged");
                Assert.Equal("unchanged", copy(host));

                picture(host).ContextMenu.MenuItems[1].PerformClick();
                Point second = ends(host, 2, "Second")[2];
                Assert.Equal(host.View.HighlightColor.ToArgb(), host.View.Canvas.findBitmap(0).GetPixel(second.X, second.Y).ToArgb());
                Assert.Equal("Hello world" + Environment.NewLine + "Second page" + Environment.NewLine, copy(host));
            }
        }

        [Fact]
        public void CoreSelectionFindsTheLetterUnderAPointAndTakesEndsInEitherOrder()
        {
            PageWrapper page = Host.CorePage("Hello world\nnext line");
            // at scale 2 "Hello world" stands from x 144 on the baseline at y 184
            Selection h = page.getSelection(new Point(146, 180), 2.0f);
            Assert.Equal("H", page.getSelectedText(h, h));
            // These points lie above the letter box and left of where the text starts, so no
            // letter is found.
            Assert.Null(page.getSelection(new Point(146, 150), 2.0f));
            Assert.Null(page.getSelection(new Point(100, 180), 2.0f));

            // The second line is 20 pt lower, 40 pixels at scale 2, so y 220 is on "n". The text
            // between the two ends joins the lines with a newline.
            Selection n = page.getSelection(new Point(146, 220), 2.0f);
            string text = "Hello world" + Environment.NewLine + "n";
            Assert.Equal(text, page.getSelectedText(h, n));
            Assert.Equal(text, page.getSelectedText(n, h));

            List<Box> forward = new List<Box>();
            List<Box> backward = new List<Box>();
            // One box comes back per line, from the first letter to the last, whichever end is
            // passed first.
            page.getSelectionBoxes(h, n, forward, 2.0f);
            page.getSelectionBoxes(n, h, backward, 2.0f);
            Assert.Equal(2, forward.Count);
            Assert.Equal(h.box.left, forward[0].left);
            Assert.Equal(n.box.right, forward[1].right);
            Assert.Equal(forward[1].bottom, backward[1].bottom);
        }

        /// <summary>
        /// The points 1 pixel inside the left and right ends of the text's first occurrence on the
        /// page, half way down, and its top-left corner, in the block picture's bitmap.
        /// </summary>
        static Point[] ends(Host host, int pageNumber, string text)
        {
            // The page's rectangle in block 0 gives the x offset, which places page 2 to the right
            // of page 1. No y offset is added because each page's rectangle starts at the top.
            PDFPage page = host.View.findPage(pageNumber);
            page.search(text);
            Box box = page.transform(page.SearchHits[0]);
            int x = host.View.getPageBlock(0).getPageRect(pageNumber).X;
            int y = (int)(box.top + box.bottom) / 2;
            return new[] { new Point(x + (int)box.left + 1, y), new Point(x + (int)box.right - 1, y), new Point(x + (int)box.left, (int)box.top) };
        }

        static void drag(Host host, Point from, Point to)
        {
            mouse(host, "OnMouseDown", from);
            mouse(host, "OnMouseMove", to);
            mouse(host, "OnMouseUp", to);
        }

        static void mouse(Host host, string method, Point point)
        {
            // the picture holds the bitmap inside a margin
            int margin = host.View.Canvas.BitmapMargin;
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(picture(host), new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X + margin, point.Y + margin, 0) });
        }

        static string copy(Host host)
        {
            picture(host).ContextMenu.MenuItems[0].PerformClick();
            return Clipboard.GetText();
        }

        static PictureBox picture(Host host)
        {
            // The canvas's first control is taken as block 0's picture.
            return (PictureBox)host.View.Canvas.Controls[0];
        }
    }
}
