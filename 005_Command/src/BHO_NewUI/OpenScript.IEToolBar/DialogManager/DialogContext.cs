/*
 * Groups string constants in two structs that carry no instance data: two dialog text kinds and
 * five action kinds. Being internal, they are visible only inside this assembly.
 */
using mshtml;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.DialogManager
{
	internal struct DialogTextType
	{
		public const string Normal = "Normal";
        public const string Password = "Password";
	}//DialogTextType

    internal struct ActionTypeEnum
    {
        public const string ButtonClick = "ButtonClick";
        public const string InputText = "InputText";
        public const string MouseClick = "MouseClick";
        public const string MouseDblClick = "MouseDblClick";
        public const string SelectText = "SelectText";
    }//ActionTypeEnum
}
