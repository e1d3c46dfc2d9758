/*
 * Forces a given window to the foreground, which Windows normally refuses to a process that does
 * not own the current foreground window. A single static ForceForeGroundWindow instance does the
 * work. Start ends any earlier instance, restores a minimized window and, if the window is not
 * already in front, attaches its thread's input to the foreground thread. If that is not enough,
 * it briefly sets the foreground lock timeout to zero. The input attachment stays until End, a
 * Terminate method or the finalizer detaches it, so each Start should be paired with one of them.
 */
using System;

using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using System.Diagnostics;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class FocusUtil
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(FocusUtil));

        public class ForceForeGroundWindow
        {
            /// <summary>
            /// These hold the one live instance; End uses _initialized to skip its work when
            /// nothing was started.
            /// </summary>
            static ForceForeGroundWindow _instance = null;
            static bool _initialized = false;

            /// <summary>
            /// The thread IDs are recorded only when AttachThreadInput succeeds, so InternalEnd
            /// detaches exactly the pair that was attached.
            /// </summary>
            int _foregroundThreadID;
            int _thisThreadID;
            IntPtr hwnd;

            /// <summary>
            /// The success flag from InternalStart is discarded, so the returned instance says
            /// nothing about whether the window reached the foreground.
            /// </summary>
            public static ForceForeGroundWindow Start(IntPtr hwnd)
            {
                End();
                _instance = new ForceForeGroundWindow(hwnd);
                _instance.InternalStart();
                _initialized = true;
                
                return _instance;
            }

            public static void End()
            {
                if (_initialized)
                {
                    if (_instance != null)
                    {
                        _instance.InternalEnd();
                        _instance = null;
                    }
                    _initialized = false;
                }
            }

            private bool _executedAttachThreadInput = false;

            private ForceForeGroundWindow()
            { }

            private ForceForeGroundWindow(IntPtr hwnd)
            {
                this.hwnd = hwnd;
                _executedAttachThreadInput = false;
            }
            private bool _isLastEnd = true;

            private bool InternalStart()
            {
                _logger.Debug("ForceForeGroundWindow Start");
                
                int foreID;
                int thisID;
                uint ptr1 = 0;
                uint ptr2 = 0;

                bool isSucceed = false;

                // if the browser window is minimized, set it back to normal (SW_RESTORE)
                if (Win32API.IsIconic(hwnd))
                {
                    bool ret = Win32API.ShowWindow(hwnd, 9);
                }

                if (Win32API.GetForegroundWindow().Equals(hwnd))
                {
                    isSucceed = true;
                }
                else
                {

                    // if win 2k/xp and above...
                    if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major > 4
                        || Environment.OSVersion.Platform == PlatformID.Win32Windows && (Environment.OSVersion.Version.Major > 4 || (Environment.OSVersion.Version.Major == 4 && Environment.OSVersion.Version.Minor > 0)))
                    {

                        isSucceed = false;

                        // Attaches input from the target window's thread to the thread owning the
                        // current foreground window, so they share input state and
                        // SetForegroundWindow is permitted.
                        foreID = Win32API.GetWindowThreadId(Win32API.GetForegroundWindow());
                        thisID = Win32API.GetWindowThreadId(hwnd);

                        if (Win32API.AttachThreadInput(thisID, foreID, 1))
                        {
                            _executedAttachThreadInput = true;
                            _foregroundThreadID = foreID;
                            _thisThreadID = thisID;

                            Win32API.BringWindowToTop((int)hwnd);
                            Win32API.SetForegroundWindow(hwnd);
                            // retrieve and check
                            isSucceed = Win32API.GetForegroundWindow().Equals(hwnd);
                        }

                        // Fallback path: ptr2 is 0, so the timeout is zeroed, and the value read
                        // into ptr1 is written back right after the attempt.
                        if (!isSucceed)
                        {
                            // get present lock timeout (SPI_GETFOREGROUNDLOCKTIMEOUT)
                            Win32API.SystemParametersInfo(0x2000u, 0, ref ptr1, 0);
                            // set lock timeout to zero (SPI_SETFOREGROUNDLOCKTIMEOUT, SPIF_SENDWININICHANGE)
                            Win32API.SystemParametersInfo(0x2001u, 0, new IntPtr(ptr2), 2u);
                            // bring browser to top
                            Win32API.BringWindowToTop((int)hwnd);
                            // try to set it to foreground again
                            Win32API.SetForegroundWindow(hwnd);
                            // now restore the original lock timeout
                            Win32API.SystemParametersInfo(0x2001u, 0, new IntPtr(ptr1), 2u);
                        }


                    }
                    else
                    {
                        // if above is not supported, simple method is used (win)
                        Win32API.BringWindowToTop((int)hwnd);
                        Win32API.SetForegroundWindow(hwnd);
                    }

                    // This final check decides the result for every branch, overriding any earlier
                    // value of isSucceed.
                    isSucceed = Win32API.GetForegroundWindow().Equals(hwnd);
                }

                _isLastEnd = false;
                return isSucceed;
            }

            /// <summary>
            /// Detaches only if this instance attached. It clears the static slot only while that
            /// slot still points at this instance, so ending an old instance cannot clear a newer
            /// one. Always returns true.
            /// </summary>
            private bool InternalEnd()
            {
                _logger.Debug("ForceForeGroundWindow End");
                if (_executedAttachThreadInput)
                {
                    Win32API.AttachThreadInput(_thisThreadID, _foregroundThreadID, 0);
                    _executedAttachThreadInput = false;
                }

                hwnd = IntPtr.Zero;
                if (_instance == this)
                {
                    _instance = null;
                    _initialized = false;
                }

                _isLastEnd = true;

                return true;
            }

            /// <summary>
            /// Covers instances dropped without End. Once InternalEnd has run,
            /// _executedAttachThreadInput is false, so the detach is not repeated.
            /// </summary>
            ~ForceForeGroundWindow()
            {
                InternalEnd();
            }
        }

        /// <summary>
        /// Leaves the attachment in place while playback is running.
        /// </summary>
        public static void TerminateForceForeGroundWindow()
        {
            if (!Core.IEManager.IsPlaybacking)
            {
                ForceForeGroundWindow.End();
            }
        }

        /// <summary>
        /// Ends unconditionally, regardless of playback. The unused object parameter lets it serve
        /// where a one-argument callback is expected.
        /// </summary>
        public static void TerminateForceForeGroundWindow(Object reserved)
        {
            ForceForeGroundWindow.End();
        }

    }
}
