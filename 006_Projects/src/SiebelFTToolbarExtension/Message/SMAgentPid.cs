/*
 * Builds an outgoing message that passes the fixed value 3 to the SiebelMessage base and
 * serialises one process id as a PID tag.
 */
using XmlUtil = Oracle.GALDELIX.OpenScript.IEToolBar.Util.XmlUtil;
namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{
    public class SMAgentPid : SiebelMessage
    {
        private int m_pid;
        public SMAgentPid(int pid): base(3)
        {
            m_pid = pid;
        }
        protected override string getContents()
        {
            return XmlUtil.XMLTag(TAG_PID, m_pid.ToString());
        }
    }
}
