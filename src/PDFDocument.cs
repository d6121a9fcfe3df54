using System;
using System.IO;
using System.Text;
using AllezaPDFCore;

namespace Alleza.PDFViewer
{
    /// <summary>
    /// An open PDF file: hands out its pages as loaded <see cref="PDFPage"/> objects.
    /// </summary>
    public class PDFDocument
    {
        public int PageCount
        {
            get { return _document.PageCount; }
        }

        /// <summary>
        /// Opens the file, closing the one open before; false leaves no document open.
        /// </summary>
        public bool load(string fileName)
        {
            return _document.open(fileName);
        }

        public void unload()
        {
            _document.Dispose();
        }

        public DocumentWrapper wrapper()
        {
            return _document;
        }

        public PDFPage loadPage(int pageNumber)
        {
            PDFPage page = new PDFPage(this);
            page.load(pageNumber);
            return page;
        }

        public void unloadPage(PDFPage page, bool blocking)
        {
            page.unload(this, blocking);
        }

        /// <summary>
        /// Every page's text in page order.
        /// </summary>
        public string getText()
        {
            StringBuilder text = new StringBuilder();
            eachPage(page => text.Append(page.getText()));
            return text.ToString();
        }

        /// <summary>
        /// Writes every page's text, in page order, to the file.
        /// </summary>
        public void save(string fileName)
        {
            using (StreamWriter file = new StreamWriter(fileName))
                eachPage(page => page.save(file));
        }

        /// <summary>
        /// Loads each page in turn for the call and unloads it after.
        /// </summary>
        void eachPage(Action<PDFPage> use)
        {
            for (int i = 1; i <= PageCount; i++)
            {
                PDFPage page = loadPage(i);
                use(page);
                unloadPage(page, true);
            }
        }

        readonly DocumentWrapper _document = new DocumentWrapper();
    }
}
