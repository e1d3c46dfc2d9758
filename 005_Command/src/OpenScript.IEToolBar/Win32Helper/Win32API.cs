/*
 * Declares data types for Win32 window handling: ControlInfo pairs a ControlType with class and
 * text arrays and a count, two enums classify controls and dialogs, and SELFLAG mirrors the
 * IAccessible accSelect flags, which combine bitwise, for example TAKEFOCUS | TAKESELECTION = 0x3.
 */
using System.Drawing;
using System.Windows.Forms;
using Accessibility;

using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
	public struct ControlInfo
	{
		public ControlType _type;
		public string[] _class;
		public string[] _text;
		public int _count;
	}//ControlInfo

    public enum ControlType
    {
        Unknow,
        Button,
        Textbox,
        Password,
        Label,
        Link,
        Image,
        ComboBox,
        FolderFileView,
        CheckBox
    }
    public enum DialogType
    {
        Unknown,
        Alert,
        Confirm,
        Login,
        Download,
        SaveAs,
        Prompt
    }

    public enum SELFLAG
    {
        SELFLAG_NONE = 0,
        SELFLAG_TAKEFOCUS = 0x1,
        SELFLAG_TAKESELECTION = 0x2,
        SELFLAG_EXTENDSELECTION = 0x4,
        SELFLAG_ADDSELECTION = 0x8,
        SELFLAG_REMOVESELECTION = 0x10
    }
}
