/*
 * An incoming message that keeps only its id and ignores the XML root.
 */
namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    public class SMClose : SiebelMessage
    {
        public SMClose(int id, System.Xml.XmlElement root) : base(id){
        }
    }
}
