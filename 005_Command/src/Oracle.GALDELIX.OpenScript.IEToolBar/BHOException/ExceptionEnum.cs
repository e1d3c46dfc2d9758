/*
 * Return values for a Win32 unhandled-exception filter: run the handler, resume execution, or keep
 * searching.
 */
using System.Linq;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.BHOException
{
    // Copied from winnt.h
    public enum Win32UnhandleExceptionResult : uint
    {
        EXCEPTION_EXECUTE_HANDLER = 1,
        EXCEPTION_CONTINUE_EXECUTION = 0xFFFFFFFF,
        EXCEPTION_CONTINUE_SEARCH = 0
    }
}
