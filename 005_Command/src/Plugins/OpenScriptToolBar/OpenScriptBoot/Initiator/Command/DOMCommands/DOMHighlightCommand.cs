/*
 * Makes a page element blink so the user can see which element a command addresses. Execute runs
 * TwinkleElement when a document is present. TwinkleElement finds the element by the
 * CustomObjectId value from the attribute dictionary through getElementById, or else by tag, type
 * and index. It then runs three rounds of element focus, window focus, a 300 ms highlight and a
 * 250 ms pause after unhighlighting. The highlight state, meaning the last changed element and its
 * saved style, lives in fields passed by ref to DOMPathCap, so each UnHighlight can undo the
 * Highlight before it.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;
using static Oracle.GALDELIX.OpenScript.IEToolBar.DataObject.Identifications;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using System.Threading;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    internal class DOMHighlightCommand : DOMCommand
    {
        static ILog _logger = LogManager.GetLogger(typeof(DOMHighlightCommand));
        public const string ActionName = "DOMHighlight";
        private ElementStyle _lastElementStyle = new ElementStyle();
        private bool _isFocusElement = true;
        IHTMLElement _lastChangedElement = null;

        private const string _currentObjectColor = "#F91537";
        /// <summary>
        /// DOMPathCap.Highlight saves the element's style here. UnHighlight gets it back through
        /// the same ref, together with _lastChangedElement.
        /// </summary>
        private ElementStyle _lastMouseOverElementStyle = new ElementStyle();
        private const string CUSTOM_OBJECT_ID = "CustomObjectId";
        /// <summary>
        /// While this stays empty, TwinkleElement uses the tag, type and index search instead of
        /// getElementById.
        /// </summary>
        private string _customObjectId = "";

        public override string Name
        {
            get { return ActionName; }
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            if (attributes.ContainsKey(CUSTOM_OBJECT_ID))
            {
                _customObjectId = attributes[CUSTOM_OBJECT_ID].ToString();
            }
        }

        Result.ResultBase _result;

        public override Result.ResultBase Execute()
        {
            _result = new Result.ResultBase();
            _result.Source = this;
            // Success is reported even when Document is null or no element is found.
            _result.IsSuccess = true;
            if (Document != null)
            {
                _logger.Debug("DOMHighlightCommand:  Start  TwinkleElement() . ");
                TwinkleElement();
                
            }

            return _result;
        }
        /// <summary>
        /// Twinkle target element
        /// </summary>
        public void TwinkleElement()
        {
            IHTMLElement element = null;
            if (string.IsNullOrEmpty(_customObjectId))
            {
                element = DOMPathSearcher.SearchElement(Document, Tag, Type, INDEX);
            }
            else
            {
                element = (Document as IHTMLDocument3).getElementById(_customObjectId);
            }
            
            if (element != null)
            {
                // Three rounds (i = 3, 2, 1) of 300 ms plus 250 ms give about 1.65 s of blinking.
                // Thread.Sleep blocks the calling thread for all of that time.
                for (int i = 3; i >= 1; i--)
                {
                    FocusElement(element);
                    BlurElement(element);
                    Highlight(element);
                    Thread.Sleep(300);
                    UnHighlight(element);
                    Thread.Sleep(250);
                }
            } 
        }
         
        private void BlurElement(IHTMLElement element)
        {
            // Focuses the window that owns the element's document on a new STA thread. Join blocks
            // until that thread ends, so the highlight that follows starts only after the focus
            // call has returned.
            Thread thread = new Thread(() =>
            {
                IHTMLDocument2 doc = element.document as IHTMLDocument2;
                IHTMLWindow2 win = doc.parentWindow;
                win.focus();
            });    
             
            thread.SetApartmentState(ApartmentState.STA);   
            thread.Start(); 
            thread.Join(); //Wait until thread finished 
            
              
        }
      
        private void FocusElement(IHTMLElement element)
        {        
            Focus.FocusHTMLElement(WindowIndex, element, _isFocusElement);
        }
         
 
        private void Highlight(IHTMLElement element)
        {
            DOMPathCap.Highlight(this, ref element, ref _lastChangedElement, ref _lastMouseOverElementStyle, _currentObjectColor );
        }
         
        private void UnHighlight(IHTMLElement element)
        {
            DOMPathCap.UnHighlight(this, ref element, ref _lastChangedElement, ref _lastMouseOverElementStyle);
        }
        
    } 
  
}
