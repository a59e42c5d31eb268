/*
 * Shows one image in a resizable window and lets the user zoom with the wheel, drag to pan, rotate
 * and save it. ShowPicture picks the source. Text with a given prefix is decoded inline. Otherwise
 * the last path segment of the source names a file in the cache directory, which is loaded if
 * present or else fetched by ImageLoader.DownloadImage on a thread-pool thread. The loader
 * marshals back with Control.BeginInvoke before it sets currentImage. ShowCurrentImage then fits
 * or centers the picture box, and wheel zoom reads anchor fields that SetZoomAnchor fills just
 * before ZoomPicture runs. Closing a visible window hides it instead of destroying it, so the
 * lazily created Instance can be shown again.
 */
namespace WCClient.Forms
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;
    using WCClient.Code;
    using WCClient.Code.Common;

    /// <summary>
    /// Viewer form; the large set of small static helpers below each wrap a single framework
    /// property or call.
    /// </summary>
    public class frmPictureViewer : Form
    {
        /// <summary>
        /// Backing field for Instance, filled on the first read and kept afterwards because closing
        /// only hides the form.
        /// </summary>
        private static frmPictureViewer instance = null;

        /// <summary>
        /// Image last loaded from any source. While it is null, the context menu, save, rotate and
        /// wheel zoom all return without acting.
        /// </summary>
        private Image currentImage;
        /// <summary>
        /// Rotation state that OnRotateClick advances and applies to currentImage.
        /// </summary>
        private ImageRotate imageRotate;
        private Rectangle imageBounds;
        /// <summary>
        /// Added to the cursor position in GetCursorClientPoint; the shown code sets it only to
        /// Point.Empty.
        /// </summary>
        private Point originOffset;
        /// <summary>
        /// Picture-box-relative point where the mouse went down, used as the reference for
        /// dragging.
        /// </summary>
        private Point mouseDownLocation;
        private int dragOffsetX;
        private int dragOffsetY;
        /// <summary>
        /// Cursor position as a fraction of the picture box size at anchor time, e.g. 0.25 means a
        /// quarter of the way across; ZoomPicture places that same fraction of the resized box
        /// under zoomOrigin.
        /// </summary>
        private double zoomRatioX;
        private double zoomRatioY;
        /// <summary>
        /// Width divided by height of the displayed image, so ZoomPicture can derive the new height
        /// from the new width.
        /// </summary>
        private double aspectRatio;
        /// <summary>
        /// Shared by SetZoomAnchor and the drag handler; each overwrites it before use.
        /// </summary>
        private Point pictureLocation;
        /// <summary>
        /// Form-relative cursor point that the zoomed box is positioned around.
        /// </summary>
        private Point zoomOrigin;
        private IContainer components;
        private ContextMenuStrip contextMenu;
        private ToolStripMenuItem saveAsMenuItem;
        private ToolStripMenuItem rotateMenuItem;
        private ToolStripSeparator menuSeparator;
        private ToolStripMenuItem extraMenuItem;
        private PictureBox pictureBox;

        /// <summary>
        /// Lazily created shared viewer; callers reuse one window rather than opening a new one per
        /// picture.
        /// </summary>
        public static frmPictureViewer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new frmPictureViewer();
                }
                return instance;
            }
        }

        /// <summary>
        /// InitializeComponent must run before the wheel handler is attached, because it creates
        /// pictureBox.
        /// </summary>
        public frmPictureViewer()
        {
            this.currentImage = null;
            this.imageRotate = new ImageRotate();
            this.imageBounds = Rectangle.Empty;
            this.originOffset = Point.Empty;
            this.dragOffsetX = 0;
            this.dragOffsetY = 0;
            this.pictureLocation = Point.Empty;
            this.zoomOrigin = Point.Empty;
            this.components = null;
            SetFormIcon(this, GetIconResource());
            this.InitializeComponent();
            // Starts hidden; ShowPicture and ShowLocalPicture make it visible when there is
            // something to show.
            HideControl(this);
            // MouseWheel is wired here rather than with the other picture box events in
            // InitializeComponent.
            AddMouseWheelHandler(this.pictureBox, new MouseEventHandler(this.OnPictureBoxMouseWheel));
        }

        /// <summary>
        /// Loads the image named by src and shows the window at once. Inline and cached images are
        /// displayed synchronously, while a missing cache file triggers a background download that
        /// updates the form later.
        /// </summary>
        public void ShowPicture(string src)
        {
            // The request carries the form along with the source so the background loader can
            // marshal its results back to this window.
            ViewRequest request = new ViewRequest();
            request.owner = this;
            request.src = src;
            try
            {
                ImageLoader loader = new ImageLoader();
                loader.request = request;
                SetText(this, GetLoadingText());
                SetVisible(this, true);
                BringControlToFront(this);
                // A source with this prefix carries the image data itself, so no file or download
                // is involved.
                if (StartsWithText(loader.request.src, GetString(33534)))
                {
                    this.currentImage = (Image)LoadImageFromBase64(loader.request.src);
                    this.ShowCurrentImage();
                    return;
                }
                // The cache file name is the text after the last '/', e.g. "a/b/c.png" gives
                // "c.png". With no '/', LastIndexOf returns -1 and the whole string is used. Two
                // sources that share a last segment share one cache file.
                string fileName = (string)SubstringFrom(loader.request.src, LastIndexOfChar(loader.request.src, '/') + 1);
                SetText(this, GetLoadingText());
                string cacheDir = (string)GetCacheImageDir();
                // The cache directory is created on demand so the download has somewhere to write.
                if (!DirectoryExists(cacheDir))
                {
                    CreateDirectory(cacheDir);
                }
                loader.imgfile = (string)CombinePath(cacheDir, fileName);
                // A cached copy is reused, so the same name is not downloaded again.
                if (FileExists(loader.imgfile))
                {
                    this.currentImage = (Image)LoadImageFile(loader.imgfile);
                    this.ShowCurrentImage();
                    return;
                }
                SetText(this, GetNotFoundText());
                // Action.BeginInvoke runs DownloadImage on a thread-pool thread and returns at
                // once; the title stays at the not-found text until the loader reports back.
                BeginInvokeAction(new Action(loader.DownloadImage), null, null);
            }
            catch (Exception exception)
            {
                SetText(this, GetErrorText());
                LogMessage(ConcatStrings(GetString(33580), exception.ToString()));
            }
        }

        /// <summary>
        /// Shows an image from a given path without touching the cache. If the file does not exist,
        /// the window appears with the loading title and the previous picture is left in place.
        /// </summary>
        public void ShowLocalPicture(string imgfile)
        {
            try
            {
                SetText(this, GetLoadingText());
                SetVisible(this, true);
                BringControlToFront(this);
                if (FileExists(imgfile))
                {
                    this.currentImage = (Image)LoadImageFile(imgfile);
                    this.ShowCurrentImage();
                }
            }
            catch (Exception exception)
            {
                SetText(this, GetErrorText());
                LogMessage(ConcatStrings(GetString(33642), exception.ToString()));
            }
        }

        /// <summary>
        /// Uses the form's outer Width and Height. An image larger than the form in either
        /// dimension is scaled down by FitImageToForm. A smaller one is shown at natural size and
        /// centered: form 600x500 with image 200x100 gives location (300-100, 250-50) = (200, 200).
        /// </summary>
        private void ShowCurrentImage()
        {
            // Nothing to lay out before the first image is loaded.
            if (this.currentImage == null)
            {
                return;
            }
            bool fits = GetImageWidth(this.currentImage) <= GetControlWidth(this)
                && GetImageHeight(this.currentImage) <= GetControlHeight(this);
            if (!fits)
            {
                this.FitImageToForm(this.currentImage);
                SetPictureImage(this.pictureBox, this.currentImage);
                return;
            }
            Point point = new Point();
            point.X = (GetControlWidth(this) / 2) - (GetImageWidth(this.currentImage) / 2);
            point.Y = (GetControlHeight(this) / 2) - (GetImageHeight(this.currentImage) / 2);
            SetPictureImage(this.pictureBox, this.currentImage);
            SetBounds(this.pictureBox, new Rectangle(point, GetImageSize(GetPictureImage(this.pictureBox))));
        }

        /// <summary>
        /// Refits whatever image the picture box currently holds, which may differ from
        /// currentImage after OnFormClosing cleared the box.
        /// </summary>
        private void FitPictureBoxImage()
        {
            if (GetPictureImage(this.pictureBox) == null)
            {
                return;
            }
            this.FitImageToForm((Image)GetPictureImage(this.pictureBox));
        }

        /// <summary>
        /// Sizes and positions only the picture box. The Zoom size mode set in InitializeComponent
        /// scales the image to it. The dimension with the larger image-to-form ratio is matched to
        /// the form and the other is scaled and centered. Example: image 1200x600 in a 600x500 form
        /// gives ratios 2.0 and 1.2, so the box is 600x300 at (0, 100).
        /// </summary>
        private void FitImageToForm(Image image)
        {
            double widthRatio = GetImageWidth(image) / (1.0 * GetControlWidth(this));
            double heightRatio = GetImageHeight(image) / (1.0 * GetControlHeight(this));
            int width;
            int height;
            if (widthRatio > heightRatio)
            {
                width = GetControlWidth(this);
                height = (int)(GetImageHeight(image) / widthRatio);
                SetLocation(this.pictureBox, new Point(0, (GetControlHeight(this) - height) / 2));
            }
            else
            {
                height = GetControlHeight(this);
                width = (int)(GetImageWidth(image) / heightRatio);
                SetLocation(this.pictureBox, new Point((GetControlWidth(this) - width) / 2, 0));
            }
            SetSize(this.pictureBox, new Size(width, height));
        }

        /// <summary>
        /// Parses "x,y,width,height", e.g. "10,20,30,40" gives Rectangle(10, 20, 30, 40). Fewer
        /// than four parts throws IndexOutOfRangeException, parts beyond the fourth are parsed but
        /// ignored, and non-numeric text makes Convert.ToInt32 throw FormatException.
        /// </summary>
        private Rectangle ParseRectangle(string text)
        {
            string[] parts = (string[])SplitString(text, new char[] { ',' });
            int[] values = new int[parts.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = ParseInt(parts[i]);
            }
            return new Rectangle(values[0], values[1], values[2], values[3]);
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When visible, the close is turned into a hide, so the form and its Instance survive for
        /// the next picture. When already hidden, the close proceeds normally.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (!IsVisible(this))
            {
                return;
            }
            // Only the picture box is cleared; currentImage still refers to the last image.
            SetPictureImage(this.pictureBox, null);
            SetVisible(this, false);
            SetCancel(e, true);
        }

        /// <summary>
        /// Cancelling the Opening event suppresses the menu entirely while no image is loaded.
        /// </summary>
        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            if (this.currentImage == null)
            {
                SetCancel(e, true);
            }
        }

        /// <summary>
        /// Saves currentImage to a user-chosen file. The filter index selects the encoder: 1 JPEG,
        /// 2 BMP, 3 GIF, 4 PNG, so the order of entries in the filter string must match. Errors are
        /// logged rather than shown.
        /// </summary>
        private void OnSaveAsClick(object sender, EventArgs e)
        {
            try
            {
                if (this.currentImage == null)
                {
                    return;
                }
                Image image = this.currentImage;
                SaveFileDialog dialog = new SaveFileDialog();
                SetFilter(dialog, GetString(33714));
                SetDialogTitle(dialog, GetSaveFilter());
                SetFileName(dialog, string.Empty);
                ShowSaveDialog(dialog);
                // The dialog result is not checked. An empty file name, as after cancelling, is
                // taken as the signal to stop.
                if (!IsDifferent(GetFileName(dialog), ""))
                {
                    return;
                }
                FileStream stream = (FileStream)OpenSaveFile(dialog);
                // Any index other than 1 to 4 writes no image data before the stream is closed.
                switch (GetFilterIndex(dialog))
                {
                    case 1:
                        SaveImage(image, stream, GetJpegFormat());
                        break;

                    case 2:
                        SaveImage(image, stream, GetBmpFormat());
                        break;

                    case 3:
                        SaveImage(image, stream, GetGifFormat());
                        break;

                    case 4:
                        SaveImage(image, stream, GetPngFormat());
                        break;
                }
                CloseStream(stream);
            }
            catch (Exception exception)
            {
                LogMessage(ConcatStrings(GetString(33852), exception.ToString()));
            }
        }

        /// <summary>
        /// Advances the rotation state by -1 and applies it to currentImage. The image is then
        /// reassigned to the picture box so the box shows the result.
        /// </summary>
        private void OnRotateClick(object sender, EventArgs e)
        {
            try
            {
                if (this.currentImage == null)
                {
                    return;
                }
                IncrementRotation(this.imageRotate, -1);
                ApplyRotation(this.imageRotate, this.currentImage);
                SetPictureImage(this.pictureBox, this.currentImage);
            }
            catch (Exception exception)
            {
                LogMessage(ConcatStrings(GetString(33920), exception.ToString()));
            }
        }

        /// <summary>
        /// Focus is taken on hover so wheel messages reach the picture box, which would otherwise
        /// not receive them.
        /// </summary>
        private void OnPictureBoxMouseEnter(object sender, EventArgs e)
        {
            FocusControl(this.pictureBox);
        }

        /// <summary>
        /// The anchor is recomputed before each wheel step, so zoom follows the cursor even after
        /// the box has moved. Delta is the raw wheel value, commonly ±120 per notch.
        /// </summary>
        private void OnPictureBoxMouseWheel(object sender, MouseEventArgs e)
        {
            try
            {
                if (this.currentImage == null)
                {
                    return;
                }
                this.UpdateZoomAnchor();
                this.ZoomPicture(GetWheelDelta(e));
            }
            catch (Exception exception)
            {
                LogMessage(ConcatStrings(GetString(33992), exception.ToString()));
            }
        }

        /// <summary>
        /// Screen cursor minus the form's Left and Top plus originOffset, which puts the point
        /// relative to the form's outer corner, not its client area.
        /// </summary>
        private Point GetCursorClientPoint()
        {
            Point point = GetCursorPosition();
            point.X -= GetControlLeft(this) - this.originOffset.X;
            point.Y -= GetControlTop(this) - this.originOffset.Y;
            return point;
        }

        /// <summary>
        /// Screen cursor minus the form and box positions, e.g. cursor (500,400), form at (100,100)
        /// and box at (50,50) give (350,250).
        /// </summary>
        private Point GetCursorInPictureBox()
        {
            return new Point(GetCursorPosition().X - GetPictureBoxLeft(this.pictureBox) - GetControlLeft(this), GetCursorPosition().Y - GetPictureBoxTop(this.pictureBox) - GetControlTop(this));
        }

        private void UpdateZoomAnchor()
        {
            this.SetZoomAnchor(this.GetCursorInPictureBox());
        }

        /// <summary>
        /// Example: a 400x300 box with point (100,150) gives ratios 0.25 and 0.5. The aspect ratio
        /// is read inside a try so that a missing picture box image leaves the previous aspectRatio
        /// in place instead of failing.
        /// </summary>
        private void SetZoomAnchor(Point point)
        {
            this.pictureLocation = this.GetCursorClientPoint();
            this.zoomOrigin = this.pictureLocation;
            this.zoomRatioX = point.X / (GetPictureBoxWidth(this.pictureBox) * 1.0);
            this.zoomRatioY = point.Y / (GetPictureBoxHeight(this.pictureBox) * 1.0);
            try
            {
                this.aspectRatio = GetImageWidth(GetPictureImage(this.pictureBox)) / (1.0 * GetImageHeight(GetPictureImage(this.pictureBox)));
            }
            catch
            {
            }
        }

        /// <summary>
        /// New width = old width × (1 + 0.005 × delta), at least 25 px. Negative deltas are first
        /// divided by 1.6, so shrinking is gentler: ±120 gives +60% or −37.5%. Example: width 400,
        /// delta 120 gives 640; with aspect 4/3 the height is 480 and left = −640×0.25 +
        /// zoomOrigin.X.
        /// </summary>
        private void ZoomPicture(double delta)
        {
            if (delta < 0.0)
            {
                delta /= 1.6;
            }
            double currentWidth = GetPictureBoxWidth(this.pictureBox);
            double width = Maximum(25.0, currentWidth + (currentWidth * 0.005 * delta));
            double height = width / this.aspectRatio;
            double left = -(width * this.zoomRatioX) + this.zoomOrigin.X;
            double top = -(height * this.zoomRatioY) + this.zoomOrigin.Y;
            // A step whose width times height reaches 104,857,600 square pixels is dropped,
            // leaving size and position unchanged.
            if (!((width * height) < 104857600.0))
            {
                return;
            }
            SetWidth(this.pictureBox, (int)width);
            SetHeight(this.pictureBox, (int)height);
            // Negative positions are clamped to 0, so the box never starts above or left of the
            // form's client origin; near those edges the cursor point drifts from the anchor.
            if ((int)top < 0)
            {
                SetTop(this.pictureBox, 0);
            }
            else
            {
                SetTop(this.pictureBox, (int)top);
            }
            if ((int)left < 0)
            {
                SetLeft(this.pictureBox, 0);
            }
            else
            {
                SetLeft(this.pictureBox, (int)left);
            }
            // DoEvents makes the new size and position paint immediately rather than after the
            // wheel burst ends.
            ProcessPendingEvents();
        }

        private void OnFormSizeChanged(object sender, EventArgs e)
        {
        }

        private void OnFormRegionChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// After the user finishes dragging the border, the image is laid out again, which discards
        /// any zoom or pan.
        /// </summary>
        private void OnFormResizeEnd(object sender, EventArgs e)
        {
            this.ShowCurrentImage();
        }

        private void OnPictureBoxClick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The press point is stored in picture box coordinates and the cursor switches to the move
        /// shape.
        /// </summary>
        private void OnPictureBoxMouseDown(object sender, MouseEventArgs e)
        {
            this.mouseDownLocation = GetMouseLocation(e);
            SetCursor(this, GetSizeAllCursor());
        }

        /// <summary>
        /// Only left-button moves drag; any other move restores the default cursor. Moving the box
        /// by the pointer's offset puts the pointer back at mouseDownLocation in box coordinates,
        /// so the stored point stays valid. Example: press at (10,10), move to (15,12) gives offset
        /// (−5,−2) and the box shifts by (+5,+2).
        /// </summary>
        private void OnPictureBoxMouseMove(object sender, MouseEventArgs e)
        {
            if (GetMouseButton(e) != MouseButtons.Left)
            {
                SetCursor(this, GetDefaultCursor());
                return;
            }
            this.dragOffsetX = this.mouseDownLocation.X - GetMouseLocation(e).X;
            this.dragOffsetY = this.mouseDownLocation.Y - GetMouseLocation(e).Y;
            this.pictureLocation.X = GetControlLocation(this.pictureBox).X - this.dragOffsetX;
            this.pictureLocation.Y = GetControlLocation(this.pictureBox).Y - this.dragOffsetY;
            SetLocation(this.pictureBox, this.pictureLocation);
        }

        /// <summary>
        /// Resize fires repeatedly during a drag; each call queues a delayed centering on a pool
        /// thread.
        /// </summary>
        private void OnFormResize(object sender, EventArgs e)
        {
            BeginInvokeAction(new Action(this.CenterPictureAfterDelay), null, null);
        }

        private void OnPictureBoxLoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
        }

        /// <summary>
        /// The container owns the context menu, so disposing it also releases the menu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                DisposeObject(this.components);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the menu, picture box and form with layout suspended until the end. The separator
        /// and the fourth menu item are created but hidden. The picture box uses Zoom size mode,
        /// which lets the code resize only the box while the image scales to fit it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.contextMenu = new ContextMenuStrip(this.components);
            this.saveAsMenuItem = new ToolStripMenuItem();
            this.rotateMenuItem = new ToolStripMenuItem();
            this.menuSeparator = new ToolStripSeparator();
            this.extraMenuItem = new ToolStripMenuItem();
            this.pictureBox = new PictureBox();
            SuspendContextMenuLayout(this.contextMenu);
            BeginInitialization(this.pictureBox);
            SuspendFormLayout(this);
            SetImageScalingSize(this.contextMenu, new Size(20, 20));
            AddMenuItems(GetMenuItems(this.contextMenu), new ToolStripItem[] { this.saveAsMenuItem, this.rotateMenuItem, this.menuSeparator, this.extraMenuItem });
            SetControlName(this.contextMenu, GetString(34068));
            SetSize(this.contextMenu, new Size(101, 76));
            AddContextMenuOpeningHandler(this.contextMenu, new CancelEventHandler(this.OnContextMenuOpening));
            SetItemName(this.saveAsMenuItem, GetString(34086));
            SetItemSize(this.saveAsMenuItem, new Size(100, 22));
            SetItemText(this.saveAsMenuItem, GetString(34106));
            AddItemClickHandler(this.saveAsMenuItem, new EventHandler(this.OnSaveAsClick));
            SetItemName(this.rotateMenuItem, GetString(34114));
            SetItemSize(this.rotateMenuItem, new Size(100, 22));
            SetItemText(this.rotateMenuItem, GetString(34138));
            AddItemClickHandler(this.rotateMenuItem, new EventHandler(this.OnRotateClick));
            SetItemName(this.menuSeparator, GetString(34146));
            SetItemSize(this.menuSeparator, new Size(97, 6));
            SetItemVisible(this.menuSeparator, false);
            SetItemName(this.extraMenuItem, GetString(34168));
            SetItemSize(this.extraMenuItem, new Size(100, 22));
            SetItemText(this.extraMenuItem, GetString(34190));
            SetItemVisible(this.extraMenuItem, false);
            SetAnchor(this.pictureBox, AnchorStyles.None);
            SetBackColor(this.pictureBox, GetTransparentColor());
            SetContextMenu(this.pictureBox, this.contextMenu);
            SetLocation(this.pictureBox, new Point(105, 105));
            SetControlName(this.pictureBox, GetString(34198));
            SetSize(this.pictureBox, new Size(361, 305));
            SetSizeMode(this.pictureBox, PictureBoxSizeMode.Zoom);
            SetTabIndex(this.pictureBox, 1);
            SetTabStop(this.pictureBox, false);
            AddLoadCompletedHandler(this.pictureBox, new AsyncCompletedEventHandler(this.OnPictureBoxLoadCompleted));
            AddClickHandler(this.pictureBox, new EventHandler(this.OnPictureBoxClick));
            AddMouseDownHandler(this.pictureBox, new MouseEventHandler(this.OnPictureBoxMouseDown));
            AddMouseEnterHandler(this.pictureBox, new EventHandler(this.OnPictureBoxMouseEnter));
            AddMouseMoveHandler(this.pictureBox, new MouseEventHandler(this.OnPictureBoxMouseMove));
            SetAutoScaleDimensions(this, new SizeF(6f, 12f));
            SetAutoScaleMode(this, AutoScaleMode.Font);
            SetBackColor(this, GetWhiteColor());
            SetClientSize(this, new Size(594, 557));
            AddControl(GetControls(this), this.pictureBox);
            SetMargin(this, new Padding(2));
            SetMinimizeBox(this, false);
            SetMinimumSize(this, new Size(20, 39));
            SetName(this, GetString(34216));
            SetStartPosition(this, FormStartPosition.CenterScreen);
            SetText(this, GetString(34252));
            AddFormClosingHandler(this, new FormClosingEventHandler(this.OnFormClosing));
            AddLoadHandler(this, new EventHandler(this.OnFormLoad));
            AddResizeEndHandler(this, new EventHandler(this.OnFormResizeEnd));
            AddRegionChangedHandler(this, new EventHandler(this.OnFormRegionChanged));
            AddSizeChangedHandler(this, new EventHandler(this.OnFormSizeChanged));
            AddResizeHandler(this, new EventHandler(this.OnFormResize));
            ResumeControlLayout(this.contextMenu, false);
            EndInitialization(this.pictureBox);
            ResumeFormLayout(this, false);
        }

        /// <summary>
        /// Both status methods set the same title; they run on the UI thread when the loader
        /// marshals them.
        /// </summary>
        private void ShowDownloadFailedStatus()
        {
            SetText(this, GetStatusText());
        }

        private void ShowDownloadErrorStatus()
        {
            SetText(this, GetStatusText());
        }

        /// <summary>
        /// Runs on a thread-pool thread. The 300 ms pause lets a resize settle before centering.
        /// The handle and disposed checks come first because Control.BeginInvoke needs a live
        /// handle; any exception is logged.
        /// </summary>
        private void CenterPictureAfterDelay()
        {
            try
            {
                SleepMilliseconds(300);
                bool unavailable = !IsControlHandleCreated(this) || IsControlDisposed(this);
                if (unavailable)
                {
                    return;
                }
                BeginInvokeOnControl(this, new Action(this.CenterPictureBox));
            }
            catch (Exception exception)
            {
                LogMessage(ConcatStrings(GetString(34264), exception.ToString()));
            }
        }

        /// <summary>
        /// Centers the box only when it fits inside the form, so a box zoomed past the form edges
        /// stays where the user placed it.
        /// </summary>
        private void CenterPictureBox()
        {
            bool fits = GetPictureBoxWidth(this.pictureBox) <= GetControlWidth(this)
                && GetPictureBoxHeight(this.pictureBox) <= GetControlHeight(this);
            if (!fits)
            {
                return;
            }
            Point point = new Point();
            point.X = (GetControlWidth(this) / 2) - (GetPictureBoxWidth(this.pictureBox) / 2);
            point.Y = (GetControlHeight(this) / 2) - (GetPictureBoxHeight(this.pictureBox) / 2);
            SetLocation(this.pictureBox, point);
            ProcessPendingEvents();
        }

        internal static object GetIconResource()
        {
            return AppSettingsHost.IconProvider.GetWindowIcon();
        }

        internal static void SetFormIcon(object obj0, object obj1)
        {
            ((Form)obj0).Icon = (Icon)obj1;
        }

        internal static void HideControl(object obj0)
        {
            ((Control)obj0).Hide();
        }

        internal static void AddMouseWheelHandler(object obj0, object obj1)
        {
            ((Control)obj0).MouseWheel += (MouseEventHandler)obj1;
        }

        internal static object GetLoadingText()
        {
            return DialogProvider.AccountService.n3U3de6xQ1();
        }

        internal static void SetText(object obj0, object obj1)
        {
            ((Control)obj0).Text = (string)obj1;
        }

        internal static void SetVisible(object obj0, bool isVisible)
        {
            ((Control)obj0).Visible = isVisible;
        }

        internal static void BringControlToFront(object obj0)
        {
            ((Control)obj0).BringToFront();
        }

        /// <summary>
        /// Looks up text by numeric id in a shared string table; the ids used here are fixed per
        /// message.
        /// </summary>
        internal static object GetString(int id)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        internal static bool StartsWithText(object obj0, object obj1)
        {
            return ((string)obj0).StartsWith((string)obj1);
        }

        /// <summary>
        /// Decodes an image from the source string itself, including its prefix.
        /// </summary>
        internal static object LoadImageFromBase64(object obj0)
        {
            return CImageLibrary.FromBase64((string)obj0);
        }

        internal static int LastIndexOfChar(object obj0, char ch)
        {
            return ((string)obj0).LastIndexOf(ch);
        }

        internal static object SubstringFrom(object obj0, int i)
        {
            return ((string)obj0).Substring(i);
        }

        internal static object GetCacheImageDir()
        {
            return Config.CacheImageDir;
        }

        internal static bool DirectoryExists(object obj0)
        {
            return Directory.Exists((string)obj0);
        }

        internal static object CreateDirectory(object obj0)
        {
            return Directory.CreateDirectory((string)obj0);
        }

        internal static object CombinePath(object obj0, object obj1)
        {
            return Path.Combine((string)obj0, (string)obj1);
        }

        internal static bool FileExists(object obj0)
        {
            return File.Exists((string)obj0);
        }

        /// <summary>
        /// Image.FromFile keeps the file open for the life of the returned Image, so a displayed
        /// cache file stays locked.
        /// </summary>
        internal static object LoadImageFile(object obj0)
        {
            return Image.FromFile((string)obj0);
        }

        internal static object GetNotFoundText()
        {
            return DialogProvider.AccountService.YoV3WIorUi();
        }

        /// <summary>
        /// Delegate BeginInvoke queues the call on the thread pool and returns an IAsyncResult.
        /// </summary>
        internal static object BeginInvokeAction(object obj0, object obj1, object obj2)
        {
            return ((Action)obj0).BeginInvoke((AsyncCallback)obj1, obj2);
        }

        internal static object GetErrorText()
        {
            return DialogProvider.AccountService.TLT39yrq4c();
        }

        internal static object ConcatStrings(object obj0, object obj1)
        {
            return string.Concat((string)obj0, (string)obj1);
        }

        internal static void LogMessage(object obj0)
        {
            LogHelper.Log((string)obj0);
        }

        internal static int GetImageWidth(object obj0)
        {
            return ((Image)obj0).Width;
        }

        internal static int GetControlWidth(object obj0)
        {
            return ((Control)obj0).Width;
        }

        internal static int GetImageHeight(object obj0)
        {
            return ((Image)obj0).Height;
        }

        internal static int GetControlHeight(object obj0)
        {
            return ((Control)obj0).Height;
        }

        internal static void SetPictureImage(object obj0, object obj1)
        {
            ((PictureBox)obj0).Image = (Image)obj1;
        }

        internal static object GetPictureImage(object obj0)
        {
            return ((PictureBox)obj0).Image;
        }

        internal static Size GetImageSize(object obj0)
        {
            return ((Image)obj0).Size;
        }

        internal static void SetBounds(object obj0, Rectangle rct)
        {
            ((Control)obj0).Bounds = rct;
        }

        internal static void SetLocation(object obj0, Point pt)
        {
            ((Control)obj0).Location = pt;
        }

        internal static void SetSize(object obj0, Size sz)
        {
            ((Control)obj0).Size = sz;
        }

        internal static object SplitString(object obj0, object obj1)
        {
            return ((string)obj0).Split((char[])obj1);
        }

        internal static int ParseInt(object obj0)
        {
            return Convert.ToInt32((string)obj0);
        }

        internal static bool IsVisible(object obj0)
        {
            return ((Control)obj0).Visible;
        }

        internal static void SetCancel(object obj0, bool b)
        {
            ((CancelEventArgs)obj0).Cancel = b;
        }

        internal static void SetFilter(object obj0, object obj1)
        {
            ((FileDialog)obj0).Filter = (string)obj1;
        }

        internal static object GetSaveFilter()
        {
            return DialogProvider.AccountService.i9l3uj7JW5();
        }

        internal static void SetDialogTitle(object obj0, object obj1)
        {
            ((FileDialog)obj0).Title = (string)obj1;
        }

        internal static void SetFileName(object obj0, object obj1)
        {
            ((FileDialog)obj0).FileName = (string)obj1;
        }

        internal static DialogResult ShowSaveDialog(object obj0)
        {
            return ((CommonDialog)obj0).ShowDialog();
        }

        internal static object GetFileName(object obj0)
        {
            return ((FileDialog)obj0).FileName;
        }

        /// <summary>
        /// Ordinal string inequality; in OnSaveAsClick it is true when a file name was chosen.
        /// </summary>
        internal static bool IsDifferent(object obj0, object obj1)
        {
            return (string)obj0 != (string)obj1;
        }

        /// <summary>
        /// Opens or creates the chosen file for writing and returns its stream.
        /// </summary>
        internal static object OpenSaveFile(object obj0)
        {
            return ((SaveFileDialog)obj0).OpenFile();
        }

        internal static int GetFilterIndex(object obj0)
        {
            return ((FileDialog)obj0).FilterIndex;
        }

        internal static object GetJpegFormat()
        {
            return ImageFormat.Jpeg;
        }

        internal static void SaveImage(object obj0, object obj1, object obj2)
        {
            ((Image)obj0).Save((Stream)obj1, (ImageFormat)obj2);
        }

        internal static object GetBmpFormat()
        {
            return ImageFormat.Bmp;
        }

        internal static object GetGifFormat()
        {
            return ImageFormat.Gif;
        }

        internal static object GetPngFormat()
        {
            return ImageFormat.Png;
        }

        internal static void CloseStream(object obj0)
        {
            ((Stream)obj0).Close();
        }

        internal static void IncrementRotation(object obj0, int i)
        {
            ((ImageRotate)obj0).IncRotate(i);
        }

        internal static object ApplyRotation(object obj0, object obj1)
        {
            return ((ImageRotate)obj0).apply((Image)obj1);
        }

        internal static bool FocusControl(object obj0)
        {
            return ((Control)obj0).Focus();
        }

        internal static int GetWheelDelta(object obj0)
        {
            return ((MouseEventArgs)obj0).Delta;
        }

        /// <summary>
        /// Screen coordinates, which is why the cursor helpers subtract form and box positions.
        /// </summary>
        internal static Point GetCursorPosition()
        {
            return Cursor.Position;
        }

        internal static int GetControlLeft(object obj0)
        {
            return ((Control)obj0).Left;
        }

        internal static int GetControlTop(object obj0)
        {
            return ((Control)obj0).Top;
        }

        internal static int GetPictureBoxLeft(object obj0)
        {
            return ((Control)obj0).Left;
        }

        internal static int GetPictureBoxTop(object obj0)
        {
            return ((Control)obj0).Top;
        }

        internal static int GetPictureBoxWidth(object obj0)
        {
            return ((Control)obj0).Width;
        }

        internal static int GetPictureBoxHeight(object obj0)
        {
            return ((Control)obj0).Height;
        }

        internal static double Maximum(double a, double b)
        {
            return Math.Max(a, b);
        }

        internal static void SetWidth(object obj0, int num)
        {
            ((Control)obj0).Width = num;
        }

        internal static void SetHeight(object obj0, int num)
        {
            ((Control)obj0).Height = num;
        }

        internal static void SetTop(object obj0, int num)
        {
            ((Control)obj0).Top = num;
        }

        internal static void SetLeft(object obj0, int num)
        {
            ((Control)obj0).Left = num;
        }

        /// <summary>
        /// Processes queued window messages, including paints, before returning.
        /// </summary>
        internal static void ProcessPendingEvents()
        {
            Application.DoEvents();
        }

        internal static Point GetMouseLocation(object obj0)
        {
            return ((MouseEventArgs)obj0).Location;
        }

        internal static object GetSizeAllCursor()
        {
            return Cursors.SizeAll;
        }

        internal static void SetCursor(object obj0, object obj1)
        {
            ((Control)obj0).Cursor = (Cursor)obj1;
        }

        internal static MouseButtons GetMouseButton(object obj0)
        {
            return ((MouseEventArgs)obj0).Button;
        }

        internal static Point GetControlLocation(object obj0)
        {
            return ((Control)obj0).Location;
        }

        internal static object GetDefaultCursor()
        {
            return Cursors.Default;
        }

        internal static void DisposeObject(object obj0)
        {
            ((IDisposable)obj0).Dispose();
        }

        internal static void SuspendContextMenuLayout(object obj0)
        {
            ((Control)obj0).SuspendLayout();
        }

        internal static void BeginInitialization(object obj0)
        {
            ((ISupportInitialize)obj0).BeginInit();
        }

        internal static void SuspendFormLayout(object obj0)
        {
            ((Control)obj0).SuspendLayout();
        }

        internal static void SetImageScalingSize(object obj0, Size sz)
        {
            ((ToolStrip)obj0).ImageScalingSize = sz;
        }

        internal static object GetMenuItems(object obj0)
        {
            return ((ToolStrip)obj0).Items;
        }

        internal static void AddMenuItems(object obj0, object obj1)
        {
            ((ToolStripItemCollection)obj0).AddRange((ToolStripItem[])obj1);
        }

        internal static void SetControlName(object obj0, object obj1)
        {
            ((Control)obj0).Name = (string)obj1;
        }

        internal static void AddContextMenuOpeningHandler(object obj0, object obj1)
        {
            ((ToolStripDropDown)obj0).Opening += (CancelEventHandler)obj1;
        }

        internal static void SetItemName(object obj0, object obj1)
        {
            ((ToolStripItem)obj0).Name = (string)obj1;
        }

        internal static void SetItemSize(object obj0, Size sz)
        {
            ((ToolStripItem)obj0).Size = sz;
        }

        internal static void SetItemText(object obj0, object obj1)
        {
            ((ToolStripItem)obj0).Text = (string)obj1;
        }

        internal static void AddItemClickHandler(object obj0, object obj1)
        {
            ((ToolStripItem)obj0).Click += (EventHandler)obj1;
        }

        internal static void SetItemVisible(object obj0, bool b)
        {
            ((ToolStripItem)obj0).Visible = b;
        }

        internal static void SetAnchor(object obj0, AnchorStyles style)
        {
            ((Control)obj0).Anchor = style;
        }

        internal static Color GetTransparentColor()
        {
            return Color.Transparent;
        }

        internal static void SetBackColor(object obj0, Color clr)
        {
            ((Control)obj0).BackColor = clr;
        }

        internal static void SetContextMenu(object obj0, object obj1)
        {
            ((Control)obj0).ContextMenuStrip = (ContextMenuStrip)obj1;
        }

        internal static void SetSizeMode(object obj0, PictureBoxSizeMode sizem)
        {
            ((PictureBox)obj0).SizeMode = sizem;
        }

        internal static void SetTabIndex(object obj0, int num)
        {
            ((PictureBox)obj0).TabIndex = num;
        }

        internal static void SetTabStop(object obj0, bool b)
        {
            ((PictureBox)obj0).TabStop = b;
        }

        internal static void AddLoadCompletedHandler(object obj0, object obj1)
        {
            ((PictureBox)obj0).LoadCompleted += (AsyncCompletedEventHandler)obj1;
        }

        internal static void AddClickHandler(object obj0, object obj1)
        {
            ((Control)obj0).Click += (EventHandler)obj1;
        }

        internal static void AddMouseDownHandler(object obj0, object obj1)
        {
            ((Control)obj0).MouseDown += (MouseEventHandler)obj1;
        }

        internal static void AddMouseEnterHandler(object obj0, object obj1)
        {
            ((Control)obj0).MouseEnter += (EventHandler)obj1;
        }

        internal static void AddMouseMoveHandler(object obj0, object obj1)
        {
            ((Control)obj0).MouseMove += (MouseEventHandler)obj1;
        }

        internal static void SetAutoScaleDimensions(object obj0, SizeF sz)
        {
            ((ContainerControl)obj0).AutoScaleDimensions = sz;
        }

        internal static void SetAutoScaleMode(object obj0, AutoScaleMode mod)
        {
            ((ContainerControl)obj0).AutoScaleMode = mod;
        }

        internal static Color GetWhiteColor()
        {
            return Color.White;
        }

        internal static void SetClientSize(object obj0, Size sz)
        {
            ((Form)obj0).ClientSize = sz;
        }

        internal static object GetControls(object obj0)
        {
            return ((Control)obj0).Controls;
        }

        internal static void AddControl(object obj0, object obj1)
        {
            ((Control.ControlCollection)obj0).Add((Control)obj1);
        }

        internal static void SetMargin(object obj0, Padding p)
        {
            ((Form)obj0).Margin = p;
        }

        internal static void SetMinimizeBox(object obj0, bool canMin)
        {
            ((Form)obj0).MinimizeBox = canMin;
        }

        internal static void SetMinimumSize(object obj0, Size sz)
        {
            ((Control)obj0).MinimumSize = sz;
        }

        internal static void SetName(object obj0, object obj1)
        {
            ((Control)obj0).Name = (string)obj1;
        }

        internal static void SetStartPosition(object obj0, FormStartPosition pos)
        {
            ((Form)obj0).StartPosition = pos;
        }

        internal static void AddFormClosingHandler(object obj0, object obj1)
        {
            ((Form)obj0).FormClosing += (FormClosingEventHandler)obj1;
        }

        internal static void AddLoadHandler(object obj0, object obj1)
        {
            ((Form)obj0).Load += (EventHandler)obj1;
        }

        internal static void AddResizeEndHandler(object obj0, object obj1)
        {
            ((Form)obj0).ResizeEnd += (EventHandler)obj1;
        }

        internal static void AddRegionChangedHandler(object obj0, object obj1)
        {
            ((Control)obj0).RegionChanged += (EventHandler)obj1;
        }

        internal static void AddSizeChangedHandler(object obj0, object obj1)
        {
            ((Control)obj0).SizeChanged += (EventHandler)obj1;
        }

        internal static void AddResizeHandler(object obj0, object obj1)
        {
            ((Control)obj0).Resize += (EventHandler)obj1;
        }

        internal static void ResumeControlLayout(object obj0, bool resumeLayout)
        {
            ((Control)obj0).ResumeLayout(resumeLayout);
        }

        internal static void EndInitialization(object obj0)
        {
            ((ISupportInitialize)obj0).EndInit();
        }

        internal static void ResumeFormLayout(object obj0, bool b)
        {
            ((Control)obj0).ResumeLayout(b);
        }

        internal static object GetStatusText()
        {
            return DialogProvider.AccountService.MPp3VL9yfA();
        }

        internal static void SleepMilliseconds(int ms)
        {
            Thread.Sleep(ms);
        }

        internal static bool IsControlHandleCreated(object obj0)
        {
            return ((Control)obj0).IsHandleCreated;
        }

        internal static bool IsControlDisposed(object obj0)
        {
            return ((Control)obj0).IsDisposed;
        }

        /// <summary>
        /// Queues the delegate on the UI thread that owns the control and returns without waiting.
        /// </summary>
        internal static object BeginInvokeOnControl(object obj0, object obj1)
        {
            return ((Control)obj0).BeginInvoke((Delegate)obj1);
        }

        /// <summary>
        /// Pairs the source text with the form that should display it.
        /// </summary>
        private sealed class ViewRequest
        {
            public string src;
            public frmPictureViewer owner;
        }

        /// <summary>
        /// Holds one download: the source and the cache path it should be written to. imgfile is
        /// set before DownloadImage is queued.
        /// </summary>
        private sealed class ImageLoader
        {
            public string imgfile;
            public ViewRequest request;

            /// <summary>
            /// Runs off the UI thread, so it touches the form only through BeginInvoke. Success, a
            /// false result and an exception are each sent back as a separate UI action.
            /// </summary>
            internal void DownloadImage()
            {
                try
                {
                    if (TryDownloadImage(this.request.src, this.imgfile))
                    {
                        BeginInvokeOnOwner(this.request.owner, new Action(this.ApplyDownloadedImage));
                    }
                    else
                    {
                        BeginInvokeOnOwner(this.request.owner, new Action(this.request.owner.ShowDownloadFailedStatus));
                    }
                }
                catch (Exception exception)
                {
                    LogError(ConcatMessage(GetResourceString(33580), exception.ToString()));
                    BeginInvokeOnOwner(this.request.owner, new Action(this.request.owner.ShowDownloadErrorStatus));
                }
            }

            /// <summary>
            /// Runs on the UI thread and loads the file just written by the download. A failure
            /// here logs the error and shows the error status directly, since it is already on that
            /// thread.
            /// </summary>
            internal void ApplyDownloadedImage()
            {
                try
                {
                    SetControlText(this.request.owner, GetDownloadingText());
                    this.request.owner.currentImage = (Image)LoadImageFromFile(this.imgfile);
                    this.request.owner.ShowCurrentImage();
                }
                catch (Exception exception)
                {
                    LogError(ConcatMessage(GetResourceString(33580), exception.ToString()));
                    this.request.owner.ShowDownloadErrorStatus();
                }
            }

            /// <summary>
            /// Downloads the source to the given path; the caller treats false as a failed
            /// download.
            /// </summary>
            internal static bool TryDownloadImage(object obj0, object obj1)
            {
                return DownLoadFile.DownloadImage((string)obj0, (string)obj1);
            }

            /// <summary>
            /// Marshals the delegate to the owner form's UI thread.
            /// </summary>
            internal static object BeginInvokeOnOwner(object obj0, object obj1)
            {
                return ((Control)obj0).BeginInvoke((Delegate)obj1);
            }

            internal static object GetResourceString(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            internal static object ConcatMessage(object obj0, object obj1)
            {
                return string.Concat((string)obj0, (string)obj1);
            }

            internal static void LogError(object obj0)
            {
                LogHelper.Log((string)obj0);
            }

            internal static object GetDownloadingText()
            {
                return DialogProvider.AccountService.n3U3de6xQ1();
            }

            internal static void SetControlText(object obj0, object obj1)
            {
                ((Control)obj0).Text = (string)obj1;
            }

            internal static object LoadImageFromFile(object obj0)
            {
                return Image.FromFile((string)obj0);
            }
        }
    }
}
