// Part of the stand-in for the native AllezaPDFCore (see README): an open PDF file, read through
// PdfPig.
using System;
using UglyToad.PdfPig;

namespace AllezaPDFCore
{
    public class DocumentWrapper : IDisposable
    {
        /// <summary>
        /// Opens the file, closing the one open before; false for a missing file or one that is
        /// not a PDF.
        /// </summary>
        public bool open(string fileName)
        {
            Dispose();
            try
            {
                lock (this)
                    _document = PdfDocument.Open(fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public int PageCount
        {
            get
            {
                lock (this)
                    return _document == null ? 0 : _document.NumberOfPages;
            }
        }

        /// <summary>
        /// The open document, null once closed; read under a lock on this wrapper, as pages are
        /// loaded from other threads.
        /// </summary>
        internal PdfDocument Document
        {
            get { return _document; }
        }

        public void Dispose()
        {
            lock (this)
            {
                if (_document != null)
                    _document.Dispose();
                _document = null;
            }
        }

        PdfDocument _document;
    }
}
