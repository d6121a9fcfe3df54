using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Alleza.PDFViewer
{
    /// <summary>
    /// Loads the pages that blocks ask for, one at a time on a BackgroundWorker, and raises
    /// PageLoaded for each on the UI thread.
    /// </summary>
    public class PageLoader
    {
        public event EventHandler<PageLoadedEventArgs> PageLoaded;

        public PageLoader(PDFDocument document)
        {
            _document = document;
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        public void loadPage(int pageNumber)
        {
            // a page already loading comes to whichever block asks for it now
            if (!_queue.Contains(pageNumber) && pageNumber != _loading)
                _queue.Add(pageNumber);
            loadNext();
        }

        public void cancelPage(int pageNumber)
        {
            _queue.Remove(pageNumber);
        }

        public void unloadPage(PDFPage page)
        {
            _document.unloadPage(page, false);
        }

        void loadNext()
        {
            if (_worker.IsBusy || _queue.Count == 0)
                return;

            _loading = _queue[0];
            _queue.RemoveAt(0);
            _worker.RunWorkerAsync(_loading);
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = _document.loadPage((int)e.Argument);
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _loading = 0;
            PageLoadedEventArgs args = new PageLoadedEventArgs((PDFPage)e.Result);
            if (PageLoaded != null)
                PageLoaded(this, args);

            // a page that no block claimed is not kept
            if (!args.Handled)
                unloadPage(args.Page);

            loadNext();
        }

        PDFDocument _document;
        BackgroundWorker _worker;
        List<int> _queue = new List<int>();
        int _loading;
    }

    public class PageLoadedEventArgs : EventArgs
    {
        public PageLoadedEventArgs(PDFPage page)
        {
            Page = page;
        }

        public PDFPage Page { get; private set; }

        /// <summary>
        /// Set by the block that keeps the page.
        /// </summary>
        public bool Handled { get; set; }
    }
}
