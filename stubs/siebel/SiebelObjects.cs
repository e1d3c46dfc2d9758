// Stands in for the Siebel application that the automation server drives: its objects, read from an XML file.
namespace SiebelStandIn
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// The objects of a Siebel application, an XML element each: the element's name is the object's class, its attributes are
    /// its properties (name, Value, IsEncrypted, ...) and "id" is the id of its element in the page. An object is named by its
    /// descriptor (ODS), the class and name of each object from the root: SiebApplication("Sales").SiebApplet("Account").SiebText("Name").
    /// The objects are used from the page's thread and from the callers' threads: each use takes the lock.
    /// </summary>
    internal class SiebelObjects
    {
        private readonly XmlDocument _xml = new XmlDocument { XmlResolver = null };

        internal SiebelObjects(string file)
        {
            _xml.Load(file);
        }

        private IEnumerable<XmlElement> All
        {
            get { return _xml.SelectNodes("//*").Cast<XmlElement>(); }
        }

        internal static string Ods(XmlElement o)
        {
            return (o.ParentNode is XmlElement ? Ods((XmlElement)o.ParentNode) + "." : "") + o.Name + "(\"" + o.GetAttribute("name") + "\")";
        }

        internal XmlElement ById(string id)
        {
            lock (_xml)
                return string.IsNullOrEmpty(id) ? null : All.FirstOrDefault(o => o.GetAttribute("id") == id);
        }

        internal XmlElement ByOds(string ods)
        {
            lock (_xml)
                return All.FirstOrDefault(o => Ods(o) == ods);
        }

        /// <summary>A property's value; null when the object has no such property.</summary>
        internal string Get(XmlElement o, string property)
        {
            lock (_xml)
                return property != null && o.HasAttribute(property) ? o.GetAttribute(property) : null;
        }

        internal void Set(XmlElement o, string property, string value)
        {
            lock (_xml)
                o.SetAttribute(property, value);
        }

        /// <summary>The data of an object: a row for each object in it, its name and its Value; null when it holds none.</summary>
        internal object[,] Data(XmlElement o)
        {
            lock (_xml)
            {
                List<XmlElement> rows = o.ChildNodes.OfType<XmlElement>().ToList();
                if (rows.Count == 0)
                    return null;
                object[,] data = new object[rows.Count, 2];
                for (int i = 0; i < rows.Count; i++)
                {
                    data[i, 0] = rows[i].GetAttribute("name");
                    data[i, 1] = rows[i].GetAttribute("Value");
                }
                return data;
            }
        }

        /// <summary>The classes of the objects: each with the properties that its objects have (the id aside) and the given methods.</summary>
        internal string Definitions(IEnumerable<string> methods)
        {
            StringBuilder xml = new StringBuilder("<ObjectDefinitions>");
            lock (_xml)
            {
                foreach (IGrouping<string, XmlElement> objects in All.GroupBy(o => o.Name))
                {
                    xml.Append("<Class name=\"").Append(objects.Key).Append("\">");
                    foreach (string property in objects.SelectMany(o => o.Attributes.Cast<XmlAttribute>()).Select(a => a.Name).Where(n => n != "id").Distinct())
                        xml.Append("<Property name=\"").Append(property).Append("\"/>");
                    foreach (string method in methods)
                        xml.Append("<Method name=\"").Append(method).Append("\"/>");
                    xml.Append("</Class>");
                }
            }
            return xml.Append("</ObjectDefinitions>").ToString();
        }
    }
}
