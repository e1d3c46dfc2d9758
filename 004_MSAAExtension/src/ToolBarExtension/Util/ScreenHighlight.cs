/*
 * Draws a temporary coloured frame around an accessibility object's screen rectangle, using one
 * shared floating window. HighLight picks the colour by mode and starts a short-lived thread for
 * each request. That thread holds _lockRoot while it stores the clipped rectangle, flags a change,
 * resets the remaining time and, on first use, starts the single polling thread. Every 100 ms the
 * poller redraws the window after a change and counts the time down, hiding the frame when it runs
 * out. A newer request therefore replaces the current frame and restarts its timer. FloatingWindow
 * paints only the border onto a layered surface that is otherwise transparent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util
{
    public sealed class ScreenHighlight
    {
        /// <summary>
        /// These are the defaults for border width in pixels, the playback and capture colours and
        /// the display time in milliseconds. _borderWidth copies Highlight_Border once at type
        /// initialisation, so changing Highlight_Border later does not change the pen.
        /// </summary>
        public static int Highlight_Border = 3;
        public static Color Playback_Color = Color.Red;
        public static Color Capture_Color = Color.DarkGreen;
        public static int Highlight_MSTime = 1000;


        #region Constructors and Destructor
        #endregion

        #region private Methods and Properties

        private static int _borderWidth = Highlight_Border;
        /// <summary>
        /// FloatingWindow.PerformPaint reads this at paint time, so the frame gets whichever colour
        /// the most recent HighLight call set.
        /// </summary>
        private static Color _borderColor = Playback_Color;		// Represents the currently highlighted rectangle.
        /// <summary>
        /// The same window is reused for every highlight. It is never reassigned here, so the
        /// CheckLeftMS loop keeps running once started.
        /// </summary>
        private static FloatingWindow _fWin = new FloatingWindow();
        /// <summary>
        /// Created lazily by the first highlight request and then reused; null means no poller
        /// exists yet.
        /// </summary>
        private static Thread _checkThread;
        /// <summary>
        /// Remaining display time in milliseconds. Each request sets it under _lockRoot, and every
        /// poll lowers it by 100.
        /// </summary>
        private static int _leftMS = 0;

        //status
        private static bool _changed = false;
        /// <summary>
        /// Holds the last requested rectangle after clipping to the primary monitor. Its Width is
        /// zeroed when the frame times out, so an identical later request still counts as changed.
        /// </summary>
        private static Rectangle _currentHighlightRect;
        /// <summary>
        /// Guards the start of the poller and the joint update of rectangle, change flag and timer
        /// in HighlightScreenRect.
        /// </summary>
        private static object _lockRoot = new object();
       
        #endregion
        ////////////////////////////////////////////////////////////////////////
        #region Public


        #region Static Methods

        public static void HighLight(MSAAObject obj, HighLightMode mode)
        {

            // A null object is ignored, leaving the colour and any current highlight as they are.
            if (obj != null)
            {

                if (mode == HighLightMode.Capture)
                {
                    _borderColor = Capture_Color;
                }
                else
                {
                    _borderColor = Playback_Color;
                }
                Rectangle rect = obj.GetRect();
                HighLight(rect);
            }
        }
        #endregion
        #endregion
        ////////////////////////////////////////////////////////////////////////

        #region private Methods and the Properties
        private static void HighLight(Rectangle obj)
        {
            // Uses the default duration and adds no margin around the rectangle.
            HighLight(obj, Highlight_MSTime, 0);
        }

        private static void HighLight(Rectangle obj, int ms, int offset )
        {
            // A zero or negative duration shows nothing. Otherwise the request runs on its own
            // thread, so the caller returns without waiting for the lock in HighlightScreenRect.
            if (ms > 0)
            {
                // PerformHighlight unpacks this array by position, so the order rect, ms, offset
                // must match.
                object[] paras = { obj, ms ,offset};
                Thread childThread = new Thread(PerformHighlight);
                childThread.Start(paras);
            }
        }



        public static void UnHighLight()
        {
             _fWin.Hide();
        }

       
        private static void HighlightScreenRect(Rectangle rect, int mseconds, int offset)
        {

            // Grows the rectangle by offset on every side: (100, 50, 200, 80) with offset 3
            // becomes (97, 47, 206, 86).
            int left = rect.Left - offset;
            int top = rect.Top - offset;
            int width = rect.Width + 2 * offset;
            int height = rect.Height + 2 * offset;
            HighlightScreenRect(left, top, width, height, mseconds);
        }

        private static void HighlightScreenRect(int left, int top, int width, int height, int mseconds)
        {

            // Skips empty rectangles, zero time and rectangles lying wholly left of or above the
            // origin. For example, left -50 with width 40 gives a right edge of -10, so nothing is
            // shown.
            if (width > 0 && height > 0 && mseconds > 0 && left + width > 0 && top + height > 0)
            {

                try
                {
                    // Any exception inside, including one from starting the poller, is swallowed
                    // by the outer catch after the finally has released the lock.
                    Monitor.Enter(_lockRoot);
                    try
                    {
                        // _checkThread is null only before the first request, and the lock ensures
                        // exactly one poller is started.
                        if (_checkThread == null)
                        {

                            
                            _checkThread = new Thread(new ThreadStart(CheckLeftMS));
                            _checkThread.Start();
                        }

                        // An equal request skips this block and only resets the timer below,
                        // leaving the visible frame untouched.
                        if (left != _currentHighlightRect.X || top !=_currentHighlightRect.Y || _currentHighlightRect.Width != width || _currentHighlightRect.Height != height)
                        {
                
                            // The rectangle is stored after clipping, and the flag tells the
                            // poller to redraw it.
                            _currentHighlightRect = GetVisibleRect(left, top, width, height);
                            _changed = true;
                        }

                        // Each request restarts the countdown at its full duration, so repeated
                        // highlights keep the frame visible.
                        _leftMS = mseconds;
                    }
                    finally
                    {
                        Monitor.Exit(_lockRoot);
                    }
                }
                catch
                {
                    //Do Nothing。
                }
            }

        }

        /// <summary>
        /// Runs on _checkThread. About every 100 ms it applies a pending rectangle change and
        /// counts the display time down, so a 1000 ms highlight is hidden after about ten passes.
        /// </summary>
        private static void CheckLeftMS()
        {
            while (_fWin != null)
            {
                if (_changed)
                {
                   _changed = false;
                   
                   // Hide destroys the window handle, so Show recreates the window and paints the
                   // new _rect during creation. Show alone on a live handle would only make the
                   // window visible without repainting it.
                   _fWin.Hide();
                   _fWin.Show(_currentHighlightRect);
                    
                }
                // The countdown steps by 100. With 250 ms the values go 150, 50, -50, and the
                // frame hides on the third pass. Afterwards the loop only sleeps until the next
                // request.
                if (_leftMS > 0)
                {
                    _leftMS -= 100;
                    if (_leftMS <= 0)
                    {

                        _fWin.Hide();
                        // Zeroing the stored width makes the next request for the same rectangle
                        // differ from it, so that request is redrawn rather than only re-timed.
                        _currentHighlightRect.Width = 0;
                    }

                }
                Thread.Sleep(100);


            }

        }

        private static void PerformHighlight(object paras)
        {

            if (paras != null && paras is object[])
            {
                object[] borders = paras as object[];
                Rectangle bondingRect = (Rectangle)borders[0];
                int ms = System.Convert.ToInt32(borders[1]);
                int offset = System.Convert.ToInt32(borders[2]);
                // HighLight only passes positive values. A non-positive ms would fall back to
                // Highlight_MSTime.
                int leftms = ms <= 0 ? Highlight_MSTime : System.Convert.ToInt32(ms);
                HighlightScreenRect(bondingRect,leftms, offset);
            }
            
            
        }

        private static Rectangle GetVisibleRect(int left, int top, int width, int height)
        {
            // Clamps the origin to the primary monitor's top-left corner without changing width or
            // height: left -20 with width 200 becomes left 0 with width 200.
            if (left < 0)
            {
                left = 0;
            }
            if (top < 0)
            {
                top = 0;
            }


            int screenWidth, screenHeight;
            Size screenSize = SystemInformation.PrimaryMonitorSize;
            screenWidth = screenSize.Width;
            screenHeight = SystemInformation.PrimaryMonitorSize.Height;

            // Trims whatever extends past the right or bottom edge: on a 1920-wide monitor, left
            // 1800 with width 200 gives width 120.
            if (left + width > screenWidth)
            {
                width = screenWidth - left;
            }
            if (top + height > screenHeight)
            {
                height = screenHeight - top;
            }

            return new Rectangle(left, top, width, height);


        }



        #endregion
        ////////////////////////////////////////////////////////////////////////
        
        private class FloatingWindow : NativeWindow, IDisposable
        {
          
            /// <summary>
            /// Constant alpha for UpdateLayeredWindow. It is applied on top of each pixel's own
            /// alpha, and 250 out of 255 keeps the border almost opaque.
            /// </summary>
            private byte _alpha = 250;
            private bool _disposed;
            private Rectangle _rect;
            /// <summary>
            /// The window spans the whole primary screen, so a frame can be drawn anywhere on it.
            /// </summary>
            private Size _size = new Size(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            /// <summary>
            /// Initial position, which CreateWindowOnly corrects. With a screen-sized window, 50
            /// plus the width exceeds the screen width, so left becomes 0, and top is handled the
            /// same way.
            /// </summary>
            private Point _location = new Point(50, 50);
            private static object _lockRoot = new object();

            #region Constructors and Destructor
            public FloatingWindow()
            {
               
            }

            #endregion

            #region Protected Methods and Properties

            protected virtual void PerformPaint(PaintEventArgs e)
            {

                // Colour and width come from the outer class's shared statics and are read on
                // every paint.
                using (System.Drawing.Pen borderColor = new System.Drawing.Pen(_borderColor, _borderWidth))
                {
                    e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                    e.Graphics.DrawRectangle(borderColor, _rect);
                }
            }

            protected internal void Invalidate()
            {

                UpdateLayeredWindow();
            }

            #endregion

            #region private Methods and Properties

            private void UpdateLayeredWindow()
            {
                // Renders into a transparent 32-bit ARGB bitmap the size of the window and hands
                // it to the layered window with per-pixel alpha. Only the drawn border pixels are
                // opaque.
                using (Bitmap dibitmap = new Bitmap(Size.Width, Size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                using (Graphics graphicsFromImage = System.Drawing.Graphics.FromImage(dibitmap))
                {
                    System.Drawing.Rectangle clipRect = new System.Drawing.Rectangle(0, 0, Size.Width, Size.Height);
                    PerformPaint(new PaintEventArgs(graphicsFromImage, clipRect));

                 

                    IntPtr hDcMain = (System.IntPtr)Win32API.GetDC((System.IntPtr)0);
                    IntPtr hDcMem = (System.IntPtr)Win32API.CreateCompatibleDC(hDcMain);
                    IntPtr hBitmap = (System.IntPtr)dibitmap.GetHbitmap(System.Drawing.Color.FromArgb(0));
                    IntPtr hBitmapOld = (System.IntPtr)Win32API.SelectObject(hDcMem, hBitmap);

                    Win32API.SIZE sizeWindow;
                    sizeWindow.cx = Size.Width;
                    sizeWindow.cy = Size.Height;

                    Shared.POINT pointSource;
                    pointSource.x = Location.X;
                    pointSource.y = Location.Y;

                    Shared.POINT pointZero;
                    pointZero.x = 0;
                    pointZero.y = 0;

                    //Make Surface Floating
                    Win32API.BLENDFUNCTION blendFunction = new Win32API.BLENDFUNCTION();
                    blendFunction.BlendOp = (byte)Win32API.BlendOperation.AC_SRC_OVER;
                    blendFunction.BlendFlags = (byte)0;
                    blendFunction.SourceConstantAlpha = _alpha;
                    blendFunction.AlphaFormat = (byte)Win32API.BlendOperation.AC_SRC_ALPHA;

                    // Sets the window's position, size and content in one call, blending the
                    // memory DC's bitmap from its origin with per-pixel alpha and _alpha.
                    Win32API.UpdateLayeredWindow(Handle, hDcMain, ref pointSource, ref sizeWindow, hDcMem, ref pointZero, 0, ref blendFunction, (uint)Win32API.BlendOperation.ULW_ALPHA);

                    // The bitmap is selected out before DeleteObject because GDI does not free a
                    // bitmap that is still selected into a device context. The screen DC and
                    // memory DC are released afterwards.
                    Win32API.SelectObject(hDcMem, hBitmapOld);
                    Win32API.ReleaseDC(System.IntPtr.Zero, hDcMain);
                    Win32API.DeleteObject(hBitmap);
                    Win32API.DeleteDC(hDcMem);




                }
            }

            #endregion

            #region Public Methods and Properties

            public virtual void Show()
            {
                // The handle is absent on first use and after every Hide, so the window is created
                // here on demand.
                if (Handle == System.IntPtr.Zero)
                {
                    CreateWindowOnly();
                }

                // Shows the window without activating it, so focus stays with the currently active
                // window.
                Win32API.ShowWindow(Handle, (int)Win32API.WindowShowStyle.ShowNoActivate);


            }

            public virtual void Show(System.Drawing.Rectangle rect)
            {
                // _rect must be set before Show, because creating the window paints it
                // immediately.
                _rect = rect;
                Show();
            }
            public virtual void Show(int x, int y, int width, int height)
            {
                _rect = new Rectangle(x, y, width, height);
                Show();

            }

            public virtual void Hide()
            {

                if (Handle == System.IntPtr.Zero)
                {
                    return;
                }
                _rect.Width = 0;

                Win32API.ShowWindow(Handle, (int)Win32API.WindowShowStyle.Hide);
                // Destroying the handle on every hide forces the next Show to rebuild and repaint
                // the window.
                DestroyHandle();

            }

            public virtual void Close()
            {
                Hide();
                Dispose();
            }

            private void CreateWindowOnly()
            {
                // The lock is static, so creation is serialised across all FloatingWindow
                // instances, and the handle is checked again inside the lock.
                lock (_lockRoot)
                {
                    if (Handle == System.IntPtr.Zero)
                    {
                        CreateParams createParameters = new CreateParams();
                        createParameters.Caption = "FloatingNativeWindow";

                        int left = _location.X;
                        int top = _location.Y;

                        //ensure visible within the current screen
                        Screen currentScreen = Screen.FromHandle(Handle);
                        // Keeps the window within the bounds of the screen found for it by pulling
                        // it back from the right and bottom edges.
                        if (left + _size.Width > currentScreen.Bounds.Width)
                        {
                            left = currentScreen.Bounds.Width - _size.Width;

                        }
                        if (top + _size.Height > currentScreen.Bounds.Height)
                        {
                            top = currentScreen.Bounds.Height - _size.Height;
                        }
                        _location = new System.Drawing.Point(left, top);

                        Size size = _size;
                        createParameters.X = left;
                        createParameters.Y = top;
						createParameters.Height = size.Height;
						createParameters.Width = size.Width;
                        createParameters.Parent = IntPtr.Zero;
                        uint defStyle = 0x80000000;
                        createParameters.Style = (int)defStyle;
                        createParameters.ExStyle = 0x08000000 | 0x80000 | 0x80 | 0x20 | 0x00000008;
                        CreateHandle(createParameters);
                        // A new layered window shows nothing until UpdateLayeredWindow supplies
                        // the bitmap holding the current _rect.
                        UpdateLayeredWindow();
                    }
                }

            }

            private void PerformWmPaint_WmPrintClient(ref Message m, bool isPaintMessage)
            {
                Win32API.PAINTSTRUCT ps = new Win32API.PAINTSTRUCT();
                // For WM_PRINTCLIENT the target DC arrives in WParam. BeginPaint and EndPaint pair
                // up only for WM_PAINT.
                IntPtr hdc = isPaintMessage ? Win32API.BeginPaint(m.HWnd, ref ps) : m.WParam;

                var formrectangle = new Win32API.Rect();
                Win32API.GetWindowRect(Handle, ref formrectangle);
                // The window's size is taken from its screen rectangle and used as the size of the
                // offscreen bitmap.
                var printBounds = new System.Drawing.Rectangle(0, 0, formrectangle.right - formrectangle.left, formrectangle.bottom - formrectangle.top);

                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHdc(hdc))
                {
                    // Paints into an offscreen bitmap first, then copies it to the DC unscaled at
                    // the origin.
                    var printBitmap = new Bitmap(printBounds.Width, printBounds.Height);
                    using (var printGraphics = System.Drawing.Graphics.FromImage(printBitmap))
                    {
                        PerformPaint(new PaintEventArgs(printGraphics, printBounds));
                    }

                    g.DrawImageUnscaled(printBitmap, 0, 0);
                }

                if (isPaintMessage)
                {
                    Win32API.EndPaint(m.HWnd, ref ps);
                }
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == 0x000F)
                {
                    // WM_PAINT
                    PerformWmPaint_WmPrintClient(ref m, true);
                    return;
                }
                if (m.Msg == 0x0318)
                {
                    // WM_PRINTCLIENT
                    PerformWmPaint_WmPrintClient(ref m, false);
                    return;
                }

                base.WndProc(ref m);
            }

            protected virtual void SetBoundsCore(int x, int y, int width, int height)
            {
                // Does nothing when the bounds are unchanged. X, Y, Width and Height read the
                // cached fields, not the live window.
                if (X != x || Y != y || Width != width || Height != height)
                {
                    if (Handle != System.IntPtr.Zero)
                    {
                        uint defFlags =
                                    (uint)Win32API.SetWindowPosFlags.SWP_NOACTIVATE |
                                    (uint)Win32API.SetWindowPosFlags.SWP_NOZORDER;

                        uint flags = defFlags;
                        // Adds SWP_NOMOVE or SWP_NOSIZE for whichever part stays the same. Moving
                        // from (0,0) to (10,0) at the same size sends SWP_NOSIZE.
                        if (X == x && Y == y)
                        {
                            flags |= (uint)Win32API.SetWindowPosFlags.SWP_NOMOVE;
                        }
                        if (Width == width && Height == height)
                        {
                            flags |= (uint)Win32API.SetWindowPosFlags.SWP_NOSIZE;
                        }
                        Win32API.SetWindowPos(Handle, 0, x, y, width, height, (int)flags);
                    }
                    else
                    {
                        // Without a handle these setters only store the values that
                        // CreateWindowOnly later uses.
                        Location = new Point(x, y);
                        Size = new Size(width, height);
                    }
                }
            }

            public virtual Point Location
            {
                get { return _location; }
                set
                {
                    if (Handle != System.IntPtr.Zero)
                    {

                        SetBoundsCore(value.X, value.Y, _size.Width, _size.Height);
                        Win32API.Rect r = new Win32API.Rect();
                        Win32API.GetWindowRect(Handle, ref r);
                        // Reads back where Windows actually placed the window so the cached
                        // location matches it, then repaints.
                        _location = new System.Drawing.Point(r.left, r.top);
                        UpdateLayeredWindow();

                    }
                    else
                    {
                        _location = value;
                    }
                }
            }

            public virtual System.Drawing.Size Size
            {
                get { return _size; }
                set
                {
                    if (Handle != System.IntPtr.Zero)
                    {
                        SetBoundsCore(_location.X, _location.Y, value.Width, value.Height);
                        Win32API.Rect r = new Win32API.Rect();
                        Win32API.GetWindowRect(Handle, ref r);
                        _size = new System.Drawing.Size(r.right - r.left, r.bottom - r.top);
                        UpdateLayeredWindow();
                    }
                    else
                    {
                        _size = value;
                    }


                }
            }

            public int Height
            {
                get { return _size.Height; }
                // Unlike Size, the Width and Height setters only change the cached size; they
                // neither resize a live window nor repaint it.
                set { _size = new Size(_size.Width, value); }
            }

            public int Width
            {
                get { return _size.Width; }
                set { _size = new Size(value, _size.Height); }
            }

            public int X
            {
                get { return _location.X; }
                // X and Y go through Location, so they do move a live window.
                set { Location = new Point(value, Location.Y); }
            }

            public int Y
            {
                get { return _location.Y; }
                set { Location = new Point(Location.X, value); }
            }
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            private void Dispose(bool disposing)
            {
                // The flag makes repeated Dispose or Close calls destroy the handle only once.
                if (!_disposed)
                {
                    DestroyHandle();
                    _disposed = true;
                }
            }


            #endregion
            //////////////////////////////////////////////////////////////////////////
        }
    }
}
