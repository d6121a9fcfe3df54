/*
 * Wraps one native page from a PDFDocument, renders it into bitmaps and answers text, search and
 * selection queries. Sizes are kept in points (72 per inch) and exposed as 96-DPI pixels. draw
 * renders at the scale implied by the bitmap width and caches a copy, so a redraw at the same
 * scale is only a copy; getSelection and transform reuse that last scale. Calls to the native page
 * mostly run under one lock shared by all pages and are skipped after cleanup, returning null,
 * false or nothing. unload disposes either on the caller's thread or on a background worker that
 * then raises Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AllezaPDFCore;
using System.IO;
using System.ComponentModel;

namespace Alleza.PDFViewer
{
    public class PDFPage
    {
        public event EventHandler Unloaded;

        public PDFPage(PDFDocument document)
        {
            _page = new PageWrapper(document.wrapper());
            _worker = new BackgroundWorker();
            _worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        /// <summary>
        /// Converts points to 96-DPI pixels: a 612-point width gives 816.
        /// </summary>
        public int Width
        {
            get { return (int)((_width / 72.0f) * 96.0f); }
        }

        public int Height
        {
            get { return (int)((_height / 72.0f) * 96.0f); }
        }

        public int PageNumber
        {
            get { return _number; }
        }

        /// <summary>
        /// A page of 612 by 792 points formats as "8.5 x 11 in".
        /// </summary>
        public string PageSize
        {
            get
            {
                return string.Format("{0:0.##} x {1:0.##} in", _width / 72.0f, _height / 72.0f);
            }
        }

        /// <summary>
        /// Hit boxes come at scale 1.0, so they are in page points; the result is null once the
        /// page is unloaded.
        /// </summary>
        public List<Box> SearchHits
        {
            get
            {
                lock (_lockObj)
                {
                    if (_disposed)
                        return null;

                    List<Box> hits = new List<Box>();

                    _page.getSearchHits(hits, 1.0f);

                    return hits;
                }
            }
        }

        /// <summary>
        /// Scales the content box by 4/3, the ratio of points to 96-DPI pixels, truncating each
        /// value.
        /// </summary>
        public Rectangle ContentBox
        {
            get
            {
                Box box = _page.getContentBox();
                Rectangle rect = boxToRectangle(box);
                float factor = 4.0f / 3.0f;
                rect.X = (int)(rect.X * factor);
                rect.Y = (int)(rect.Y * factor);
                rect.Width = (int)(rect.Width * factor);
                rect.Height = (int)(rect.Height * factor);
                return rect;
            }
        }

        /// <summary>
        /// Must run before draw or the size getters, because the page dimensions in points are only
        /// read here.
        /// </summary>
        public void load(int pageNumber)
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return;

                _page.load(pageNumber);
                _number = pageNumber;
                _width = _page.Width;
                _height = _page.Height;
            }
        }

        /// <summary>
        /// Scale maps page points to bitmap pixels, so an 816-wide bitmap of a 612-point page gives
        /// 1.333. A new scale renders natively and caches a copy, and the first call always renders
        /// since _scale starts at zero; an equal scale copies the cache into the bitmap instead.
        /// </summary>
        public void draw(Bitmap bitmap)
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return;

                float scale = (float)bitmap.Width / _width;

                if (_scale != scale)
                {
                    _page.draw(bitmap, scale);
                    if (_offscreen != null)
                        _offscreen.Dispose();
                    _offscreen = copyBitmap(bitmap);
                    _scale = scale;
                }
                else
                    drawBitmap(_offscreen, bitmap);
            }
        }

        /// <summary>
        /// Selection boxes are requested at this bitmap's scale and each one is painted with a
        /// translucent fill and an outline; a null endpoint draws nothing.
        /// </summary>
        public void drawSelection(Bitmap bitmap, Selection start, Selection end, Color color)
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return;

                if (start == null || end == null)
                    return;

                float scale = (float)bitmap.Width / _width;

                List<Box> boxes = new List<Box>();
                _page.getSelectionBoxes(start, end, boxes, scale);

                foreach (Box box in boxes)
                    drawSelection(bitmap, boxToRectangle(box), color);
            }
        }

        /// <summary>
        /// The text is converted with StringConversion before the native search; the hits can then
        /// be read from SearchHits.
        /// </summary>
        public bool search(string text)
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return false;

                string localtext = StringConversion.convertUTF8ToLocal(text);
                return _page.searchText(localtext);
            }
        }

        public void save(StreamWriter file)
        {
            // getText reads under the lock and gives null, which writes nothing, once unloaded.
            file.Write(getText());
        }

        public string getText()
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return null;

                return StringConversion.convertStringToUTF(_page.getText());
            }
        }

        /// <summary>
        /// Uses the scale of the last draw, so the location must be in that bitmap's pixels; before
        /// any draw the scale is zero.
        /// </summary>
        public Selection getSelection(Point location)
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return null;

                return _page.getSelection(location, _scale);
            }
        }

        public Selection getSelection(Point location, float scale)
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return null;

                return _page.getSelection(location, scale);
            }
        }

        public Selection getSelectionMin()
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return null;

                return _page.getSelectionMin();
            }
        }

        public Selection getSelectionMax()
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return null;

                return _page.getSelectionMax();
            }
        }

        public string getSelectedText(Selection start, Selection end)
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return null;

                return StringConversion.convertStringToUTF(_page.getSelectedText(start, end));
            }
        }

        /// <summary>
        /// Maps a box in points to pixels of the last drawn bitmap using the cached scale.
        /// </summary>
        public Box transform(Box box)
        {
            Box result = new Box();
            result.left = box.left * _scale;
            result.right = box.right * _scale;
            result.top = box.top * _scale;
            result.bottom = box.bottom * _scale;
            return result;
        }

        /// <summary>
        /// Blocking disposes at once on the caller's thread and raises no Unloaded. Otherwise the
        /// worker disposes in the background and raises Unloaded when done, and a call made while
        /// it is still busy is ignored.
        /// </summary>
        public void unload(PDFDocument document, bool blocking)
        {
            if (blocking)
            {
                cleanup();
            }
            else
            {
                if (!_worker.IsBusy)
                    _worker.RunWorkerAsync();
            }
        }

        public void waitForDispose()
        {
            // do nothing
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            cleanup();
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            raiseUnloaded();
        }

        Bitmap copyBitmap(Bitmap source)
        {
            return new Bitmap(source);
        }

        Bitmap createBitmap(Size size)
        {
            return new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        }

        /// <summary>
        /// Alpha 64 gives a fill about a quarter opaque, with the outline in the full colour.
        /// </summary>
        public void drawSelection(Bitmap bitmap, Rectangle selection, Color color)
        {
            Graphics graphics = Graphics.FromImage(bitmap);
            Pen pen = new Pen(color);
            Brush brush = new SolidBrush(Color.FromArgb(64, color));
            graphics.FillRectangle(brush, selection);
            graphics.DrawRectangle(pen, selection);
            graphics.Dispose();
            pen.Dispose();
            brush.Dispose();
        }

        /// <summary>
        /// Copies the cached render onto the destination's top-left corner at its own size.
        /// </summary>
        void drawBitmap(Bitmap source, Bitmap destination)
        {
            Graphics graphics = Graphics.FromImage(destination);
            graphics.DrawImage(source, new Point(0, 0));
            graphics.Dispose();
        }

        /// <summary>
        /// Each coordinate and size is truncated toward zero.
        /// </summary>
        Rectangle boxToRectangle(Box box)
        {
            return new Rectangle((int)box.left, (int)box.top, (int)(box.right - box.left), (int)(box.bottom - box.top));
        }

        /// <summary>
        /// Repeatable: the flag set under the lock makes a second call, from either unload path,
        /// return at once.
        /// </summary>
        void cleanup()
        {
            lock (_lockObj)
            {
                if (_disposed)
                    return;

                if (_offscreen != null)
                    _offscreen.Dispose();

                _page.Dispose();

                _disposed = true;
            }
        }

        void raiseUnloaded()
        {
            if (Unloaded != null)
                Unloaded(this, new EventArgs());
        }

        /// <summary>
        /// Static, so the locked calls of all pages run one at a time.
        /// </summary>
        static readonly object _lockObj = new object();
        static int _threadCount = 0;

        PageWrapper _page;
        int _number;

        Bitmap _offscreen;

        int _width;
        int _height;
        float _scale;

        bool _disposed;
        BackgroundWorker _worker;
    }
}
