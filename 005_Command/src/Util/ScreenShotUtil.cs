/*
 * Captures page images. An object exposing IViewObject draws itself into a new bitmap of a given
 * size, and the document overload sizes that bitmap to the client area of the browser's active IE
 * server window. SaveSnapshot writes a bitmap to disk as JPEG.
 */
using System;


using System.Drawing;
using System.Drawing.Imaging;


using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces;
using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using mshtml;

using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class ScreenShotUtil
    {
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(ScreenShotUtil));

        static readonly string _tempDir = System.Environment.GetEnvironmentVariable("TEMP");

        #region Common TakeSnapshot & SaveSnapshot method
        /// <summary>
        /// Returns null only for a null object. If the object lacks IViewObject or drawing fails,
        /// the error is logged and the bitmap is returned empty, as created. bmpRect's width and
        /// height set the image size.
        /// </summary>
        public static Bitmap TakeSnapshot(Object pUnknown, Rectangle bmpRect)
        {
            if (pUnknown == null)
                return null;
            Bitmap bmp = new Bitmap(bmpRect.Width, bmpRect.Height);
            Graphics g = Graphics.FromImage(bmp);
            try
            {
                IViewObject view = pUnknown as IViewObject;
                // face the Draw method
                view.Draw(DVASPECT.DVASPECT_CONTENT, -1, IntPtr.Zero, null, IntPtr.Zero, g.GetHdc(), new _RECTL(bmpRect), null, IntPtr.Zero, 0);
            }
            catch (Exception ex)
            {
                _logger.Error("When taking snapshot", ex);
            }

            g.Dispose();

            return bmp;
        }

        /// <summary>
        /// The capture starts at 0,0 and covers the client rectangle of the window that
        /// BrowserUtil.GetActiveIEServerHandle returns for handle.
        /// </summary>
        public static Bitmap TakeSnapshot(IHTMLDocument document, IntPtr handle)
        {
            IntPtr activeHandle = BrowserUtil.GetActiveIEServerHandle(handle);

            Win32API.Rect oRect = new Win32API.Rect();
            Win32API.GetClientRect(activeHandle, ref oRect);

            System.Drawing.Bitmap bmp = ScreenShotUtil.TakeSnapshot(document, new Rectangle(0, 0, oRect.Width, oRect.Height));

            return bmp;
        }

        /// <summary>
        /// A null path gets a generated unique .jpg name. The path is returned whether or not the
        /// save succeeded; failures are only logged.
        /// </summary>
        public static String SaveSnapshot(Bitmap bmp, String screenShotFilePath = null)
        {
            if (screenShotFilePath == null)
            {
                //Generate default Path
                screenShotFilePath = HTMLUtil.GenerateUniqueFileName("jpg");
            }

            try
            {
                bmp.Save(screenShotFilePath, ImageFormat.Jpeg);
            }
            catch (Exception ex)
            {
                _logger.Error("Create page snapshot file failed", ex);
            }

            return screenShotFilePath;
        }
        #endregion ~Common TakeSnapshot & SaveSnapshot method
    }
}
