/*
 * Tracks a mouse-driven text selection over the pages of a PDFView, fed by canvas start, update
 * and finish events and by select-all, and paints and copies it. A selection is a start and end
 * Selection plus their page numbers. Pages strictly between the two use their own minimum and
 * maximum selection, while endpoint pages use the stored endpoints, reordered so the earlier text
 * comes first. Each state change asks the view to redraw. Copying reads pages the view holds, or
 * loads missing ones and unloads them afterwards.
 */
using System;
using System.Linq;
using System.Drawing;
using AllezaPDFCore;
using System.Windows.Forms;

namespace Alleza.PDFViewer
{
	public class TextSelection
	{
		private PDFView _view;
		private Selection _selectionStart = null;
		private Selection _selectionEnd = null;
		private int _startPageNumber;
		private int _endPageNumber;
		/// <summary>
		/// When set, this overrides the start and end pair; the handlers clear one whenever they
		/// set the other.
		/// </summary>
		private bool _selectAll;

		public TextSelection(PDFView view)
		{
			_view = view;
			_view.Canvas.SelectionStarted += new EventHandler<SelectionEventArgs>(Canvas_SelectionStarted);
			_view.Canvas.SelectionUpdated += new EventHandler<SelectionEventArgs>(Canvas_SelectionUpdated);
			_view.Canvas.SelectionFinished += new EventHandler<SelectionEventArgs>(Canvas_SelectionFinished);
			_view.Canvas.CopySelectionClicked += Canvas_CopySelectionClicked;
			_view.Canvas.SelectAllClicked += Canvas_SelectAllClicked;
			_selectionStart = null;
			_selectionEnd = null;
			_selectAll = false;
		}

		public void onDrawPage(PDFPage page, Bitmap bitmap)
		{
			if (_selectAll)
			{
				page.drawSelection(bitmap, page.getSelectionMin(), page.getSelectionMax(), _view.HighlightColor);
			}
			else if (_selectionStart != null && _selectionEnd != null)
			{ 
				// Only pages in the range between the two page numbers are painted, in either
				// order; start 5 and end 3 paints pages 3, 4 and 5.
				if (page.PageNumber >= Math.Min(_startPageNumber, _endPageNumber) && page.PageNumber <= Math.Max(_startPageNumber, _endPageNumber))
					drawSelection(page, bitmap);
			}
		}

		public void select(PDFPage page, Box box)
		{
			// Points sit one pixel inside the box's left and right edges and straddle its vertical
			// middle, at scale 1.0. For example, a box with left 10, right 50, top 100 and bottom
			// 120 gives (11, 109) and (49, 111).
			_selectionStart = page.getSelection(new Point((int)box.left + 1, (int)(box.top + (box.bottom - box.top) / 2 - 1)), 1.0f);
			_selectionEnd = page.getSelection(new Point((int)box.right - 1, (int)(box.top + (box.bottom - box.top) / 2 + 1)), 1.0f);
			_startPageNumber = page.PageNumber;
			_endPageNumber = page.PageNumber;
			_view.draw();
        }

		public void clearSelection()
		{
			_selectionStart = null;
			_selectionEnd = null;
			_selectAll = false;
			_view.draw();
		}

		#region Events

		void Canvas_SelectionStarted(object sender, SelectionEventArgs e)
		{
			// A new drag discards any earlier selection or select-all and redraws before starting.
			if ((_selectionStart != null) || (_selectAll == true))
			{
				clearSelection();			
			}

			PDFPage page = getPage(e);
			if (page == null)
				return;
			
			_selectionStart = page.getSelection(e.Location);
			// The end stays null until the mouse moves onto text, so a click with no drag selects
			// nothing.
			_selectionEnd = null;
			_startPageNumber = page.PageNumber;
			_selectAll = false;
		}

		void Canvas_SelectionUpdated(object sender, SelectionEventArgs e)
		{
			updateSelectionEnd(e);
        }

		void Canvas_SelectionFinished(object sender, SelectionEventArgs e)
		{
			if (_selectionEnd == null)
				_selectionStart = null; // single point - do not select!
		}

		void Canvas_SelectAllClicked(object sender, EventArgs e)
		{
			_selectAll = true;
			_selectionStart = null;
			_selectionEnd = null;
			_view.draw();
		}

		void Canvas_CopySelectionClicked(object sender, EventArgs e)
		{
			if (_selectAll)
			{
				// Select-all copies the whole document's text instead of walking pages.
				string text = _view.Document.getText();

				if (!string.IsNullOrEmpty(text))
					Clipboard.SetText(text, TextDataFormat.UnicodeText);
			}
			else if (_selectionStart != null && _selectionEnd != null)
			{
				string text = "";
				// Pages are visited in ascending order whatever the drag direction, and their
				// texts are joined with no separator.
				for (int i = Math.Min(_startPageNumber, _endPageNumber); i <= Math.Max(_startPageNumber, _endPageNumber); i++)
				{
					PDFPage page = getPage(i); // page previously loaded?
					bool loadedByCopy = false;
					if (page == null)
					{
						page = getPage(i, _view.Document);
						// Marks a page loaded only for this copy, so that it is unloaded after
						// reading; pages the view holds stay loaded.
						loadedByCopy = true;
					}
					if (page != null)
					{
						text += page.getSelectedText(normalizedSelectionStart(page),
							normalizedSelectionEnd(page));
						if (loadedByCopy)
						{
							_view.Document.unloadPage(page, false);
						}
					}
				}
				if (!string.IsNullOrEmpty(text))
					Clipboard.SetText(text);
			}
		}

		#endregion // Events

		#region Helper functions

		private void drawSelection(PDFPage page, Bitmap bitmap)
		{
			page.drawSelection(bitmap, normalizedSelectionStart(page),
				normalizedSelectionEnd(page), _view.HighlightColor);
		}

		/// <summary>
		/// Finds the page under the point by testing each loaded page's rectangle in the block
		/// named by the event's tag. On a hit, it rewrites e.Location relative to that page's left
		/// edge, so callers then use the shifted point: rect X 600 and point (650, 40) become (50,
		/// 40).
		/// </summary>
		private PDFPage getPage(SelectionEventArgs e)
		{
			PageBlock pageBlock = _view.getPageBlock(e.Tag);

			// Find PDFPage in that block
			Point point = e.Location;
            for (int i = 0; i < pageBlock.Columns; i++)
			{
				PDFPage page = pageBlock.getPage(i);
				if (page != null)
				{
					Rectangle rect = pageBlock.getPageRect(page.PageNumber);
					if (rect.Contains(point))
					{
						point.Offset(-rect.X, 0);
						e.Location = point;
						return page;
					}
				}
			}
			return null;
		}

		private PDFPage getPage(int pageNumber)
		{
			return _view.findPage(pageNumber);
		}

		private PDFPage getPage(int pageNumber, PDFDocument document)
		{
			return document.loadPage(pageNumber);
		}

		private void updateSelectionEnd(SelectionEventArgs e)
		{
			// Moves before a start point exists are ignored.
			if (_selectionStart == null)
				return; // not selecting

			PDFPage page = getPage(e);
			if (page == null)
				return;

			// Ignore moves until the mouse has left the selection end
			if (_selectionEnd != null && page.PageNumber == _endPageNumber && isPointInBox(e.Location, _selectionEnd.box))
				return;

			Selection selection = page.getSelection(e.Location);
			// Points that return no selection keep the previous end.
			if (selection != null)
			{
				_selectionEnd = selection;
				_endPageNumber = page.PageNumber;
				_view.draw();
            }
        }

		/// <summary>
		/// Edges count as inside.
		/// </summary>
		private bool isPointInBox(Point point, Box box)
		{
			return point.X >= box.left && point.X <= box.right
				&& point.Y >= box.top && point.Y <= box.bottom;
		}

		/// <summary>
		/// For endpoints on one page, the end comes first if its box lies wholly above the start
		/// box, or lies to its left with its top above the start's bottom. Otherwise the start
		/// comes first.
		/// </summary>
		private Selection normalizedSelectionStart(PDFPage page)
		{
			// Selection pointing towards earlier text,
			// wrapping from left to right and top to bottom only.

			if (_startPageNumber > _endPageNumber)
			{
				// On a backward drag the end sits on the earliest page, so selection there begins
				// at the end point.
				if (page.PageNumber == _endPageNumber)
					return _selectionEnd;
				else
					return page.getSelectionMin();
			}
			else if (_startPageNumber < _endPageNumber)
			{
				if (page.PageNumber == _startPageNumber)
					return _selectionStart;
				else
					return page.getSelectionMin();
			}

			// same page - which is greater
			if (_selectionEnd.box.bottom < _selectionStart.box.top ||
				(_selectionEnd.box.right < _selectionStart.box.left &&
				_selectionEnd.box.top < _selectionStart.box.bottom))
				return _selectionEnd;
			else 
				return _selectionStart;
		}

		/// <summary>
		/// Mirrors normalizedSelectionStart, returning the other endpoint or the page maximum.
		/// </summary>
		private Selection normalizedSelectionEnd(PDFPage page)
		{
			// Selection pointing towards later text,
			// wrapping from left to right and top to bottom only.

			if (_startPageNumber > _endPageNumber)
			{
				// On a backward drag the start page is the last page, so selection there stops at
				// the start point.
				if (page.PageNumber == _startPageNumber)
					return _selectionStart;
				else
					return page.getSelectionMax();
			}
			else if (_startPageNumber < _endPageNumber)
			{
				if (page.PageNumber == _endPageNumber)
					return _selectionEnd;
				else
					return page.getSelectionMax();
			}

			// same page - which is greater
			if (_selectionEnd.box.bottom < _selectionStart.box.top ||
				(_selectionEnd.box.right < _selectionStart.box.left &&
				_selectionEnd.box.top < _selectionStart.box.bottom))
				return _selectionStart;
			else
				return _selectionEnd;
		}

		#endregion // Helper functions
	}
}
