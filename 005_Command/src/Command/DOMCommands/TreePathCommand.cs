/*
 * Base for DOM commands that identify an element by a unique number and a path of child positions.
 * It parses both values from the command's attribute dictionary, and subclasses read them back
 * through UniqueId and TreePath after calling the base LoadFieldsFromDictionary.
 */
using System;
using System.Collections.Generic;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands
{
    public abstract class TreePathCommand : DOMCommand
    {
        #region Constants

        /// <summary>
        /// Custom OpenScript global attribute name for element unique id
        /// </summary>
        public const string OS_WEBDOM_ELEMENT_UNIQUE_ID = "OS_WEBDOM_ELEMENT_UNIQUE_ID";

        /// <summary>
        /// Custom OpenScript global attribute name for element tree path
        /// </summary>
        public const string OS_WEBDOM_ELEMENT_TREE_PATH = "OS_WEBDOM_ELEMENT_TREE_PATH";

        public const string DOM_ATTRIBUTE_ID = "DOM_ATTRIBUTE_ID";

        #endregion

        #region Members

        /// <summary>
        /// Stays 0 until it is loaded or set.
        /// </summary>
        private long _uniqueId = 0;

        /// <summary>
        /// Null until LoadFieldsFromDictionary runs; after that it is a list, possibly empty.
        /// </summary>
        private List<int> _treePath = null;

        #endregion

        #region Properties

        public long UniqueId
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public List<int> TreePath
        {
            get { return _treePath; }
            set { _treePath = value; }
        }

        #endregion

        #region Public Functions

        public override void LoadFieldsFromDictionary(Dictionary<string, string> attributes)
        {
            base.LoadFieldsFromDictionary(attributes);

            // Unlike the tree path, a non-numeric id is not caught here, so Int64.Parse throws.
            // When the key is absent, the earlier value is kept.
            if (attributes.ContainsKey(OS_WEBDOM_ELEMENT_UNIQUE_ID))
            {
                _uniqueId = Int64.Parse(attributes[OS_WEBDOM_ELEMENT_UNIQUE_ID]);
            }

            _treePath = new List<int>();

            if (attributes.ContainsKey(OS_WEBDOM_ELEMENT_TREE_PATH))
            {
                // The path is integers separated by underscores, so "0_2_5" becomes [0, 2, 5]. A
                // bad segment ends parsing, and the numbers already added stay: "0_x_5" yields
                // [0].
                try
                {
                    string[] pathArray = attributes[OS_WEBDOM_ELEMENT_TREE_PATH].Split('_');

                    foreach (string node in pathArray)
                    {
                        _treePath.Add(Int32.Parse(node));
                    }
                }
                catch (Exception)
                {

                }
            }

        }

        #endregion
    }
}
