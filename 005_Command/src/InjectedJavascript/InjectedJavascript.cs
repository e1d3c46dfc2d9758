/*
 * Provides one shared instance, created under a lock, that holds a fixed list of script sources
 * taken from OSToolBarResources in the order the constructor adds them.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Resources;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.InjectedJavascript
{
    public class InjectedJavascript
    {

        private static object locker = new object();
        private static InjectedJavascript _instance=null;

        public static InjectedJavascript getInstance()
        {
            lock (locker)
            {
                if (_instance == null)
                {
                    _instance = new InjectedJavascript();
                }
                return _instance;
            }
        }

        private InjectedJavascript()
        {
            _scripts.Add(OSToolBarResources.ConvertJsObjectToBHOAcceptableObject);
            _scripts.Add(OSToolBarResources.DismissAlertDialog);
            _scripts.Add(OSToolBarResources.LogJavascriptErrors);
            _scripts.Add(OSToolBarResources.HandleAsyncResult);
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the list already exists when
        /// the scripts are added; getScripts returns this same list, so a caller's changes are seen
        /// by every later caller.
        /// </summary>
        private List<String> _scripts = new List<String>();

        public List<String> getScripts()
        {
            return _scripts;
        }
    }
}
