/*
 * An incoming stop-playback message that keeps its id and ignores root.
 */
namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
  public class SMStopPlayback : SiebelMessage
  {
    public SMStopPlayback(int id, System.Xml.XmlElement root): base(id){}
  }
}
