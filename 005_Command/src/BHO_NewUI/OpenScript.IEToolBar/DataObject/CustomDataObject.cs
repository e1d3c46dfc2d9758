/*
 * Declares an And/Or enum and a struct holding the constant text EQUALS.
 */
using System.Xml.Xsl;
using System.Xml.XPath;


namespace Oracle.GALDELIX.OpenScript.IEToolBar.DataObject
{
	public enum PathLogicOperator
	{
		And, Or,
	};

	public struct PathOperator
	{
		public const string Equals = "EQUALS";
	}//struct PathOperator
}
