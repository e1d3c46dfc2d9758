/*
 * Holds the fixed control strings that StringMessageHandler.OnMessage compares incoming IDE text
 * against, to answer a query or to switch the toolbar's status or recorder mode.
 */
using System.CodeDom.Compiler;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Core
{
    class ControlMessages
    {
        public const string QueryBrowser = "QUERY_BROWSER";
        public const string InvalidBrowser = "INVALID_BROWSER";
        public const string Record = "ACTION_RECORD";
        public const string Stop = "ACTION_STOP";
        public const string Playback = "ACTION_PLAYBACK";
        /// <summary>
        /// Also used as a prefix: OnMessage treats any text that starts with it, once the longer
        /// capture constants below have failed to match, as a capture request carrying a module
        /// name after one separator character.
        /// </summary>
        public const string Capture = "ACTION_CAPTURE";

        public const string CaptureObjectTest = "ACTION_CAPTURE_IS_OBJECTTEST";
        public const string CaptureTableTest = "ACTION_CAPTURE_TABLE_TEST";
        public const string CaptureXmlTest = "ACTION_CAPTURE_XML_TEST";
        public const string CaptureObjectDetailsView = "ACTION_CAPTURE_OBJECT_DETAILS_VIEW";

        public const string MessageIdle = "STATUS_IDLE";
        public const string TestConnection = "TestConnection";

        public const string RecordUserAction = "RecordUserAction";
        public const string RecordHTTPRequest = "RecordHTTPRequest";

        public const string HEART_BEAT_MESSAGE = "WEBDOM_HEART_BEATING";
    }
}
