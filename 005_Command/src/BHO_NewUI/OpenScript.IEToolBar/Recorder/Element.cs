/*
 * Declares a struct of five style strings for an element and an enum of two recorder modes.
 */
namespace Oracle.GALDELIX.OpenScript.IEToolBar.Record
{
	public struct ElementStyle
	{
		public string _bgColor;
		public string _bgImage;
		public string _bgImg;
		public string _bdColor;
		public string _bdWidth;
	}//struct ElementStyle

	public enum RecorderModeType
	{
		UserAction,
		HttpRequest,
	}//enum RecorderModeType
}
