using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;

namespace Oracle.Galdelix.Scripting.Modules.SiebelFT.ToolbarExtension
{   
    public class SiebelException : Exception
    {        
        public SiebelException(string msg) : base(msg) { }

        public SiebelException(string msg, Exception x) : base(msg, x) { }
    }
}
