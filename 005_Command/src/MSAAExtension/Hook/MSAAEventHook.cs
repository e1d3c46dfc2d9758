/*
 * Registers out-of-context WinEvent hooks for a range of event codes on each relevant process and
 * forwards in-range events to the OnWindowsEvent subscribers. Subscribers must be attached before
 * InstallEventHook is called; with none attached it returns true and installs nothing. A single
 * callback delegate serves every hook. UninstallEventHook removes all hooks and allows a fresh
 * install, and both Dispose and the finalizer call it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Oracle.GALDELIX.OpenScript.IEToolBar.Util;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Hook
{
    public class MSAAEventHook
    {      
        /// <summary>
        /// Flag value 0 asks Windows to call the callback in this process rather than inside the
        /// hooked process.
        /// </summary>
        private const int WINEVENT_OUTOFCONTEXT = 0x0000;
        private List<IntPtr> _eventHooks = new List<IntPtr>();
        /// <summary>
        /// Kept in a field so the delegate stays reachable while native hooks may call it.
        /// </summary>
        private Win32API.WinEventDelegate _eventHandler;

        /// <summary>
        /// Default event range. The two-argument constructor replaces it only with a valid pair.
        /// </summary>
        private UInt32 _startEvent = 0x0006;
        private UInt32 _endEvent = 0x800E;

        public delegate void WindowsEventHandler(IntPtr hwnd, int dwObjectID, Int32 dwChildID, UInt32 eventType);

        public event WindowsEventHandler OnWindowsEvent;

        public MSAAEventHook()
        {
        }

        public MSAAEventHook(Int32 startEvent, Int32 endEvent)
        {
            // Only a positive start below the end is accepted. (3, 3) or (0, 10) keep the defaults
            // without any error.
            if (startEvent > 0 && endEvent > startEvent)
            {
                _startEvent = (uint)startEvent;
                _endEvent = (uint)endEvent;
            }
        }

        ~MSAAEventHook()
        {
            Dispose();
        }

        public bool InstallEventHook()
        {
            return this.InstallEventHook(_startEvent, _endEvent);
        }

        private bool InstallEventHook(UInt32 startEvent, UInt32 endEvent)
        {
            // A non-empty list means hooks are already installed. The call then returns true
            // without re-hooking, even if the range differs.
            if (_eventHooks.Count == 0)
            {
                try
                {
                    if (OnWindowsEvent == null)
                    {
                        return true;
                    }

                    // A reversed or zero range also returns true, with nothing installed.
                    if (endEvent <= 0 || startEvent > endEvent)
                    {
                        return true;
                    }

                    _eventHandler = new Win32API.WinEventDelegate(WinEvent);

                    //find all relevant processes
                    IList<Process> processList = ToolBarUtil.GetAllRelaventProcess();

                    IntPtr eventHookHandler;
                    foreach (Process p in processList)
                    {
                        // Registers one hook per process ID, where thread 0 covers all of that
                        // process's threads. Failed registrations are skipped, and success needs
                        // at least one hook.
                        eventHookHandler = Win32API.SetWinEventHook(startEvent, endEvent, IntPtr.Zero, _eventHandler, (UInt32)p.Id, 0, 0);
                        if (eventHookHandler != IntPtr.Zero)
                        {
                            _eventHooks.Add(eventHookHandler);
                        }
                    }

                    if (_eventHooks.Count != 0)
                    {
                        foreach (IntPtr hook in _eventHooks)
                        {
                            GCHandle.Alloc(hook);
                        }

                        // A normal GCHandle keeps the delegate alive for native callbacks even
                        // after the field is cleared.
                        GCHandle.Alloc(_eventHandler);
                        return true;
                    }
                    return false;
                }
                catch
                {
                }
                // An exception after some hooks were added leaves them in the list, so a later
                // install reports true without retrying.
                return false;
            }
            
            return true;
        }

        public void UninstallEventHook()
        {
            if (_eventHooks.Count != 0)
            {
                try
                {
                    foreach (IntPtr hook in _eventHooks)
                    {
                        Win32API.UnhookWinEvent(hook);
                    }
                    // Clearing the list lets a later InstallEventHook hook again. An exception
                    // during unhooking skips this step.
                    _eventHooks.Clear();
                    _eventHandler = null;
                }
                catch
                {
                }
            }
        }

        private void WinEvent(IntPtr hWinEventHook, UInt32 eventType, IntPtr hWnd, Int32 idObject, Int32 idChild, UInt32 dwEventThread, UInt32 dwmsEventTime)
        {
            // Events are filtered again against the configured range. Exceptions thrown by
            // subscribers are swallowed so they never return to the hook callback.
            if (eventType >= _startEvent && eventType <= _endEvent)
            {
                if (OnWindowsEvent != null)
                {
                    try
                    {
                        OnWindowsEvent(hWnd, idObject, idChild, eventType);
                    }
                    catch
                    {
                    }
                }
            }
        }
        public void Dispose()
        {
            UninstallEventHook();

            // Suppressing finalization prevents the finalizer from calling UninstallEventHook a
            // second time.
            GC.SuppressFinalize(this);
        }
    }
}
