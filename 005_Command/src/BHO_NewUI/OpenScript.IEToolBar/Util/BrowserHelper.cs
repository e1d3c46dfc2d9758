/*
 * Declares a RECT struct with integer left, top, right and bottom edges.
 */
namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
	public struct RECT
	{
		public int Left, Top, Right, Bottom;
	}
}
