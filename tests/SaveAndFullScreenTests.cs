/*
 * Checks that saving writes each page's text as a line in page order. Also checks that full screen
 * moves the canvas into a FullscreenForm and redraws the page for it, then gives the canvas back,
 * at its old size and parent, on Escape or on closing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Alleza.PDFViewer.Tests
{
    public class SaveAndFullScreenTests
    {
        [Fact]
        public void SaveWritesEveryPagesTextInOrder()
        {
            using (Host host = new Host())
            {
                host.Open("Hello world", "Second page", "Third page");
                string fileName = Path.GetTempFileName();
                host.View.Document.save(fileName);
                string n = Environment.NewLine;
                // Every page's text ends with a newline, the last one included.
                Assert.Equal("Hello world" + n + "Second page" + n + "Third page" + n, File.ReadAllText(fileName));
                File.Delete(fileName);
            }
        }

        [Fact]
        public void FullScreenDrawsThePageForTheFormAndEscapeOrClosingGivesTheCanvasBack()
        {
            using (Host host = new Host())
            {
                host.Open("Hello world");
                Canvas canvas = host.View.Canvas;
                Size size = canvas.Size;
                int height = host.WaitFor(0).Height;

                FullscreenForm.show(host.View);
                Form form = (Form)canvas.Parent;
                Assert.IsType<FullscreenForm>(form);
                // The page refits to the new canvas size. The test waits for a bitmap of a
                // different height, then checks it is 4 or 5 pixels shorter than the client area.
                Host.Until(() => canvas.Size != size && canvas.findBitmap(0).Height != height);
                Assert.InRange(canvas.findBitmap(0).Height, canvas.clientSize().Height - 5, canvas.clientSize().Height - 4);

                // OnKeyDown is protected, so reflection calls it to deliver Escape without real
                // keyboard input.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(form, new object[] { new KeyEventArgs(Keys.Escape) });
                Assert.Same(host.View, canvas.Parent);
                Assert.Equal(size, canvas.Size);
                Host.Until(() => canvas.findBitmap(0).Height == height);

                FullscreenForm.show(host.View);
                ((Form)canvas.Parent).Close();
                Assert.Same(host.View, canvas.Parent);
                // Closing the form returns the canvas without disposing it.
                Assert.False(canvas.IsDisposed);
            }
        }
    }
}
