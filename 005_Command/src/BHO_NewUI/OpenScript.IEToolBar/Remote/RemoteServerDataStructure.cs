using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Remote
{
	/// <summary>
	/// Running is 0, the value of an unset field.
	/// </summary>
	public enum BrowserStatus
	{
        Running,    // while the page is loading
        Idle,       // normal state
	}//enum BrowserStatus
}
