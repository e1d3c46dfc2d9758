/*
 * Counts the elements of every open browser window, including the elements inside its frames.
 * Execute returns the total as a string under the action name. For each window index,
 * GetElementsCountFromWindowInUIThread runs GetElementsCountFromWindow on that window's UI thread
 * with Control.Invoke and parses the value it returns. The count sums the all collections of the
 * main document and of each document that FrameUtil.GetAllFrameDocuments returns.
 */
using System;
using System.Collections.Generic;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command.DOMCommands;
using System.Windows.Forms;
using Oracle.GALDELIX.OpenScript.IEToolBar.Core;
using SHDocVw;
using Oracle.GALDELIX.OpenScript.IEToolBar.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using log4net;
using mshtml;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using static Oracle.GALDELIX.OpenScript.IEToolBar.DataObject.Identifications;
using Oracle.GALDELIX.OpenScript.IEToolBar.Record;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions.DOMActions;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Command
{
    public class GetAllElementsCountCommand : CommandBase
    {
        static ILog _logger = LogManager.GetLogger(typeof(GetAllChildrenCommand));

        public const string ActionName = "GetAllElementsCount";

        public override string Name
        {
            get { return ActionName; }
        }
      
        public override ResultBase Execute()
        {
            ResultBase result = new ResultBase();
            result.Source = this;
            int elementsCount = GetAllElementsCount();
            result.Result.Add(ActionName, elementsCount.ToString());
            result.IsSuccess = true;
            return result;
        }

        private int GetAllElementsCount()
        {
            // Holding the lock on UIContainers keeps the loop bound and the indexes consistent
            // while windows are counted, provided other code that changes the list takes the same
            // lock.
            lock (IEManager.UIContainers)
            {
                int totalElementsCount = 0;
                List<Dictionary<string, string>> allElements = new List<Dictionary<string, string>>();
                for (int windowIndex = 0; windowIndex < IEManager.UIContainers.Count; windowIndex++)
                {
                    int elementsCount = GetElementsCountFromWindowInUIThread(windowIndex);
                    totalElementsCount += elementsCount; 
                }
                return totalElementsCount;
            }
        }

        private int GetElementsCountFromWindowInUIThread(int windowIndex)
        {
            ContainerControl webWindow = IEManager.UIContainers[windowIndex];
            // Invoke returns the job's result as object, which is turned into text and parsed
            // back. For example, a result of 42 becomes "42" and then 42.
            int elementsCount = (int.Parse(webWindow.Invoke(new IEManager.ParametersUIJob3(GetElementsCountFromWindow), new object[] { windowIndex }).ToString()));
            return elementsCount; 
        }
      
        private int GetElementsCountFromWindow(int windowIndex)
        {
            int result = 0;
            // An out-of-range index, a window without a browser, or a browser without an HTML
            // document each adds 0 to the total.
            if (windowIndex >= 0 && windowIndex < IEManager.UIContainers.Count)
            {
                WebBrowserClass webBrowser = null;
                BrowserUtil.TryGetBrowserAndHandle(windowIndex, out webBrowser);
                if (webBrowser == null)
                {
                    return result;
                }
                IHTMLDocument2 mainDocument = webBrowser.Document as IHTMLDocument2;
                if (mainDocument == null)
                {
                    return result;
                }
                List<IHTMLDocument2> iframeDocuments = FrameUtil.GetAllFrameDocuments(mainDocument);
                List<IHTMLDocument2> allDocuments = new List<IHTMLDocument2>();
                allDocuments.Add(mainDocument);
                allDocuments.AddRange(iframeDocuments);

                for (int i = 0; i < allDocuments.Count; i++)
                {
                    IHTMLDocument2 doc = allDocuments[i];
                    // Each document's all collection holds only that document's own elements.
                    // Frame contents are therefore counted only through the frame documents added
                    // above.
                    IHTMLElementCollection collection = doc.all;
                    result += collection.length;
                   
                }
            }
            return result;
        }
    }
}
