/*
 * Holds the string constants shared by the MSAA extension: the accessibility domain name, the
 * attribute keys used to describe and match accessible objects, and the Windows class names used
 * to recognise browser and system windows.
 */
namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension
{
    public class Constant
    {
        /// <summary>
        /// Same text as the AppType prefix that MSAAToolbarExtension tests case-insensitively in
        /// OnCommand and OnPlayAction, although those methods spell out the literal instead of
        /// using this constant.
        /// </summary>
        public const string DOMAIN_ACC = "Acc";
        public const string Attr_Name = "name";
        public const string Attr_Value = "value";
        public const string Attr_State = "state";
        public const string Attr_Role = "role";
        public const string Attr_Index = "index";
        public const string Attr_DefAction = "defaultAction";
        public const string Attr_Handle = "handle";
        public const string Attr_Description = "description";

        /// <summary>
        /// added attributes for matching msaa object
        /// </summary>
        public const string Attr_ParentHandle = "ParentHandle";
        public const string Attr_WindowIndex = "WindowIndex";
        public const string Attr_DocumentIndex = "DocumentIndex";
        public const string Attr_ParentTag = "ParentTag";
        public const string Attr_ParentType = "ParentType";
        public const string Attr_ParentIndex = "ParentIndex";

        /// <summary>
        /// ClassName of a window
        /// </summary>
        public const string IEFRAME = "IEFrame";
        /// <summary>
        /// These are compared with real window class names; MSAAObject.IsActiveX, for example,
        /// compares the root window's class with IEFRAME, ignoring case.
        /// </summary>
        public const string IESERVER = "Internet Explorer_Server";
        public const string IE_COMBOBOX = "Internet Explorer_TridentCmboBx";
        public const string IE_LISTBOX = "Internet Explorer_TridentLstBox";
        public const string COMBOLBOX = "ComboLBox";

        /// <summary>
        /// "#32768" and "#32770" are the standard Windows class names of popup menus and dialog
        /// boxes.
        /// </summary>
        public const string IE_CONTEXTMENU = "#32768";
        public const string DIALOG = "#32770";
        public const string IE_TAB = "TabWindowClass";
        public const string IE_SHELL = "Shell DocObject View";
        public const string IE_AUTOCOMPLETE = "Auto-Suggest Dropdown";
        public const string WB_ShellEmbedding = "Shell Embedding";
        public const string FORMS_CODE = "forms.engine.Main";

        /// <summary>
        /// Compared like the other class names: a window's class must equal this text exactly,
        /// apart from case where the caller ignores it.
        /// </summary>
        public const string IE_NOTIFICATION_BAR = "Frame Notification Bar";

    }
}
