/*
 * Parses XML strings in memory and keeps a process-wide map of identification records keyed by
 * their name attribute. IsIdentification never throws: it reports whether the text parses and has
 * an Identification root. LoadIdentification parses the text again, lets malformed XML throw, and
 * replaces any earlier record that has the same name. The map is shared static state:
 * ClearIdentification swaps in a new dictionary, and FirstIdentification reads whichever entry the
 * dictionary enumerates first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using System.Xml;
using log4net;
using System.IO;
using System.Windows.Forms;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
    class Identifications
    {
        /// <summary>
        /// Public and reassignable, so code that kept a reference to the old dictionary still sees
        /// the old entries after ClearIdentification runs.
        /// </summary>
        public static Dictionary<string, Identification> IdentificationMap = new Dictionary<string, Identification>();
        private static ILog _logger = LogManager.GetLogger(typeof(Identifications));

        public static bool IsIdentification(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, DTDs or external entities named in the text are not fetched while
            // the document loads.
            doc.XmlResolver = null;

            byte[] byteArray = Encoding.UTF8.GetBytes(xml);
            MemoryStream stream = new MemoryStream(byteArray);
            try
            {
                doc.Load(stream);
            }
            catch (Exception ex)
            {
                _logger.Debug("Identification format error.", ex);
                return false;
            }

            XmlNode docElement = doc.DocumentElement;

            // Only the root element's name is checked, so an Identification root with no name
            // attribute still returns true here.
            return docElement.Name.Equals("Identification");
        }

        public static void LoadIdentification(string xml)
        {
            Identification identification = new Identification();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;

            byte[] byteArray = Encoding.UTF8.GetBytes(xml);
            MemoryStream stream = new MemoryStream(byteArray);

            // Unlike IsIdentification, a parse error here propagates to the caller.
            doc.Load(stream);

            XmlNode docElement = doc.DocumentElement;

            if (docElement.Name.Equals("Identification"))
            {
                // A missing name attribute leaves the map untouched.
                if (docElement.Attributes["name"] == null )
                    return;

                identification.Name = docElement.Attributes["name"].Value;

                if(docElement.Attributes["isTableTest"] != null)
                    identification.IsTableTest = Boolean.Parse(docElement.Attributes["isTableTest"].Value);

                if(docElement.Attributes["isXmlTest"] != null)
                    identification.IsXmlTest = Boolean.Parse(docElement.Attributes["isXmlTest"].Value);
            }

            // Removing before adding means a second load of the same name replaces the earlier
            // record instead of throwing on a duplicate key.
            if (identification.Name != null && IdentificationMap.ContainsKey(identification.Name))
                IdentificationMap.Remove(identification.Name);
            if(identification.Name != null )
                IdentificationMap.Add(identification.Name, identification);
        }

        public static void ClearIdentification()
        {
            IdentificationMap = new Dictionary<string, Identification>();
        }

        public static Identification FirstIdentification
        {
            get
            {
                if (IdentificationMap != null)
                {
                    // Returns the entry for the first key in the dictionary's enumeration order,
                    // or null when the map is null or empty.
                    Dictionary<string, Identification>.KeyCollection.Enumerator enumerator = IdentificationMap.Keys.GetEnumerator();
                    if (enumerator.MoveNext())
                    {
                        return IdentificationMap[enumerator.Current];
                    }
                }
                return null;
            }
        }
    }
}
