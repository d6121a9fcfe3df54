/*
 * Checks, through a shown PDFView, that opening draws page 1 fitted to the canvas, that setting
 * PageNumber swaps in another page's block, and that opening a missing file shows a message and
 * fails.
 */
using System.Drawing;
using Xunit;

namespace Alleza.PDFViewer.Tests
{
    public class PDFViewTests
    {
        [Fact]
        public void OpenShowsPageOneFittedAndPageNumberShowsAnother()
        {
            using (Host host = new Host())
            {
                host.Open("Hello world", "Second page", "Third page");
                Bitmap bitmap = host.WaitFor(0);
                // The fit is checked against the client area less 4 pixels each way. The bitmap
                // must lie inside that room and reach it, within a pixel, on at least one side.
                Size room = host.View.Canvas.clientSize() - new Size(4, 4);
                Assert.True(bitmap.Width <= room.Width && bitmap.Height <= room.Height);
                Assert.True(bitmap.Width >= room.Width - 1 || bitmap.Height >= room.Height - 1);
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(1, 1).ToArgb());
                Assert.True(Host.Dark(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height / 3)) > 20);

                host.View.PageNumber = 3;
                host.WaitFor(2);
                Assert.Equal(3, host.View.PageNumber);
                Assert.Equal(3, host.View.getPageBlock(2).getPage(0).PageNumber);
                // In the single-page layout, going to page 3 leaves no block 0 and no bitmap for
                // it.
                Assert.False(host.View.Canvas.hasBitmap(0));
                Assert.Null(host.View.getPageBlock(0));
            }
        }

        [Fact]
        public void OpenOfAMissingFileTellsAndReturnsFalse()
        {
            using (Host host = new Host())
            {
                bool opened = true;
                Assert.True(host.ClosingMessage(() => opened = host.View.open("/no/such/file.pdf")));
                Assert.False(opened);
                Assert.Equal(0, host.View.Document.PageCount);
            }
        }
    }
}
