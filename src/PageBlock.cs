using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;

namespace Alleza.PDFViewer
{
	/// <summary>
	/// Represent a collection of <see cref="PDFPage"/> objects on <see cref="PDFView"/>.
	/// </summary>
	public class PageBlock
	{
		private List<PDFPage> _pages = new List<PDFPage>();
		private readonly object _lockObj = new object();
		private Image _image;
		private PageLoader _loader;
		private List<PageRect> _pageRects = new List<PageRect>();
		private BackgroundWorker _worker;
		private int _lastPageLoaded;

		/// <summary>
		/// Initializes a new instance of the <see cref="PageBlock"/> class.
		/// </summary>
		public PageBlock()
		{
			EnsureVisibleLocation = new Point(0, 0);
			Image = null;
			_worker = new BackgroundWorker();
			_worker.DoWork += new DoWorkEventHandler(_worker_DoWork);
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the columns.
		/// </summary>
		/// <value>The columns.</value>
		public int Columns { get; set; }

		/// <summary>
		/// Gets or sets the start page number.
		/// </summary>
		/// <value>The start page number.</value>
		public int StartPageNumber { get; set; }

		/// <summary>
		/// Gets or sets the block number.
		/// </summary>
		/// <value>The block number.</value>
		public int BlockNumber { get; set; }

		/// <summary>
		/// Gets a value indicating whether all the pages of block are loaded.
		/// </summary>
		/// <value><c>true</c> if this instance is loaded; otherwise, <c>false</c>.</value>
		public bool IsLoaded { get; private set; }

		/// <summary>
		/// Gets or sets the image containing all the PDFPage's bitmaps
		/// </summary>
		/// <value>The image.</value>
		public Image Image
		{
			get
			{
				lock (_lockObj)
				{
					return _image;
				}
			}
			set
			{
				lock (_lockObj)
				{
					_image = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the location 
		/// is to be reflected in the display.
		/// </summary>
		/// <value><c>true</c> if [ensure visible]; otherwise, <c>false</c>.</value>
		public bool EnsureVisible { get; set; }

		/// <summary>
		/// Gets or sets the ensure visible location.
		/// </summary>
		/// <value>The ensure visible location.</value>
		public Point EnsureVisibleLocation { get; set; }

		#endregion Public Properties

		#region Public functions

		/// <summary>
		/// Fire the <see cref="Loaded"/> event when the block is loaded.
		/// </summary>
		public event EventHandler Loaded;

		/// <summary>
		/// Loads the pages block.
		/// </summary>
		public void load(PageLoader loader)
		{
			IsLoaded = false;
			_loader = loader;
			// The handler stays subscribed until cleanupStage1 removes it, so every block that is
			// loading hears every page the loader finishes.
			_loader.PageLoaded += new EventHandler<PageLoadedEventArgs>(_loader_PageLoaded);

			// Requests pages StartPageNumber up to StartPageNumber + Columns - 1; with
			// StartPageNumber 6 and Columns 3 that is pages 6, 7 and 8.
			for (int i = StartPageNumber; i < StartPageNumber + Columns; i++)
			{
				_loader.loadPage(i);
			}
		}

		public PDFPage getPage(int index)
		{
			lock (_lockObj)
			{
				if (index < 0 || index >= _pages.Count)
					return null;
				else
					return _pages[index];
			}
		}

		public void setPageRect(int pageNumber, Rectangle rect)
		{
			PageRect pageRect = findPageRect(pageNumber);
			if (pageRect == null)
			{
				pageRect = new PageRect();
				pageRect.PageNumber = pageNumber;
				_pageRects.Add(pageRect);
			}
			pageRect.Rect = rect;
		}

		public Rectangle getPageRect(int pageNumber)
		{
			PageRect pageRect = findPageRect(pageNumber);
			// An unknown page number gives Rectangle.Empty, which contains no point, so hit tests
			// miss it.
			return pageRect == null ? Rectangle.Empty : pageRect.Rect;
		}

		public void cleanupNoBlock()
		{
			cleanupStage1();
			// A run already in progress skips the second stage this time; stage 1 has still
			// detached the block from the loader.
			if (!_worker.IsBusy)
				_worker.RunWorkerAsync();
		}

		public void cleanup()
		{
			cleanupStage1();
			cleanupStage2();
		}

		#endregion Public functions

		#region Events

		private void _loader_PageLoaded(object sender, PageLoadedEventArgs e)
		{
			// Once all Columns pages are held, later pages are ignored, so Loaded fires at most
			// once per load.
			if (IsLoaded)
				return;

			// A page that another block has already claimed is skipped, so each loaded page is
			// kept by one block only.
			if (e.Handled)
				return;

			PDFPage page = e.Page;
			if (page.PageNumber >= StartPageNumber && page.PageNumber < StartPageNumber + Columns)
			{
				_pages.Add(page);
				e.Handled = true;
				_lastPageLoaded = page.PageNumber;
			}

			// Loaded fires only when the count reaches Columns exactly; with Columns at zero the
			// first page event from the loader marks the block loaded.
			IsLoaded = (_pages.Count == Columns);
			if (IsLoaded && Loaded != null)
				Loaded(this, new EventArgs());
		}

		private void _worker_DoWork(object sender, DoWorkEventArgs e)
		{
			cleanupStage2();
		}

		#endregion

		#region Helper functions

		/// <summary>
		/// A linear search is enough because a block keeps at most one rectangle per page.
		/// </summary>
		private PageRect findPageRect(int pageNumber)
		{
			foreach(PageRect pageRect in _pageRects)
			{
				if (pageRect.PageNumber == pageNumber)
					return pageRect;
			}
			return null;
		}

		private void cleanupStage1()
		{
			if (!IsLoaded)
			{
				for (int i = StartPageNumber; i < StartPageNumber + Columns; i++)
				{
					// The page that arrived last is not cancelled here, but cleanupStage2 still
					// unloads it with the others.
					if (i != _lastPageLoaded)
					{
						_loader.cancelPage(i);
					}
				}
			}
			// Unsubscribing before the pages are unloaded stops a late page from being added to a
			// list that is being emptied.
			_loader.PageLoaded -= _loader_PageLoaded;
		}

		private void cleanupStage2()
		{
			// The lock covers unloading and clearing so getPage and Image never see a half-emptied
			// block.
			lock (_lockObj)
			{
				foreach (PDFPage page in _pages)
				{
					_loader.unloadPage(page);
				}
				_pages.Clear();
				Image = null;
			}
		}
		#endregion Helper functions
	}

	/// <summary>
	/// Represent the page retangle on the Canvas
	/// </summary>
	internal class PageRect
	{
		public int PageNumber { get; set; }
		public Rectangle Rect { get; set; }
	}
}
