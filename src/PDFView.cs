using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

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
        /// The page in view (from 1); set shows the block holding that page.
        /// </summary>
        public int PageNumber
        {
            get { return startPage(blockOf(_pageNumber)); }
            set
            {
                if (value < 1 || value > _document.PageCount)
                    return;

                _pageNumber = value;
                updateBlocks();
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
            foreach (int tag in new List<int>(_blocks.Keys))
                dropBlock(tag);

            _canvas.clear();
            _selection.clearSelection();
            _document.unload();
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
        }

        /// <summary>
        /// Loads the blocks that are to be seen and drops the others.
        /// </summary>
        void updateBlocks()
        {
            int first = blockOf(_pageNumber);
            int last = first;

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
        }

        // View.SinglePage: block n holds page n + 1
        int blockOf(int pageNumber)
        {
            return pageNumber - 1;
        }

        int startPage(int tag)
        {
            return tag + 1;
        }

        /// <summary>
        /// Zoom.FitPage: the factor on the block's own size (96-dpi pixels) that fits the canvas.
        /// </summary>
        float zoomFactor(Size size)
        {
            Size room = _canvas.clientSize() - new Size(2 * _canvas.BitmapMargin, 2 * _canvas.BitmapMargin);
            return Math.Min((float)room.Width / size.Width, (float)room.Height / size.Height);
        }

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

            float factor = zoomFactor(size);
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
            _canvas.drawBitmap(image, block.BlockNumber);

            if (block.EnsureVisible)
            {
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
    }
}
