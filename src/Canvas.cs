/*
 * Hosts rendered page bitmaps as PictureBox children of a scrolling panel and turns left-button
 * drags on them into selection events. Each box carries an int Tag naming its page, and every
 * lookup scans Controls for that tag. In single-page mode one box is reused and centered; in
 * continuous mode each page gets its own box, stacked at tag times its height, with the scroll
 * area sized from WindowSize. Positions move between client and content coordinates by removing
 * AutoScrollPosition, and ContentArea is recomputed after each add, change or removal. The canvas
 * owns the bitmaps handed to it and disposes them on replacement or removal.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Alleza.PDFViewer
{
    public class Canvas : Panel
    {
        /// <summary>
        /// Blank border in pixels on every side of each bitmap; an 816x1056 bitmap gets an 820x1060
        /// box, and mouse points are shifted back by this amount.
        /// </summary>
        const int PictureMargin = 2;

        /// <summary>
        /// Selection events carry the point in bitmap pixels and the page tag, and are raised only
        /// for the left button.
        /// </summary>
        public event EventHandler<SelectionEventArgs> SelectionStarted;
        public event EventHandler<SelectionEventArgs> SelectionUpdated;
        public event EventHandler<SelectionEventArgs> SelectionFinished;
        /// <summary>
        /// Raised from any page's context menu, with nothing saying which page was right-clicked.
        /// </summary>
        public event EventHandler CopySelectionClicked;
        public event EventHandler SelectAllClicked;

        public Canvas()
        {
            BackColor = Color.DimGray;
            AutoScroll = true;
            Resize += new EventHandler(Canvas_Resize);
            Layout += new LayoutEventHandler(Canvas_Layout);
            MouseWheel += new MouseEventHandler(Canvas_MouseWheel);
        }

        /// <summary>
        /// Switching on sizes the scroll area to WindowSize and moves the first box into its
        /// stacked slot before scrolling to it; switching off drops the minimum scroll size, so the
        /// panel scrolls only for the single box.
        /// </summary>
        public bool Continuous
        {
            get { return _continuous; }
            set
            {
                _continuous = value;

                if (_continuous)
                {
                    AutoScrollMinSize = WindowSize;

                    PictureBox picture = firstPictureBox();
                    if (picture != null)
                    {
                        // AutoScrollPosition.Y is zero or negative, so adding the slot offset
                        // gives a client coordinate: tag 3, height 1060, scrolled to -500 gives
                        // Top 2680, which is content 3180. The slot assumes every page is as tall
                        // as this box.
                        picture.Top = AutoScrollPosition.Y + (int)picture.Tag * picture.Height;
                        ScrollControlIntoView(picture);
                    }

                    updateFilledArea();
                }
                else
                {
                    AutoScrollMinSize = new Size(0, 0);
                }
            }
        }

        /// <summary>
        /// Total size of the stacked document; it drives scrolling only while Continuous is on, and
        /// it is reapplied when that mode is turned on.
        /// </summary>
        public Size WindowSize
        {
            get { return _windowSize; }
            set
            {
                _windowSize = value;

                if (Continuous)
                    AutoScrollMinSize = _windowSize;
            }
        }

        /// <summary>
        /// Client rectangle in content coordinates: scrolled to (0,-1200) with an 800x600 client it
        /// gives (0,1200,800,600).
        /// </summary>
        public Rectangle VisibleArea
        {
            get
            {
                Rectangle visible = ClientRectangle;
                visible.Offset(-AutoScrollPosition.X, -AutoScrollPosition.Y);
                return visible;
            }
        }

        /// <summary>
        /// Union of all box areas in content coordinates, or empty when there are no boxes;
        /// updateFilledArea keeps it current.
        /// </summary>
        public Rectangle ContentArea
        {
            get { return _contentArea; }
        }

        public int BitmapMargin
        {
            get { return PictureMargin; }
        }

        /// <summary>
        /// Client size as if the vertical scrollbar were shown: when it is hidden its width is
        /// subtracted, so a layout sized from this does not change when the scrollbar appears.
        /// </summary>
        public Size clientSize()
        {
            Size size = Size.Empty;
            
            if (VerticalScroll.Visible)
            {
                size.Width = ClientSize.Width;
            }
            else
            {
                size.Width = ClientSize.Width - SystemInformation.VerticalScrollBarWidth;
            }

            size.Height = ClientSize.Height;

            return size;
        }

        /// <summary>
        /// In single-page mode the first box is reused, retagged and resized, and its old image is
        /// disposed, so a caller must not keep using a bitmap it has replaced; continuous mode goes
        /// through drawBitmapContinuous.
        /// </summary>
        public void drawBitmap(Bitmap bitmap, int tag)
        {
            if (Continuous)
                drawBitmapContinuous(bitmap, tag);
            else
            {
                PictureBox picture = firstPictureBox();

                if (picture == null)
                {
                    picture = createPictureBox(bitmap, tag);
                }
                else
                {
                    // delete existing bitmap
                    if (picture.Image != null)
                        picture.Image.Dispose();

                    picture.Image = bitmap;
                    picture.Tag = tag;
                    setPictureSize(picture, bitmap.Width, bitmap.Height);
                }

                picture.Refresh();
                updateFilledArea();
            }
        }

        /// <summary>
        /// Returns the image the canvas still owns; it is disposed when it is replaced or removed.
        /// </summary>
        public Bitmap findBitmap(int tag)
        {
            PictureBox picture = findPictureBox(tag);

            if (picture == null)
                return null;

            return (Bitmap)picture.Image;
        }

        public bool isBitmapVisible(int tag)
        {
            PictureBox picture = findPictureBox(tag);

            if (picture == null)
                return false;

            // Both rectangles are in content coordinates, so any overlap, even a single pixel,
            // counts as visible.
            if (!Rectangle.Intersect(VisibleArea, getPictureBoxArea(picture)).IsEmpty)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Detaches the box before disposing its image, handlers, menu and the box itself, then
        /// recomputes ContentArea; an unknown tag does nothing.
        /// </summary>
        public void removeBitmap(int tag)
        {
            PictureBox picture = findPictureBox(tag);

            if (picture != null)
            {
                Controls.Remove(picture);

                if (picture.Image != null)
                {
                    picture.Image.Dispose();
                    picture.Image = null;
                }

                unsubscribeEvents(picture);
                picture.ContextMenu.Dispose();
                picture.Dispose();
                updateFilledArea();
            }
        }

        public bool hasBitmap(int tag)
        {
            return findPictureBox(tag) != null;
        }

        public void clear()
        {
            // Every child control is cast to PictureBox; adding any other control type here would
            // throw. They are copied out first, because a disposed control leaves Controls.
            PictureBox[] pictures = new PictureBox[Controls.Count];
            Controls.CopyTo(pictures, 0);
            foreach (PictureBox picture in pictures)
            {
                if (picture.Image != null)
                {
                    picture.Image.Dispose();
                    picture.Image = null;
                }

                unsubscribeEvents(picture);
                picture.ContextMenu.Dispose();
                picture.Dispose();
            }

            Controls.Clear();
            updateFilledArea();
        }

        /// <summary>
        /// Acts only in continuous mode; it makes the page's top-left corner, in content
        /// coordinates, the scroll position.
        /// </summary>
        public void ensureVisible(int tag)
        {
            if (!Continuous)
                return;

            PictureBox picture = findPictureBox(tag);

            if (picture == null)
                return;

            AutoScrollPosition = getPictureBoxArea(picture).Location;
        }

        /// <summary>
        /// Location.Y is an offset inside the page and is added to the page top, while X is used as
        /// an absolute horizontal position: (10,200) on a page at 3180 scrolls to (10,3380). Unlike
        /// the one-argument overload, this path runs in either mode.
        /// </summary>
        public void ensureVisible(int tag, Point location)
        {
            // if location not set default to top
            if (location.IsEmpty)
            {
                ensureVisible(tag);
                return;
            }

            PictureBox picture = findPictureBox(tag);

            if (picture == null)
                return;

            location.Y = getPictureBoxArea(picture).Location.Y + location.Y;
            AutoScrollPosition = location;
        }

        /// <summary>
        /// Point.Empty is returned for an unknown tag, which looks the same as a page at the
        /// content origin.
        /// </summary>
        public Point getBitmapPosition(int tag)
        {
            PictureBox picture = findPictureBox(tag);

            if (picture == null)
                return Point.Empty;

            return getPictureBoxArea(picture).Location;
        }

        /// <summary>
        /// Takes positive content coordinates; WinForms reports the position back negated through
        /// AutoScrollPosition.
        /// </summary>
        public void scrollToPosition(Point position)
        {
            AutoScrollPosition = position;
        }

        public void centerBitmap(int tag)
        {
            PictureBox picture = findPictureBox(tag);

            if (picture != null)
                centerPictureBox(picture);
        }

        public bool isLocationVisible(Point location)
        {
            return VisibleArea.Contains(location);
        }

        void Canvas_MouseWheel(object sender, EventArgs e)
        {
        }

        void Canvas_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Re-centers every box whenever the panel lays out its children; the vertical part applies
        /// only in single-page mode.
        /// </summary>
        void Canvas_Layout(object sender, LayoutEventArgs e)
        {
            // do not use pictures' Anchor setting - design issue with .NET 2
            foreach (PictureBox picture in Controls)
                centerPictureBox(picture);
        }

        void Canvas_Scroll(object sender, ScrollEventArgs e)
        {   
            if (e.ScrollOrientation != ScrollOrientation.VerticalScroll)
                return;
        }

        /// <summary>
        /// The flag is set for any button, but only the left button produces args. Clearing Capture
        /// stops this box from holding the mouse, so later move and up events go to the control
        /// under the cursor.
        /// </summary>
        void picture_MouseDown(object sender, MouseEventArgs e)
        {
            _mousePressed = true;
            SelectionEventArgs args = getSelectionEventArgs((PictureBox)sender, e);

            if (args != null && SelectionStarted != null)
                SelectionStarted(this, args);

            PictureBox picture = (PictureBox)sender;
            picture.Capture = false;
        }

        /// <summary>
        /// Tracking ends as soon as a move arrives without the left button held, so a release
        /// missed elsewhere cannot leave a stale drag.
        /// </summary>
        void picture_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_mousePressed)
                return;

            if (e.Button != MouseButtons.Left)
            {
                // no LMB down -> forget it...
                _mousePressed = false;
                return;
            }

            SelectionEventArgs args = getSelectionEventArgs((PictureBox)sender, e);

            if (args != null && SelectionUpdated != null)
                SelectionUpdated(this, args);
        }

        /// <summary>
        /// MouseUp reports the released button, so a left release finishes the selection; the flag
        /// is cleared for any button.
        /// </summary>
        void picture_MouseUp(object sender, MouseEventArgs e)
        {
            if (!_mousePressed)
                return;

            SelectionEventArgs args = getSelectionEventArgs((PictureBox)sender, e);

            if (args != null && SelectionFinished != null)
                SelectionFinished(this, args);

            _mousePressed = false;
        }

        void selAllItem_Click(object sender, EventArgs e)
        {
            raiseSelectAllClicked();
        }

        void copyItem_Click(object sender, EventArgs e)
        {
            raiseCopySelectionClicked();
        }

        /// <summary>
        /// Reuses the box already holding this tag or creates one, then puts it at slot tag times
        /// its own height, offset by the scroll position to get client coordinates.
        /// </summary>
        void drawBitmapContinuous(Bitmap bitmap, int tag)
        {
            PictureBox picture = findPictureBox(tag);

            if (picture != null)
            {
                // delete existing bitmap
                if (picture.Image != null)
                    picture.Image.Dispose();

                picture.Image = bitmap;
                setPictureSize(picture, bitmap.Width, bitmap.Height);
            }
            else
            {
                picture = createPictureBox(bitmap, tag);
            }

            picture.Top = AutoScrollPosition.Y + tag * picture.Height;

            picture.Refresh();
            updateFilledArea();
        }

        /// <summary>
        /// The box is the bitmap size plus the margin on each side and centers the image, so the
        /// bitmap sits PictureMargin pixels in. Tag must be an int, because every lookup unboxes it
        /// with an int cast.
        /// </summary>
        PictureBox createPictureBox(Bitmap bitmap, int tag)
        {
            PictureBox picture = new PictureBox();

            // adjust for margin
            setPictureSize(picture, bitmap.Width, bitmap.Height);

            picture.Image = bitmap;
            picture.SizeMode = PictureBoxSizeMode.CenterImage;
            picture.Tag = tag;
            picture.Parent = this;
            Controls.Add(picture);

            subscribeEvents(picture);
            addContextMenu(picture);

            return picture;
        }

        void subscribeEvents(PictureBox picture)
        {
            picture.MouseDown += new MouseEventHandler(picture_MouseDown);
            picture.MouseMove += new MouseEventHandler(picture_MouseMove);
            picture.MouseUp += new MouseEventHandler(picture_MouseUp);
        }

        /// <summary>
        /// Removing newly built delegates works because delegates to the same instance method
        /// compare equal.
        /// </summary>
        void unsubscribeEvents(PictureBox picture)
        {
            picture.MouseDown -= new MouseEventHandler(picture_MouseDown);
            picture.MouseMove -= new MouseEventHandler(picture_MouseMove);
            picture.MouseUp -= new MouseEventHandler(picture_MouseUp);
        }

        void setPictureSize(PictureBox picture, int width, int height)
        {
            // avoid unnecessary changes
            if (picture.Width == width + PictureMargin * 2 && picture.Height == height + PictureMargin * 2)
                return;

            picture.Width = width + PictureMargin * 2;
            picture.Height = height + PictureMargin * 2;
        }

        /// <summary>
        /// In single-page mode this is the only box; with no children it returns null.
        /// </summary>
        PictureBox firstPictureBox()
        {
            if (Controls.Count == 0)
                return null;

            return (PictureBox)Controls[0];
        }

        /// <summary>
        /// Linear scan that returns the first box with the tag; every child must be a PictureBox
        /// with an int Tag, or the casts throw.
        /// </summary>
        PictureBox findPictureBox(int tag)
        {
            foreach (PictureBox picture in Controls)
            {
                if ((int)picture.Tag == tag)
                    return picture;
            }

            return null;
        }

        Rectangle getPictureBoxArea(PictureBox picture)
        {
            Rectangle rect = picture.Bounds;
            // Removes the scroll offset, so the area is in content coordinates.
            rect.Offset(-AutoScrollPosition.X, -AutoScrollPosition.Y);
            return rect;
        }

        /// <summary>
        /// A box narrower than the client is centered, so 820 wide in a 1000 client gives Left 90;
        /// a wider one is pinned to the content's left edge through the scroll offset. Continuous
        /// mode keeps the Top set by drawBitmapContinuous.
        /// </summary>
        void centerPictureBox(PictureBox picture)
        {
            Size size = ClientSize;

            // layout documents horizontally inside canvas
            if (picture.Width < size.Width)
                picture.Left = (size.Width - picture.Width) / 2;
            else
                picture.Left = AutoScrollPosition.X;


            if (!Continuous)
            {
                // layout documents vertically inside canvas
                if (picture.Height < size.Height)
                    picture.Top = (size.Height - picture.Height) / 2;
                else
                    picture.Top = AutoScrollPosition.Y;
            }
        }

        void checkLayout()
        {
        }

        /// <summary>
        /// Starts from the first box's area instead of joining it with Rectangle.Empty, which would
        /// stretch the result out to the content origin.
        /// </summary>
        void updateFilledArea()
        {
            _contentArea = Rectangle.Empty;

            foreach (PictureBox picture in Controls)
            {
                if (_contentArea.IsEmpty)
                    _contentArea = getPictureBoxArea(picture);
                else
                    _contentArea = Rectangle.Union(_contentArea, getPictureBoxArea(picture));
            }
        }

        void raiseCopySelectionClicked()
        {
            if (CopySelectionClicked != null)
                CopySelectionClicked(this, new EventArgs());
        }

        void raiseSelectAllClicked()
        {
            if (SelectAllClicked != null)
                SelectAllClicked(this, new EventArgs());
        }

        /// <summary>
        /// Only the left button yields args; the margin is subtracted so the point is in bitmap
        /// pixels, and (2,2) in the box becomes (0,0).
        /// </summary>
        SelectionEventArgs getSelectionEventArgs(PictureBox picture, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Point location = e.Location;
                location.Offset(-BitmapMargin, -BitmapMargin);
                return new SelectionEventArgs(location, (int)picture.Tag);
            }

            return null;
        }

        /// <summary>
        /// Both items route to canvas-wide events, so their handlers receive no page tag.
        /// </summary>
        void addContextMenu(PictureBox picture)
        {
            picture.ContextMenu = new ContextMenu();
            MenuItem copyItem = new MenuItem("Copy Selection");
            MenuItem selAllItem = new MenuItem("Select All");

            // connect the click event to a function
            copyItem.Click += new EventHandler(copyItem_Click);
            selAllItem.Click += new EventHandler(selAllItem_Click);
            
            // add menu items to context menu
            picture.ContextMenu.MenuItems.Add(copyItem);
            picture.ContextMenu.MenuItems.Add(selAllItem);
        }

        bool _continuous;
        Size _windowSize;
        Rectangle _contentArea = new Rectangle();

        // helper for MouseMove event
        bool _mousePressed;
    }

    /// <summary>
    /// Carries a selection point in bitmap pixels, margin already removed, and the tag of the page
    /// box it came from.
    /// </summary>
    public class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs(Point location, int tag)
        {
            Location = location;
            Tag = tag;
        }

        public Point Location { get; set; }
        public int Tag { get; set; }
    }
}
