using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AllezaPDFCore;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Alleza.PDFViewer.Tests
{
    /// <summary>
    /// A shown form hosting a PDFView, and the PDFs the tests make.
    /// </summary>
    class Host : IDisposable
    {
        public readonly Form Form = new Form();
        public readonly PDFView View = new PDFView();

        public Host()
        {
            Form.Size = new Size(700, 600);
            View.Dock = DockStyle.Fill;
            Form.Controls.Add(View);
            Form.Show();
            Application.DoEvents();
        }

        public void Open(params string[] pages)
        {
            _fileName = Pdf(pages);
            Assert.True(View.open(_fileName));
        }

        /// <summary>
        /// A Letter-size PDF with a page for each text (lines split by '\n', 20 pt apart from y 700,
        /// 12 pt Helvetica).
        /// </summary>
        public static string Pdf(params string[] pages)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            foreach (string text in pages)
            {
                PdfPageBuilder page = builder.AddPage(PageSize.Letter);
                string[] lines = text.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                    page.AddText(lines[i], 12, new PdfPoint(72, 700 - 20 * i), font);
            }
            string fileName = Path.GetTempFileName();
            File.WriteAllBytes(fileName, builder.Build());
            return fileName;
        }

        /// <summary>
        /// Page 1 of a PDF made of the text, loaded by the core.
        /// </summary>
        public static PageWrapper CorePage(string text)
        {
            string fileName = Pdf(text);
            DocumentWrapper document = new DocumentWrapper();
            Assert.True(document.open(fileName));
            PageWrapper page = new PageWrapper(document);
            page.load(1);
            document.Dispose();
            File.Delete(fileName);
            return page;
        }

        /// <summary>
        /// Pumps the message loop until block tag is loaded and on the canvas.
        /// </summary>
        public Bitmap WaitFor(int tag)
        {
            Until(() => View.getPageBlock(tag) != null && View.getPageBlock(tag).IsLoaded && View.Canvas.hasBitmap(tag));
            return View.Canvas.findBitmap(tag);
        }

        public static void Until(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Runs the call while a timer closes the message box it shows; true when one was shown.
        /// </summary>
        public bool ClosingMessage(Action call)
        {
            bool shown = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 200;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form != Form)
                    {
                        shown = true;
                        form.Close();
                        return;
                    }
                }
            };
            timer.Start();
            call();
            timer.Dispose();
            return shown;
        }

        /// <summary>
        /// The number of dark (text) pixels in the area.
        /// </summary>
        public static int Dark(Bitmap bitmap, Rectangle area)
        {
            int count = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f)
                        count++;
            return count;
        }

        public void Dispose()
        {
            View.close();
            Form.Dispose();
            if (_fileName != null)
                File.Delete(_fileName);
        }

        string _fileName;
    }
}
