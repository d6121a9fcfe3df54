// Part of the stand-in for the native AllezaPDFCore (see README): one page of a DocumentWrapper.
// load reads the page's size and letters through PdfPig once; every other member works on that
// copy. draw is a plain stand-in for the native renderer: white paper with each letter's text in
// a sans-serif font at its place, no images, paths or embedded fonts.
// Strings cross this class as the native core passed them: UTF-8 bytes read in Encoding.Default.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using UglyToad.PdfPig.Content;

namespace AllezaPDFCore
{
    public class PageWrapper : IDisposable
    {
        public PageWrapper(DocumentWrapper document)
        {
            _document = document;
        }

        /// <summary>
        /// Width in points.
        /// </summary>
        public int Width { get; private set; }

        /// <summary>
        /// Height in points.
        /// </summary>
        public int Height { get; private set; }

        /// <summary>
        /// Reads page pageNumber (from 1); a closed document leaves the page empty.
        /// </summary>
        public void load(int pageNumber)
        {
            lock (_document)
            {
                if (_document.Document == null)
                    return;

                Page page = _document.Document.GetPage(pageNumber);
                Width = (int)page.Width;
                Height = (int)page.Height;

                foreach (Letter letter in page.Letters)
                {
                    Glyph glyph = new Glyph();
                    glyph.Text = letter.Value;
                    glyph.Size = (float)letter.PointSize;
                    // The box runs along the baseline from the letter's start to its end and is
                    // one point size high around the line, top-down from the page's top.
                    glyph.Baseline = (float)(page.Height - letter.StartBaseLine.Y);
                    glyph.Left = (float)Math.Min(letter.StartBaseLine.X, letter.EndBaseLine.X);
                    glyph.Right = (float)Math.Max(letter.StartBaseLine.X, letter.EndBaseLine.X);
                    glyph.Top = glyph.Baseline - glyph.Size * 0.75f;
                    glyph.Bottom = glyph.Baseline + glyph.Size * 0.25f;
                    _letters.Add(glyph);

                    foreach (char c in glyph.Text)
                    {
                        _chars.Append(c);
                        _charLetters.Add(_letters.Count - 1);
                    }
                }
            }
        }

        public void draw(Bitmap bitmap, float scale)
        {
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                Font font = null;

                foreach (Glyph glyph in _letters)
                {
                    float size = glyph.Size * scale;
                    if (string.IsNullOrWhiteSpace(glyph.Text) || size <= 0)
                        continue;

                    if (font == null || font.Size != size)
                    {
                        if (font != null)
                            font.Dispose();
                        font = new Font(FontFamily.GenericSansSerif, size, GraphicsUnit.Pixel);
                    }

                    // DrawString takes the top of the line; the baseline is the font's ascent
                    // below it.
                    FontFamily family = font.FontFamily;
                    float ascent = size * family.GetCellAscent(font.Style) / family.GetEmHeight(font.Style);
                    graphics.DrawString(glyph.Text, font, Brushes.Black, glyph.Left * scale,
                        glyph.Baseline * scale - ascent, StringFormat.GenericTypographic);
                }

                if (font != null)
                    font.Dispose();
            }
        }

        public string getText()
        {
            if (_letters.Count == 0)
                return "";

            return toLocal(text(0, _letters.Count - 1) + Environment.NewLine);
        }

        /// <summary>
        /// Finds every case-insensitive occurrence of the text and keeps them for getSearchHits.
        /// </summary>
        public bool searchText(string text)
        {
            _hits.Clear();
            string find = fromLocal(text);
            if (find.Length == 0)
                return false;

            string chars = _chars.ToString();
            int at = chars.IndexOf(find, StringComparison.OrdinalIgnoreCase);
            while (at >= 0)
            {
                _hits.Add(new int[] { _charLetters[at], _charLetters[at + find.Length - 1] });
                at = chars.IndexOf(find, at + find.Length, StringComparison.OrdinalIgnoreCase);
            }

            return _hits.Count > 0;
        }

        public void getSearchHits(List<Box> hits, float scale)
        {
            foreach (int[] hit in _hits)
                hits.Add(span(hit[0], hit[1], scale));
        }

        /// <summary>
        /// The union of all letter boxes in points; the whole page where there is no text.
        /// </summary>
        public Box getContentBox()
        {
            if (_letters.Count == 0)
                return new Box { right = Width, bottom = Height };

            return span(0, _letters.Count - 1, 1.0f);
        }

        public Selection getSelection(Point point, float scale)
        {
            for (int i = 0; i < _letters.Count; i++)
            {
                Box box = letterBox(i, scale);
                if (point.X >= box.left && point.X < box.right && point.Y >= box.top && point.Y < box.bottom)
                    return new Selection(box, i);
            }

            return null;
        }

        public Selection getSelectionMin()
        {
            return _letters.Count == 0 ? null : new Selection(letterBox(0, 1.0f), 0);
        }

        public Selection getSelectionMax()
        {
            int last = _letters.Count - 1;
            return last < 0 ? null : new Selection(letterBox(last, 1.0f), last);
        }

        /// <summary>
        /// One box a line over the letters from the earlier end to the later, both included.
        /// </summary>
        public void getSelectionBoxes(Selection start, Selection end, List<Box> boxes, float scale)
        {
            int first = Math.Min(start.index, end.index);
            int last = Math.Max(start.index, end.index);
            Box line = letterBox(first, scale);

            for (int i = first + 1; i <= last; i++)
            {
                if (newLine(i))
                {
                    boxes.Add(line);
                    line = letterBox(i, scale);
                }
                else
                    line = union(line, letterBox(i, scale));
            }

            boxes.Add(line);
        }

        public string getSelectedText(Selection start, Selection end)
        {
            if (start == null || end == null)
                return "";

            return toLocal(text(Math.Min(start.index, end.index), Math.Max(start.index, end.index)));
        }

        public void Dispose()
        {
            _letters.Clear();
            _hits.Clear();
        }

        string text(int first, int last)
        {
            StringBuilder text = new StringBuilder();
            for (int i = first; i <= last; i++)
            {
                if (i > first && newLine(i))
                    text.Append(Environment.NewLine);
                text.Append(_letters[i].Text);
            }
            return text.ToString();
        }

        /// <summary>
        /// True where letter i's baseline is on another line than the letter before it.
        /// </summary>
        bool newLine(int i)
        {
            return Math.Abs(_letters[i].Baseline - _letters[i - 1].Baseline) > _letters[i - 1].Size / 2;
        }

        Box letterBox(int i, float scale)
        {
            Glyph glyph = _letters[i];
            return new Box { left = glyph.Left * scale, top = glyph.Top * scale, right = glyph.Right * scale, bottom = glyph.Bottom * scale };
        }

        /// <summary>
        /// The union of the boxes of letters first to last.
        /// </summary>
        Box span(int first, int last, float scale)
        {
            Box box = letterBox(first, scale);
            for (int i = first + 1; i <= last; i++)
                box = union(box, letterBox(i, scale));
            return box;
        }

        static Box union(Box a, Box b)
        {
            return new Box { left = Math.Min(a.left, b.left), top = Math.Min(a.top, b.top), right = Math.Max(a.right, b.right), bottom = Math.Max(a.bottom, b.bottom) };
        }

        static string toLocal(string text)
        {
            return Encoding.Default.GetString(Encoding.UTF8.GetBytes(text));
        }

        static string fromLocal(string text)
        {
            return Encoding.UTF8.GetString(Encoding.Default.GetBytes(text));
        }

        class Glyph
        {
            public string Text;
            public float Size;
            public float Baseline;
            public float Left;
            public float Right;
            public float Top;
            public float Bottom;
        }

        DocumentWrapper _document;
        List<Glyph> _letters = new List<Glyph>();
        // the page's letters' text run together, and the letter each char belongs to
        StringBuilder _chars = new StringBuilder();
        List<int> _charLetters = new List<int>();
        // first and last letter of each search hit
        List<int[]> _hits = new List<int[]>();
    }
}
