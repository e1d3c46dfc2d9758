using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Playback;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    /// <summary>
    /// Base class of the commands the IDE sends: each one runs on a document of a browser window
    /// and answers with a ResultBase.
    /// </summary>
    public abstract class CommandBase : MessageBase
    {
        #region Message Attributes Constant Names
        public const string AttrWindowIndex = "WindowIndex";
        public const string AttrDocumentIndex = "DocumentIndex";
        public const string AttrAsync = "Async";
        public const string DOM_ATTRIBUTE_TAG = "tag";
        public const string DOM_ATTRIBUTE_INDEX = "index";
        public const string DOM_ATTRIBUTE_TYPE = "type";
        #endregion

        private int _windowIndex;
        private int _documentIndex;
        private bool _async;

        /// <summary>
        /// Runs the command and returns its result.
        /// </summary>
        public abstract ResultBase Execute();

        public int WindowIndex
        {
            get { return _windowIndex; }
            set { _windowIndex = value; }
        }

        public int DocumentIndex
        {
            get { return _documentIndex; }
            set { _documentIndex = value; }
        }

        /// <summary>
        /// An async command's result is sent later, by ActionPlayer.HandleAsyncResult.
        /// </summary>
        public bool Async
        {
            get { return _async; }
        }

        public string SuccessfulMessage
        {
            get { return Name + " succeeded"; }
        }

        public string FailedMessage
        {
            get { return Name + " failed"; }
        }

        /// <summary>
        /// The player of the window during playback, else null.
        /// </summary>
        public BrowserActionPlayer BrowserPlayer
        {
            get
            {
                ActionPlayer player = IEManager.Instance.ActionPlayer;
                if (!IEManager.IsPlaybacking || player == null
                    || WindowIndex < 0 || WindowIndex >= player.BrowserActionPlayerCollection.Count)
                {
                    return null;
                }
                return player.BrowserActionPlayerCollection[WindowIndex];
            }
        }

        /// <summary>
        /// The collector of the window while recording or capturing, else null.
        /// </summary>
        public BrowserActionCollector BrowserCollector
        {
            get
            {
                ActionRecorder recorder = IEManager.Instance.ActionRecorder;
                if (recorder == null || WindowIndex < 0 || WindowIndex >= recorder.BrowserActionCollectors.Count)
                {
                    return null;
                }
                return recorder.BrowserActionCollectors[WindowIndex];
            }
        }

        /// <summary>
        /// The document DocumentIndex of the window WindowIndex, from the player during playback and from the recorder otherwise.
        /// </summary>
        public IHTMLDocument2 Document
        {
            get
            {
                if (IEManager.IsPlaybacking)
                {
                    BrowserActionPlayer browserPlayer = BrowserPlayer;
                    if (browserPlayer == null || DocumentIndex < 0 || DocumentIndex >= browserPlayer.DOMActionPlayers.Count)
                    {
                        return null;
                    }
                    return browserPlayer.DOMActionPlayers[DocumentIndex].Document;
                }
                else
                {
                    BrowserActionCollector browserCollector = BrowserCollector;
                    if (browserCollector == null || DocumentIndex < 0 || DocumentIndex >= browserCollector.DOMActionCollectors.Count)
                    {
                        return null;
                    }
                    return browserCollector.DOMActionCollectors[DocumentIndex].Document;
                }
            }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(AttrWindowIndex))
            {
                if (!Int32.TryParse(attributes[AttrWindowIndex], out _windowIndex))
                {
                    _windowIndex = -1;
                }
            }

            if (attributes.ContainsKey(AttrDocumentIndex))
            {
                if (!Int32.TryParse(attributes[AttrDocumentIndex], out _documentIndex))
                {
                    _documentIndex = -1;
                }
            }

            if (attributes.ContainsKey(AttrAsync))
            {
                Boolean.TryParse(attributes[AttrAsync], out _async);
            }
        }
    }
}
