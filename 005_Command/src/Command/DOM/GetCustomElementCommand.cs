/*
 * Resolves a target element either by its id or by a tag, type and index DOM search, then finds
 * the custom object for that element and reports the object's DOM path and identification.
 * LoadFieldsFromDictionary clears every lookup field and then fills either the id or the
 * tag/type/index triple, never both. Execute does the actual lookup and catches any exception, so
 * a message that cannot be matched produces a failed result rather than an exception. Success
 * requires the custom object's name to be a key in the identification map; otherwise IsSuccess
 * stays false, though the DOM path may already be set.
 */
using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using DOMPath = Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    public class GetCustomElementCommand : CommandBase
    {
        public const string ActionName = "GetCustomElement";
        public const string ID = "id";
        static log4net.ILog _logger = log4net.LogManager.GetLogger(typeof(GetCustomElementCommand));
        private Result.ResultBase _result;
        private string _id;
        private IHTMLElement _element = null;
        private string _domAttributeTag = "";
        private int _domAttributeIndex = -1;
        private string _domAttributeType = "";
        public override string Name
        {
            get
            {
                return ActionName;
            }
        }

        /// <summary>
        /// Every lookup field is cleared first, so an instance reused for a second message keeps
        /// neither the id nor the search triple of the first one. When an "id" key is present, the
        /// tag, index and type keys are ignored entirely.
        /// </summary>
        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);
            
            _id = null;
            _element = null;
            _domAttributeTag = "";
            _domAttributeIndex = -1;
            _domAttributeType = "";
            if (attributes.ContainsKey(ID))
            {
                _id = attributes[ID];
               

            }
            else 
            {
                if (attributes.ContainsKey(DOM_ATTRIBUTE_TAG))
                {
                    _domAttributeTag = attributes[DOM_ATTRIBUTE_TAG];
                }
                if (attributes.ContainsKey(DOM_ATTRIBUTE_INDEX))
                {
                    // Int32.Parse throws on a non-numeric index, and that exception leaves this
                    // method; the default of -1 survives only when the key is absent.
                    _domAttributeIndex = Int32.Parse(attributes[DOM_ATTRIBUTE_INDEX]);
                }
                if (attributes.ContainsKey(DOM_ATTRIBUTE_TYPE))
                {
                    _domAttributeType = attributes[DOM_ATTRIBUTE_TYPE];
                }
                
            }

        }
       

        public override Result.ResultBase Execute()
        {
            // IsSuccess starts false and is set to true only after an identification is found, so
            // any early exit or caught exception returns a failed result.
            _result = new Result.ResultBase();
            _result.Source = this;
            _result.IsSuccess = false;
            try
            {
                // looked up here, not while the message is parsed: a failure is answered, not dropped
                _element = _id != null ? (this.Document as IHTMLDocument3).getElementById(_id)
                    : DOMPath.DOMPathSearcher.SearchElement(this.Document, _domAttributeTag, _domAttributeType, _domAttributeIndex);
                var e = (IHTMLElement)_element;
                if (e != null)
                {
                    // The found object supplies two things: its Name is used as the
                    // identification-map key, and its Value is the element whose DOM path is
                    // reported.
                    var no = DOMPath.DOMPathSearcher.FindCustomObject(e);

                    var hh = no.Value as IHTMLElement;
                    // The DOM path is set before the map check, so a result with IsSuccess false
                    // can still carry a path.
                    _result.DOMPath = DOMPath.DOMPathCreator.GenerateDomPath(hh, true);


                    if (DataObject.Identifications.IdentificationMap.ContainsKey(no.Name))
                    {
                        _result.Identification = DataObject.Identifications.IdentificationMap[no.Name];
                        _result.RootElement = hh;
                        _result.TreeNodes.Add(hh);
                        _result.IsSuccess = true;
                    }


                }
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, such as a Document that is not an IHTMLDocument3
                // when searching by id, is only logged at debug level, and the failed result is
                // returned.
                _logger.Debug(ex);
            }


            return _result;
        }
    }
}
