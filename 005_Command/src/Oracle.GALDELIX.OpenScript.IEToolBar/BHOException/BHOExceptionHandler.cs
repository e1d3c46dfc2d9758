using System;
using log4net;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.BHOException
{
    /// <summary>
    /// Logs the exceptions that nothing else catches: the managed ones of the AppDomain and the native ones
    /// handed to the unhandled-exception filter (Win32API.SetUnhandledExceptionFilter).
    /// </summary>
    public static class BHOExceptionHandler
    {
        private static ILog _logger = LogManager.GetLogger(typeof(BHOExceptionHandler));

        public static void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Error("Unhandled exception, terminating: " + e.IsTerminating, e.ExceptionObject as Exception);
        }

        /// <summary>
        /// The unhandled-exception filter: logs the exception and lets the default handling go on.
        /// </summary>
        public static Win32UnhandleExceptionResult Win32UnhandledException(IntPtr exceptionPointers)
        {
            _logger.Error("Unhandled Win32 exception, EXCEPTION_POINTERS at 0x" + exceptionPointers.ToString("X"));
            return Win32UnhandleExceptionResult.EXCEPTION_CONTINUE_SEARCH;
        }
    }
}
