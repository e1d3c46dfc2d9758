/*
 * Turns link targets from a page into absolute URLs based on the page's IHTMLLocation, tests a URL
 * against an expected value by exact, regular-expression or wildcard matching, percent-escapes a
 * URL's query, and compares two URLs after System.Uri normalisation. All members are static and
 * keep no mutable state.
 */
using System;
using System.Text;

using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using mshtml;
using log4net;
using System.Text.RegularExpressions;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    public sealed class URLUtil
    {
        private static ILog _logger = LogManager.GetLogger(typeof(URLUtil));
        public const string BLANK_URL = "about:blank";
        private const string _httpPrefix = "http://";
        private const string _httpsPrefix = "https://";
        private const string _httpDefaultPort = "80";
        private const string _sprit = "/";
        private const string _doubleSprit = "//";
        private const string _colon = ":";
        private const string _questionMark = "?";
        private const string _semicolon = ";";

        /// <summary>
        /// Resolves the URL by hand in four cases. An empty value gives about:blank. An http or
        /// https URL is returned unchanged. A protocol-relative URL takes the page protocol. A
        /// root-relative URL takes protocol, host and port. Anything else is appended to the page
        /// path up to its last slash.
        /// </summary>
        public static string GetAbsoluteUrl(IHTMLLocation parentLocation, string url)
        {
            if (url == null || "".Equals(url))
                return BLANK_URL;

            else if (url.StartsWith(_httpPrefix) || url.StartsWith(_httpsPrefix))
            {
                return url;
            }
            else if (url.StartsWith(_doubleSprit))
            {
                return parentLocation.protocol + url;
            }
            else if (url.StartsWith(_sprit))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(parentLocation.protocol);
                sb.Append(_doubleSprit);
                sb.Append(parentLocation.hostname);
                if (!_httpDefaultPort.Equals(parentLocation.port) && !string.IsNullOrEmpty(parentLocation.port))
                {
                    sb.Append(_colon).Append(parentLocation.port);
                }
                sb.Append(url);
                return sb.ToString();
            }
            else
            {
                string href = parentLocation.href;
                int cut = href.IndexOfAny(new char[] { '?', '#' });
                if (cut >= 0)
                {
                    href = href.Substring(0, cut);
                }
                href = href.Substring(0, href.LastIndexOf(_sprit) + 1);
                return href + url;
            }
        }

        public static string GetAbsoluteUrlFT(IHTMLLocation parentLocation, string url)
        {
            if (url == null || "".Equals(url))
                return BLANK_URL;

            else if (url.StartsWith(_httpPrefix) || url.StartsWith(_httpsPrefix))
            {
                return url;
            }
            else
            {
                // System.Uri resolves the relative URL, including "../" segments. The constructor
                // throws if the page href is not a valid absolute URI.
                Uri ParentUri = new Uri(parentLocation.href);
                Uri FullUri = new Uri(ParentUri, url);

                return FullUri.AbsoluteUri;
            }
        }

        public enum MatchOption : uint
        {
            Exact,
            RegEx,
            Wildcard
        }

        public static bool TestURL(string url, string expectedUrl, MatchOption type)
        {
            if (url == null || expectedUrl == null) return false;
            switch (type)
            {
                case MatchOption.Exact:
                    // Ordinal, case-sensitive equality.
                    return url.Equals(expectedUrl);
                case MatchOption.RegEx:
                    try
                    {
                        // The pattern may match anywhere in the URL unless it carries its own
                        // anchors. An invalid pattern returns false.
                        Regex regex = new Regex(expectedUrl);
                        Match match = regex.Match(url);
                        return match.Success;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                case MatchOption.Wildcard:
                    expectedUrl = "^" + Regex.Escape(expectedUrl).Replace("\\*", "(.*)").Replace("\\?", "(.?)") + "$";
                    try
                    {
                        Regex regex = new Regex(expectedUrl);
                        Match match = regex.Match(url);
                        return match.Success;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
            }

            return false;
        }

        public static string EncodeQueryString(string url)
        {
            // Uri.Query returns the query escaped and starting with '?'. The text from the first
            // '?' onward is replaced with it, e.g. "?a=b c" becomes "?a=b%20c".
            Uri uri = new Uri(url);
            string query = uri.Query;
            int q = url.IndexOf("?");
            if (q > 0)
            {
                url = url.Replace(url.Substring(q),query);
            }
            return url;
        }


        public static bool CompareUrl(string url1, string url2)
        {
            Uri uri1 = new Uri(url1);
            Uri uri2 = new Uri(url2);
            return Uri.Compare(uri1, uri2, UriComponents.AbsoluteUri, UriFormat.UriEscaped, StringComparison.Ordinal) == 0;
        }
    }
}
