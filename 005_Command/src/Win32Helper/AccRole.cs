using System;
using System.Windows.Forms;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper
{
    /// <summary>
    /// The MSAA roles (oleacc ROLE_SYSTEM_*) that the toolbar and its extensions tell apart.
    /// </summary>
    public class AccRole
    {
        public enum RoleType
        {
            None = 0,
            MenuBar = 0x02,
            MenuPopup = 0x0B,
            MenuItem = 0x0C,
            Pane = 0x10,
            Table = 0x18,
            List = 0x21,
            ListItem = 0x22,
            StaticText = 0x29,
            Text = 0x2A,
            PushButton = 0x2B,
            CheckButton = 0x2C,
            RadioButton = 0x2D,
            ComboBox = 0x2E,
            SpinButton = 0x34,
            ButtonDropDown = 0x38,
            SplitButton = 0x3E
        }

        /// <summary>
        /// The role type of an accRole value; None for a role the toolbar does not tell apart.
        /// </summary>
        public static RoleType GetRole(int role)
        {
            return Enum.IsDefined(typeof(RoleType), role) ? (RoleType)role : RoleType.None;
        }

        /// <summary>
        /// The name of an accRole value (the names of AccessibleRole: "PushButton", "ListItem", ...).
        /// </summary>
        public static string GetRoleStr(int role)
        {
            return ((AccessibleRole)role).ToString();
        }
    }
}
