using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AllezaPDFCore;

namespace Alleza.PDFViewer
{
    /// <summary>
    /// The viewer control: shows a PDFDocument's pages on its Canvas through PageBlocks, a block
    /// per canvas picture with its BlockNumber as the picture's tag, and keeps the text selection
    /// drawn over them.
    /// </summary>
    public class PDFView : UserControl
    {
        public PDFView()
        {
            _canvas = new Canvas();
            _canvas.Dock = DockStyle.Fill;
            Controls.Add(_canvas);
            _canvas.Resize += new EventHandler(canvas_Resize);
            _canvas.Scroll += new ScrollEventHandler(canvas_Scroll);
            _canvas.MouseWheel += new MouseEventHandler(canvas_Scroll);
            HighlightColor = SystemColors.Highlight;
            _selection = new TextSelection(this);
        }

        public Canvas Canvas
        {
            get { return _canvas; }
        }

        public PDFDocument Document
        {
            get { return _document; }
        }

        public Color HighlightColor { get; set; }

        /// <summary>
        /// Which pages stand side by side in a block.
        /// </summary>
        public View View
        {
            get { return _view; }
            set
            {
                _view = value;
                reshow();
            }
        }

        public Zoom Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = value;
                reshow();
            }
        }

        /// <summary>
        /// All blocks one under the other in one scroll area, else one block at a time.
        /// </summary>
        public bool Continuous
        {
            get { return _continuous; }
            set
            {
                _continuous = value;
                reshow();
            }
        }

        /// <summary>
        /// The first page of the block in view (from 1; in continuous mode the block at the top of
        /// the visible area); set shows the block holding that page.
        /// </summary>
        public int PageNumber
        {
            get
            {
                int height = pictureHeight();
                if (_continuous && height > 0)
                    return startPage(Math.Min(_canvas.VisibleArea.Top / height, lastBlock()));

                return startPage(blockOf(_pageNumber));
            }
            set
            {
                if (value < 1 || value > _document.PageCount)
                    return;

                _pageNumber = value;
                int height = pictureHeight();
                if (_continuous && height > 0)
                    _canvas.scrollToPosition(new Point(-_canvas.AutoScrollPosition.X, blockOf(value) * height));
                updateBlocks();

                // before a block is drawn the canvas can't place it: it is scrolled to once drawn
                if (_continuous && height == 0)
                    getPageBlock(blockOf(value)).EnsureVisible = true;
            }
        }

        /// <summary>
        /// Closes what was open and shows page 1 of the file; false, after a message, when the
        /// file can't be opened.
        /// </summary>
        public bool open(string fileName)
        {
            close();

            if (!_document.load(fileName))
            {
                ShowInfo.ShowMessage("Cannot open " + fileName);
                return false;
            }

            _loader = new PageLoader(_document);
            PageNumber = 1;
            return true;
        }

        public void close()
        {
            _searchText = null;
            dropBlocks();
            _selection.clearSelection();
            _document.unload();
        }

        /// <summary>
        /// Finds the text from the page in view on, or from the last hit on when the same text is
        /// searched again, page by page round the document once; selects the hit found and
        /// scrolls to it. False, after a message, when no page holds the text.
        /// </summary>
        public bool search(string text, SearchDirection direction)
        {
            bool forward = direction == SearchDirection.SearchForward;
            bool again = text == _searchText;
            int start = again ? _searchPage : PageNumber;
            int count = _document.PageCount;

            // a search again ends on its start page, for the hits before (after) the last one
            for (int i = 0; i < (again ? count + 1 : count); i++)
            {
                int pageNumber = (start - 1 + (forward ? i : count * 2 - i)) % count + 1;
                PDFPage page = findPage(pageNumber);
                bool loadedForSearch = page == null;
                if (loadedForSearch)
                    page = _document.loadPage(pageNumber);

                List<Box> hits = page.search(text) ? page.SearchHits : new List<Box>();
                int index = forward ? 0 : hits.Count - 1;
                if (i == 0 && again)
                    index = _searchHit + (forward ? 1 : -1);

                bool found = index >= 0 && index < hits.Count;
                if (found)
                {
                    _searchText = text;
                    _searchPage = pageNumber;
                    _searchHit = index;
                    _hit = hits[index];
                    PageNumber = pageNumber;
                    getPageBlock(blockOf(pageNumber)).EnsureVisible = true;
                    _selection.select(page, _hit);
                }

                if (loadedForSearch)
                    _document.unloadPage(page, false);
                if (found)
                    return true;
            }

            ShowInfo.ShowMessage("\"" + text + "\" was not found.");
            return false;
        }

        /// <summary>
        /// Draws every loaded block again.
        /// </summary>
        public void draw()
        {
            foreach (PageBlock block in _blocks.Values)
            {
                if (block.IsLoaded)
                    drawBlock(block);
            }
        }

        /// <summary>
        /// The block that a canvas tag stands for, null when none.
        /// </summary>
        public PageBlock getPageBlock(int tag)
        {
            PageBlock block;
            _blocks.TryGetValue(tag, out block);
            return block;
        }

        /// <summary>
        /// The page when a block holds it loaded, else null.
        /// </summary>
        public PDFPage findPage(int pageNumber)
        {
            foreach (PageBlock block in _blocks.Values)
            {
                for (int i = 0; i < block.Columns; i++)
                {
                    PDFPage page = block.getPage(i);
                    if (page != null && page.PageNumber == pageNumber)
                        return page;
                }
            }

            return null;
        }

        void block_Loaded(object sender, EventArgs e)
        {
            drawBlock((PageBlock)sender);
            updateBlocks();
        }

        void canvas_Resize(object sender, EventArgs e)
        {
            if (_zoom == Zoom.FitPage || _zoom == Zoom.FitWidth || _zoom == Zoom.FitContent)
            {
                showContent();
                draw();
            }
            updateBlocks();
        }

        void canvas_Scroll(object sender, EventArgs e)
        {
            updateBlocks();
        }

        /// <summary>
        /// Shows the current page again under changed settings.
        /// </summary>
        void reshow()
        {
            int pageNumber = PageNumber;
            dropBlocks();
            _canvas.Continuous = _continuous;
            PageNumber = pageNumber;
            showContent();
        }

        /// <summary>
        /// Zoom.FitContent: the current block scrolls to its content when it is drawn next.
        /// </summary>
        void showContent()
        {
            PageBlock block = getPageBlock(blockOf(PageNumber));
            if (block != null && _zoom == Zoom.FitContent)
                block.EnsureVisible = true;
        }

        /// <summary>
        /// Loads the blocks that are to be seen and drops the others.
        /// </summary>
        void updateBlocks()
        {
            if (_document.PageCount == 0)
                return;

            int first = blockOf(_pageNumber);
            int last = first;
            int height = pictureHeight();
            if (_continuous && height > 0)
            {
                Rectangle visible = _canvas.VisibleArea;
                first = visible.Top / height;
                last = Math.Min((visible.Bottom - 1) / height, lastBlock());
            }

            foreach (int tag in new List<int>(_blocks.Keys))
            {
                if (tag < first || tag > last)
                    dropBlock(tag);
            }

            for (int tag = first; tag <= last; tag++)
            {
                if (!_blocks.ContainsKey(tag))
                    loadBlock(tag);
            }
        }

        void loadBlock(int tag)
        {
            PageBlock block = new PageBlock();
            block.BlockNumber = tag;
            block.StartPageNumber = startPage(tag);
            // the last block holds only the pages that exist
            block.Columns = Math.Min(startPage(tag + 1), _document.PageCount + 1) - block.StartPageNumber;
            block.Loaded += new EventHandler(block_Loaded);
            _blocks.Add(tag, block);
            block.load(_loader);
        }

        void dropBlock(int tag)
        {
            _blocks[tag].cleanupNoBlock();
            _blocks.Remove(tag);
            // a single block's picture is replaced by the next one
            if (_continuous)
                _canvas.removeBitmap(tag);
        }

        void dropBlocks()
        {
            foreach (int tag in new List<int>(_blocks.Keys))
                dropBlock(tag);

            _canvas.clear();
            _canvas.WindowSize = Size.Empty;
        }

        /// <summary>
        /// The block that holds the page: SinglePage one page a block, Facing 1-2, 3-4, ...,
        /// BookView 1, 2-3, 4-5, ...
        /// </summary>
        int blockOf(int pageNumber)
        {
            switch (_view)
            {
                case View.Facing:
                    return (pageNumber - 1) / 2;
                case View.BookView:
                    return pageNumber / 2;
                default:
                    return pageNumber - 1;
            }
        }

        int startPage(int tag)
        {
            switch (_view)
            {
                case View.Facing:
                    return tag * 2 + 1;
                case View.BookView:
                    return Math.Max(1, tag * 2);
                default:
                    return tag + 1;
            }
        }

        int lastBlock()
        {
            return blockOf(_document.PageCount);
        }

        /// <summary>
        /// The height of a block's picture in continuous mode, 0 before one is drawn.
        /// </summary>
        int pictureHeight()
        {
            return _canvas.WindowSize.Height / Math.Max(1, lastBlock() + 1);
        }

        /// <summary>
        /// The factor on the block's own size (96-dpi pixels) that the zoom mode gives.
        /// </summary>
        float zoomFactor(Size size, PDFPage first)
        {
            Size room = _canvas.clientSize() - new Size(2 * _canvas.BitmapMargin, 2 * _canvas.BitmapMargin);
            switch (_zoom)
            {
                case Zoom.FitPage:
                    return Math.Min((float)room.Width / size.Width, (float)room.Height / size.Height);
                case Zoom.FitWidth:
                    return (float)room.Width / size.Width;
                case Zoom.FitContent:
                    Rectangle content = first.ContentBox;
                    return Math.Min((float)room.Width / content.Width, (float)room.Height / content.Height);
                case Zoom.ActualSize:
                    return 1;
                default:
                    return Percents[_zoom - Zoom.Percent25] / 100f;
            }
        }

        // the zoom of Zoom.Percent25 ... Zoom.Percent400
        static readonly int[] Percents = { 25, 50, 75, 100, 125, 150, 200, 250, 300, 400 };

        /// <summary>
        /// Draws the block's pages side by side into one image and puts it on the canvas.
        /// </summary>
        void drawBlock(PageBlock block)
        {
            List<PDFPage> pages = new List<PDFPage>();
            Size size = Size.Empty;
            for (int i = 0; i < block.Columns; i++)
            {
                PDFPage page = block.getPage(i);
                pages.Add(page);
                size.Width += page.Width;
                size.Height = Math.Max(size.Height, page.Height);
            }
            // pages arrive in the order they were loaded
            pages.Sort((a, b) => a.PageNumber.CompareTo(b.PageNumber));

            float factor = zoomFactor(size, pages[0]);
            List<Rectangle> rects = new List<Rectangle>();
            Size imageSize = Size.Empty;
            foreach (PDFPage page in pages)
            {
                Rectangle rect = new Rectangle(imageSize.Width, 0, Math.Max(1, (int)(page.Width * factor)), Math.Max(1, (int)(page.Height * factor)));
                rects.Add(rect);
                imageSize.Width += rect.Width;
                imageSize.Height = Math.Max(imageSize.Height, rect.Height);
            }

            Bitmap image = new Bitmap(imageSize.Width, imageSize.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(_canvas.BackColor);
                for (int i = 0; i < pages.Count; i++)
                {
                    using (Bitmap bitmap = new Bitmap(rects[i].Width, rects[i].Height))
                    {
                        pages[i].draw(bitmap);
                        _selection.onDrawPage(pages[i], bitmap);
                        graphics.DrawImage(bitmap, rects[i]);
                    }
                    block.setPageRect(pages[i].PageNumber, rects[i]);
                }
            }

            block.Image = image;
            if (_continuous)
            {
                // the widest picture, and room for every block's picture one under the other
                int width = image.Width;
                foreach (PageBlock other in _blocks.Values)
                {
                    if (other.Image != null)
                        width = Math.Max(width, other.Image.Width);
                }
                int margins = 2 * _canvas.BitmapMargin;
                _canvas.WindowSize = new Size(width + margins, (image.Height + margins) * (lastBlock() + 1));
            }
            _canvas.drawBitmap(image, block.BlockNumber);

            if (block.EnsureVisible)
            {
                if (_zoom == Zoom.FitContent)
                {
                    Rectangle content = pages[0].ContentBox;
                    block.EnsureVisibleLocation = new Point((int)(content.X * factor), (int)(content.Y * factor));
                }
                // the search hit, in page points, where its page was drawn
                int hitPage = pages.FindIndex(page => page.PageNumber == _searchPage);
                if (_hit != null && hitPage >= 0)
                {
                    Box box = pages[hitPage].transform(_hit);
                    block.EnsureVisibleLocation = new Point(rects[hitPage].X + (int)box.left, (int)box.top);
                    _hit = null;
                }
                _canvas.ensureVisible(block.BlockNumber, block.EnsureVisibleLocation);
                block.EnsureVisible = false;
            }
        }

        Canvas _canvas;
        TextSelection _selection;
        PDFDocument _document = new PDFDocument();
        PageLoader _loader;
        Dictionary<int, PageBlock> _blocks = new Dictionary<int, PageBlock>();
        int _pageNumber;
        string _searchText;
        int _searchPage;
        int _searchHit;
        // the search hit to scroll to when its block is drawn
        Box _hit;
        View _view;
        Zoom _zoom;
        bool _continuous;
    }
}
