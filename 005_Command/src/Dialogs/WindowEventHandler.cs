using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using mshtml;
using log4net;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Dialogs
{
	/// <summary>
	/// Represent the window event handler class for Modeless and Modal dialogs
	/// </summary>
	[ComVisible(true), ClassInterface(ClassInterfaceType.AutoDispatch)]
	public class WindowEventHandler
	{
		#region Private Fields

		private IHTMLWindow3 _window;

		private bool _disposed;

		// the dialog whose return value is updated when the window unloads
		private ExternalDialogForm _externalDialogForm = null;

		#endregion

		#region Constructor

        /// <summary>
        /// Holds both the window and the form until Dispose, which detaches from the window and
        /// drops both references.
        /// </summary>
        public WindowEventHandler(ExternalDialogForm externalDialogForm, IHTMLWindow3 window)
		{
            this._externalDialogForm = externalDialogForm;
			this._window = window;
			this._disposed = false;
		}

		#endregion

		#region Public Methods

		// must call this method when this instance is no longer used, so it detachEvent and dereferences
		public void Dispose()
		{
			// Safe to call more than once, from OnEvent, from the form, or from the finalizer;
			// only the first call detaches.
			if (!this._disposed)
			{
				try
				{
					this._window.detachEvent("onunload", this);
				}
				catch (Exception e)
				{
					_logger.Debug("WindowEventHandler Dispose:", e);
				}
                
				this._externalDialogForm = null;
				this._window = null;
				this._disposed = true;
			}
		}

        ~WindowEventHandler()
        {
            Dispose();
        }

		#endregion

		#region Event Handlers
		
		/// <summary>
		/// DispId 0 makes OnEvent the default member, which is what the browser invokes for a
		/// handler passed to attachEvent.
		/// </summary>
		[DispId(0)]
		public void OnEvent(IHTMLEventObj e)
		{
			if (e.type == "unload")
			{
				// The form keeps a value it already has; the handler is then disposed, so it fires
				// at most once.
				this._externalDialogForm.UpdateReturnValue(this._window);
					
				Dispose();
			}

			// remove the reference count of the current event object
			ComUtil.SafeReleaseComObject(e);
		}

		#endregion

		#region Logging

		private static ILog _logger = LogManager.GetLogger(typeof(WindowEventHandler));

		#endregion
	}
}
