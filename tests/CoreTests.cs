using System.IO;
using AllezaPDFCore;
using Xunit;

namespace Alleza.PDFViewer.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Page 1 of a PDF made of the text, loaded by the core.
        /// </summary>
        public static PageWrapper Page(string text)
        {
            string fileName = Host.Pdf(text);
            DocumentWrapper document = new DocumentWrapper();
            Assert.True(document.open(fileName));
            PageWrapper page = new PageWrapper(document);
            page.load(1);
            document.Dispose();
            File.Delete(fileName);
            return page;
        }
    }
}
