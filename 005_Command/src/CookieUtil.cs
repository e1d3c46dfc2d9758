/*
 * Deletes the browser cookies of every document that the recorder or the player is tracking.
 * ResetCookies picks the recorder's or the player's collectors from the status it is given. For
 * each document it marshals a call onto that browser's UI container thread through
 * DelCookieWrapper. DelCookie then re-writes each cookie with an expiry five years in the past. It
 * does this for every prefix of the page path and every suffix of the host name, so a cookie set
 * with any of those path or domain attributes is matched.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;

using mshtml;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public class CookieUtil
    {
        private static ILog _logger = LogManager.GetLogger(typeof(CookieUtil));
        /// <summary>
        /// Separator used by GetCookieNames and GetCookie; DelCookie splits on "; " instead, so its
        /// entries carry no leading space.
        /// </summary>
        private const string COOKIE_SEPERATOR = ";";

        /// <summary>
        /// Removes the cookies of all document objects tracked by the recorder or the player.
        /// </summary>
        /// <param name="status">
        /// Specifies whether the recorder's or the player's document objects are used.
        /// </param>
        public static void ResetCookies(IEManager.BHOStatus status)
        {
            try
            {
                // Any status other than RECORD or PLAYBACK leaves the cookies untouched.
                switch (status)
                {

                    case IEManager.BHOStatus.RECORD:

                        foreach (BrowserActionCollector browserActionCollector in IEManager.Instance.ActionRecorder.BrowserActionCollectors)
                        {

                            foreach (DOMActionCollector domActionCollector in browserActionCollector.DOMActionCollectors)
                            {
                                // The container is looked up by the collector's browser index, so
                                // UIContainers must hold an entry for every index in use.
                                ContainerControl cc = IEManager.UIContainers[browserActionCollector.BrowserIndex];
                                // Invoke spreads its argument array over the delegate's
                                // parameters, so the outer array supplies the single parameter and
                                // the inner array is what DelCookieWrapper receives and unpacks.
                                cc.Invoke(new IEManager.ParametersUIJob(DelCookieWrapper), new Object[] { new object[] { domActionCollector.Document } });
                            }

                        }
                        break;

                    case IEManager.BHOStatus.PLAYBACK:

                        // The player's collection is locked for the whole walk, including the
                        // blocking Invoke calls; the recorder's collection is walked without a
                        // lock.
                        lock (IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
                        {
                            foreach (BrowserActionPlayer browserActionPlayer in IEManager.Instance.ActionPlayer.BrowserActionPlayerCollection)
                            {

                                foreach (DOMActionPlayer domActionPlayer in browserActionPlayer.DOMActionPlayers)
                                {
                                    ContainerControl cc = IEManager.UIContainers[browserActionPlayer.BrowserIndex];
                                    cc.Invoke(new IEManager.ParametersUIJob(DelCookieWrapper), new Object[] { new object[] { domActionPlayer.Document } });
                                }
                            }
                        }
                        break;

                    default:
                        // Nothing
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure for one document stops the walk, so later documents keep their
                // cookies; the error is only logged at debug level.
                _logger.Debug("Error reset cookies", e);
            }


        }

        #region private methods
        private static void AddTempCookie(IHTMLDocument2 document)
        {
            // A DateTime tick is 100 ns, so 8,640,000,000 ticks is 864 seconds after the current
            // UTC time; "R" formats it as an RFC 1123 date for the expires attribute.
            DateTime expiryDate = new DateTime(DateTime.UtcNow.Ticks + 8640000000L);
            String cookieString = "tempcookie= tempcookie; expires = " + expiryDate.ToString("R");
            document.cookie = cookieString;
        }

        private static List<String> GetCookieNames(String cookieString)
        {
            List<String> cookieNames = new List<String>();
            // A null string, or one whose first "=" is at position 0 or absent, yields an empty
            // list.
            if (cookieString != null && cookieString.IndexOf("=") > 0)
            {
                String[] cookies = cookieString.Split(COOKIE_SEPERATOR.ToCharArray());
                String name;
                foreach (String cookie in cookies)
                {
                    if (cookie.IndexOf("=") > 0)
                    {
                        // Only the text before the first "=" is kept; with ";" as separator, names
                        // after the first keep their leading space, e.g. "a=1; b=2" gives "a" and
                        // " b".
                        name = cookie.Split("=".ToCharArray())[0];
                        cookieNames.Add(name);
                    }
                }
            }
            return cookieNames;
        }

        private static String GetCookie(IHTMLDocument2 document, String name)
        {
            // Returns null for a null document or name, and also when no entry's name matches
            // exactly.
            if ((document == null) || (name == null))
                return null;
            String cookies = document.cookie;
            String[] ck = cookies.Split(COOKIE_SEPERATOR.ToCharArray());
            foreach (String c in ck)
            {
                if (c.IndexOf("=") > 0)
                {
                    if (c.Split("=".ToCharArray())[0].Equals(name))
                        return c.Split("=".ToCharArray())[1];
                }
            }
            return null;
        }

        // wrapper for invoking DelCookie
        public static Object DelCookieWrapper(Object param)
        {
            // The parameter must be an object array whose first element is the document; the empty
            // string return satisfies the delegate's return type.
            DelCookie((IHTMLDocument2)((Object[])param)[0]);
            return "";
        }

        /*
         * Removes all cookies for a particular path (and all super-paths).
         */
        private static void DelCookie(IHTMLDocument2 document)
        {
            try
            {
                if ((document != null))
                {
                    IHTMLWindow2 currentWindow = document.parentWindow;
                    if (document.cookie != null)
                    {

                        // document.cookie lists only name=value pairs, so each entry can be
                        // written back as-is with an added expires attribute.
                        string[] cookies = document.cookie.Split(new String[] { "; " }, StringSplitOptions.RemoveEmptyEntries);
                        int j = 0;
                        for (int index = 0; index < cookies.Length; index++)
                        {
                            if (cookies[index] != null && cookies[index].Trim() != "")
                                j += 1;
                            if (cookies[index] == null || cookies[index].Trim() == "")
                                continue;

                            // remove cookie
                            document.cookie = cookies[index] + "; expires=" + DateTime.Now.Subtract(TimeSpan.FromDays(365 * 5)).ToString("R");

                            string paths = currentWindow.location.pathname;
                            while (paths != null && paths.Trim() != "")
                            { // while there is another path to be removed.
                                document.cookie = cookies[index] + "; path=" + paths + "; expires=" + DateTime.Now.Subtract(TimeSpan.FromDays(365 * 5)).ToString("R");
                                // ".$" removes the last character, so "/a/b" is tried as "/a/b",
                                // "/a/", "/a" and "/" before the loop ends on an empty string.
                                paths = System.Text.RegularExpressions.Regex.Replace(paths, ".$", "");  // remove a character from the path
                            }

                            // A leading dot is added so that a cookie set for the domain is
                            // matched as well as one for the exact host.
                            String domain = "." + currentWindow.location.hostname;

                            while (domain != null && domain.Trim() != "")
                            {
                                document.cookie = cookies[index] + "; domain=" + domain + "; expires=" + DateTime.Now.Subtract(TimeSpan.FromDays(365 * 5)).ToString("R");

                                // The path walk is repeated for every domain value, since a cookie
                                // matches only when both its domain and its path agree.
                                paths = currentWindow.location.pathname;
                                while (paths != null && paths.Trim() != "")
                                {
                                    document.cookie = cookies[index] + "; domain=" + domain + "; path=" + paths + "; expires=" + DateTime.Now.Subtract(TimeSpan.FromDays(365 * 5)).ToString("R");
                                    paths = System.Text.RegularExpressions.Regex.Replace(paths, ".$", "");  // remove a character from the path
                                }

                                domain = System.Text.RegularExpressions.Regex.Replace(domain, "^(?:\\.|[^\\.]+)", "");
                            }
                        }
                    }
                }
                
            }
            catch (Exception e) {
                // Any COM or script failure leaves the remaining cookies of this document in
                // place.
                _logger.Error("Cannot clear session cookies", e);
            }
        }
        #endregion
    }
}
