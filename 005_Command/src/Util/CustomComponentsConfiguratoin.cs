/*
 * Holds the list of component type names to ignore. The list starts from a built-in set of layout
 * component names. Configure adds names read from an XML file next to the assembly, and
 * ShouldBeIgnored tests a type name against the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    class CustomComponentsConfiguratoin
    {

        #region fields

        /// <summary>
        /// File name appended to the assembly directory to locate the configuration.
        /// </summary>
        private const string _configPath = "ignoreComponents.xml";

        /// <summary>
        /// Built-in names copied into the list by the ComponentsToBeIgnore getter.
        /// </summary>
        private static String[] LAYOUT_COMPONENTS = {
        "ADFPanelSplitter",
        "ADFPage",
        "ADFMessage",
        "ADFMessages",
        "ADFNoteWindow",
        "ADFPanelAccordion",
        "ADFPanelBox",
        "ADFPanelList",
        "ADFPanelTabbed",
        "ADFShowDetailHeader"
        };

        private static List<string> _componentsToBeIgnore = new List<string>();
        private static ILog _logger = LogManager.GetLogger(typeof(CustomComponentsConfiguratoin));

        #endregion

        #region Properties
        // Get function
        public static List<string> ComponentsToBeIgnore
        {
            get
            {
                // The built-in names are added only while the list is empty; if Configure has
                // already added entries, reading the property does not add them.
                if (_componentsToBeIgnore.Count == 0)
                {
                    foreach(String label in LAYOUT_COMPONENTS)
                    {
                        _componentsToBeIgnore.Add(label);
                    }             
                }
                return _componentsToBeIgnore;
            }
        }

        #endregion
                
        #region Public methods
        public static bool ShouldBeIgnored(String compType)
        {
            if (compType != null)
            {
                // Checks the backing list directly, so the built-in names count only after the
                // ComponentsToBeIgnore getter has filled it; a null type is never ignored.
                if (_componentsToBeIgnore.Contains(compType))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
                      
        #region private methods
        
        /// <summary>
        /// Expected file shape: a root element named "components" with child elements named
        /// "component", each holding one type name as its text.
        /// </summary>
        private static string ROOT_TAG = "components";
        private static string CHILD_TAG = "component";

        public static void Configure()
        {
            SetupSingleLogConfiguration();
        }

        private static void SetupSingleLogConfiguration()
        {
        
            try
            {            
                String filePath = FileUtil.GetAssemblyDirectory();
                // Ensures a trailing separator so the file name can be appended directly.
                if (!filePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    filePath = filePath + Path.DirectorySeparatorChar;
                }
                String fullPath = Path.GetFullPath(filePath);
                XmlDocument document = new XmlDocument();
                // A null resolver stops the XML loader from fetching external DTDs or entities
                // referenced by the file.
                document.XmlResolver = null;
                document.Load(fullPath + _configPath);
                XmlNode root = document.DocumentElement;
                // If the root element has another name, nothing is added; children with other
                // names are skipped.
                if (root.Name.Equals(ROOT_TAG))
                {
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name.Equals(CHILD_TAG))
                        {
                            // Each call appends without checking for duplicates, so running
                            // Configure twice lists each name twice.
                            _componentsToBeIgnore.Add(node.InnerText);
                        }
                    }
                }                
            }
            catch (Exception exp)
            {
                // A missing or malformed file is logged only at debug level and leaves the list as
                // it was.
                _logger.Debug("Load costomer configuration file failed.", exp);
            }

            }
        
	
        #endregion

    }
}
