using System;
using System.Collections.Generic;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    /// <summary>
    /// Abstract base for commands that locate one element by tag, type and index.
    /// LoadFieldsFromDictionary fills these from the index, tag and type attributes, and subclasses
    /// pass Tag, Type and INDEX to DOMPathSearcher.SearchElement. Path exposes a settable
    /// DOMPathNode.
    /// </summary>
    public abstract class DOMCommand : CommandBase
    {
        private const string _indexAttribute = "index";
        private const string _tagAttribute = "tag";
        private const string _typeAttribute = "type";

        protected DOMPathNode _objectPath;
        protected int _index;
        protected string _tag;
        protected string _type;
        public DOMPathNode Path
        {
            get { return _objectPath; }
            set { _objectPath = value; }
        }
        public int INDEX
        {
            get { return _index; }
        }
        public string Tag
        {
            get { return _tag; }
        }
        public string Type
        {
            get { return _type; }
        }

        public override void Load(MessageData message)
        {
            base.Load(message);
        }

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            if (attributes.ContainsKey(_indexAttribute))
            {
                // Int32.Parse throws on text that is not numeric or does not fit in an int.
                // Without the attribute, the index stays 0.
                _index = Int32.Parse(attributes[_indexAttribute].ToString());
            }

            if (attributes.ContainsKey(_tagAttribute))
            {
                _tag = attributes[_tagAttribute].ToString();
            }

            if (attributes.ContainsKey(_typeAttribute))
            {
                _type = attributes[_typeAttribute].ToString();
            }
        }
    }
}
