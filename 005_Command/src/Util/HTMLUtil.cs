/*
 * Static helpers that read, serialize and save content from MSHTML documents and elements through
 * COM. They pull page markup, write XML views and frame trees to files in the temp directory,
 * report document mode, and read class, attribute, focus and select-list state. Most helpers
 * release the COM objects they fetch themselves with ComUtil.SafeReleaseComObject, while objects
 * passed in or returned stay with the caller. Every file they create is named by
 * GenerateUniqueFileName or combined with the temp folder captured once in a static field. Many
 * lookups catch exceptions, log them at debug level and return a neutral value ("", null, 0 or
 * false) instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using log4net;
using mshtml;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterfaces;
using Oracle.GALDELIX.OpenScript.IEToolBar.FramePath;
using Oracle.GALDELIX.OpenScript.IEToolBar.DomPath;
using Oracle.GALDELIX.OpenScript.IEToolBar.Settings;

namespace Oracle.GALDELIX.OpenScript.IEToolBar.Util
{
    class HTMLUtil
    {
        static private ILog _logger = log4net.LogManager.GetLogger(typeof(HTMLUtil));
        /// <summary>
        /// Read once when the type loads; every temporary file this class creates or names is
        /// placed in this folder.
        /// </summary>
        static private String _tempDir = Path.GetTempPath();

        /// <summary>
        /// Returns the full path of an HTML file in the temp folder. A null fileName gets a random
        /// ".htm" name, and null content is replaced by a small placeholder page.
        /// </summary>
        public static string CreateATemporaryHtmlFile(String fileName, String content)
        {
            if (content == null)
                content = String.Format(@"<html>
                               <body>
                                 <h5>Temporary Html File</h5>
                                     Oracle&reg; Openscript&trade;
                               </body>     
                                </html>
                               ");
            String filePath = null;

            if (fileName == null)
            {
                filePath = GenerateUniqueFileName("htm");
            }
            else
            {
                filePath = Path.Combine(_tempDir, fileName);
            }

            // An existing file is kept as it is, so a second call with the same fileName but
            // different content returns the path while the old content stays.
            if (!File.Exists(filePath))
                FileUtil.SaveStringToFile(content, filePath, false);
            return filePath;
        }

        /// <summary>
        /// Walks doc.all up to the first element whose tagName equals "HTML" (the check is
        /// case-sensitive), takes its outerHTML and strips the OpenScript attributes. Returns ""
        /// when no such element is reached.
        /// </summary>
        public static string GetHtml(IHTMLDocument2 doc)
        {
            IHTMLElementCollection allElements = doc.all;
            IEnumerator elements = allElements.GetEnumerator();
            String path = "";

            // The walk also ends at the first null entry, so any element after a null is never
            // examined.
            while (elements.MoveNext() && elements.Current != null)
            {
                IHTMLElement element = (IHTMLElement)elements.Current;

                if (element.tagName.Equals("HTML"))
                {
                    path = element.outerHTML;
                    path = DOMPathNode.RemoveOpenScriptAttributes(path);
                    // Each visited element is released. The matched one is released only after its
                    // markup has been copied, and then the loop breaks.
                    ComUtil.SafeReleaseComObject(element);
                    break;
                }
                ComUtil.SafeReleaseComObject(element);
            }
            ComUtil.SafeReleaseComObject(allElements);
            return path;
        }

        /// <summary>
        /// Serializes the document through IPersistStreamInit.Save into a managed MemoryStream
        /// wrapped as a COM IStream, then reads the bytes back as text. Returns "" if the document
        /// lacks that interface or if any step throws; the exception is logged at debug level.
        /// </summary>
        public static string GetDocumentText(IHTMLDocument2 doc)
        {
            try 
            { 
                IPersistStreamInit psi = doc as IPersistStreamInit; 
                if (psi == null) 
                    return ""; 
                MemoryStream memStream = new MemoryStream(); 
                IStream stream = new ComStreamFromDataStream(memStream); 
                psi.Save(stream, false); 
                // GetBuffer exposes the whole internal buffer, which can be larger than the
                // written data, so the view is cut to Length to keep unused trailing bytes out of
                // the text.
                MemoryStream newMemStream = new MemoryStream(memStream.GetBuffer(), 0, (int)memStream.Length, false); 
                StreamReader streamReader = new StreamReader(newMemStream); 
                newMemStream.Position = 0; 
                return streamReader.ReadToEnd(); 
            } 
            catch (Exception ex) 
            { 
                _logger.Debug("GetDocumentText", ex); 
            } 
            return ""; 
        }

        /// <summary>
        /// Tries the XMLDocument-property route first and falls back to the raw serialized text
        /// when that route yields null or an empty path. Returns the saved file path, or null if
        /// both routes fail.
        /// </summary>
        public static String SaveXmlDocument(IHTMLDocument2 doc)
        {
            String filePath = SaveXmlDocumentIE678(doc);
            if (String.IsNullOrEmpty(filePath))
                filePath = SaveContentAsXmlFileIE9(doc);

            return filePath;
        }

        /// <summary>
        /// Fallback route: writes the document's serialized text (see GetDocumentText) to a new
        /// ".xml" temp file. A null doc or any exception gives null.
        /// </summary>
        private static String SaveContentAsXmlFileIE9(IHTMLDocument2 doc)
        {
            try
            {
                if (doc != null)
                {
                    String content = HTMLUtil.GetDocumentText(doc);
                    String xmlFileName = HTMLUtil.GenerateUniqueFileName("xml");
                    FileUtil.SaveStringToFile(content, xmlFileName, false);
                    return xmlFileName;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("SaveXmlDocument", ex);
            }
            return null;
        }

        /// <summary>
        /// Reads the document's "XMLDocument" dispatch property. When it is an MSXML
        /// IXMLDOMDocument2, its xml text is written to a new ".xml" file and the COM object is
        /// released. In every other case the method returns null.
        /// </summary>
        private static String SaveXmlDocumentIE678(IHTMLDocument2 doc)
        {
            try
            {
                Object obj = ComUtil.GetPropertyFromIDispatch(doc, "XMLDocument");
                MSXML2.IXMLDOMDocument2 xmlDoc = obj as MSXML2.IXMLDOMDocument2;
                if (xmlDoc != null)
                {
                    String content = xmlDoc.xml;
                    String xmlFileName = HTMLUtil.GenerateUniqueFileName("xml");
                    FileUtil.SaveStringToFile(content, xmlFileName, false);
                    ComUtil.SafeReleaseComObject(xmlDoc);
                    return xmlFileName;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("SaveXmlDocument", ex);
            }
            return null;
        }

        public static bool IsXmlDocument(IHTMLDocument2 doc)
        {
            // Short-circuits, so the xmlVersion probe runs only when the XMLDocument probe fails.
            return IsXmlDocumentIE678(doc) || IsXmlDocumentIE9(doc);
        }

        /// <summary>
        /// Treats the document as XML when its "xmlVersion" dispatch property exists and its string
        /// form is non-empty.
        /// </summary>
        private static bool IsXmlDocumentIE9(IHTMLDocument2 doc)
        {
            try
            {
                Object obj = ComUtil.GetPropertyFromIDispatch(doc, "xmlVersion");
                if (obj != null && !String.IsNullOrEmpty(obj.ToString()))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("IsXmlDocumentIE9", ex);
            }
            return false;
        }

        /// <summary>
        /// Uses the same XMLDocument probe as SaveXmlDocumentIE678 but only reports whether an
        /// MSXML document is there, releasing it straight away.
        /// </summary>
        public static bool IsXmlDocumentIE678(IHTMLDocument2 doc)
        {
            try
            {
                Object obj = ComUtil.GetPropertyFromIDispatch(doc, "XMLDocument");
                MSXML2.IXMLDOMDocument2 xmlDoc = obj as MSXML2.IXMLDOMDocument2;
                if ( xmlDoc != null)
                {
                    ComUtil.SafeReleaseComObject(xmlDoc);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("IsXmlDocument", ex);
            }
            return false;
        }

        public static int GetDocumentMode(IHTMLElement2 element)
        {
            // If the element does not also implement IHTMLElement, the cast yields null, the inner
            // overload fails on element.document inside its catch, and the result is 0.
            return HTMLUtil.GetDocumentMode(element as IHTMLElement);
        }

        /// <summary>
        /// Resolves the element's owning document, reads its mode through the IHTMLDocument
        /// overload, and releases the document afterwards. Returns 0 when any step fails.
        /// </summary>
        public static int GetDocumentMode(IHTMLElement element)
        {
            IHTMLDocument2 doc = null;
            int documentMode = 0;
            try
            {
                doc = element.document as IHTMLDocument2;
                documentMode = HTMLUtil.GetDocumentMode((IHTMLDocument)doc);
            }
            catch (Exception ex)
            {
                _logger.Debug("Cannot get documentMode, maybe using IE7 or lower version", ex);
            }
            ComUtil.SafeReleaseComObject(doc);
            return documentMode;
        }

        /// <summary>
        /// Same as the element overload, but starts from the window's document.
        /// </summary>
        public static int GetDocumentMode(IHTMLWindow2 window)
        {
            IHTMLDocument2 doc = null;
            int documentMode = 0;
            try
            {
                doc = window.document;
                documentMode = HTMLUtil.GetDocumentMode((IHTMLDocument)doc);
            }
            catch (Exception ex)
            {
                _logger.Debug("Cannot get documentMode, maybe using IE7 or lower version", ex);
            }
            ComUtil.SafeReleaseComObject(doc);
            return documentMode;
        }

        /// <summary>
        /// Reads the "documentMode" dispatch property and parses its string form, e.g. a value of
        /// 11 becomes "11" and then 11. A missing property or an unparsable value ends in the catch
        /// and gives 0.
        /// </summary>
        public static int GetDocumentMode(IHTMLDocument document)
        {
            try
            {
                int documentMode = int.Parse(ComUtil.GetPropertyFromIDispatch(document, "documentMode").ToString());
                return documentMode;
            }
            catch (Exception ex)
            {
                _logger.Debug("Cannot get documentMode, maybe using IE7 or lower version", ex);
            }
            return 0;
        }

        /// <summary>
        /// Returns the child at childIndex among element.children, or null when the collection is
        /// missing or the index is not below its length. The caller owns the returned child; the
        /// collection is released here.
        /// </summary>
        public static IHTMLElement GetChildElement(IHTMLElement element, int childIndex)
        {
            IHTMLElementCollection childrenCol = element.children as IHTMLElementCollection;
            IHTMLElement childElement = null;
            if (childrenCol != null && childIndex < childrenCol.length)
            {
                childElement = childrenCol.item(childIndex, 0) as IHTMLElement;
            }
            ComUtil.SafeReleaseComObject(childrenCol);
            return childElement;
        }

        /// <summary>
        /// Matches className as one whole whitespace-separated token. For example, "btn" matches "a
        /// btn b" but not "btn-primary", because "-" is neither whitespace nor the end of the
        /// string. An empty or null class attribute gives false.
        /// </summary>
        public static bool ContainsClassName(IHTMLElement element, string className)
        {
            string classAttr = element.className;
            if (!string.IsNullOrEmpty(classAttr))
            {
                Regex regex = new Regex(@"(?:^|\s)" + className + "(?:$|\\s)");
                return regex.IsMatch(classAttr);
            }
            return false;
        }

        public static bool IsTagName(IHTMLElement element, string tagName)
        {
            // Compares both names in lower case. A null element or a null tagName gives false.
            return element != null && element.tagName != null && element.tagName.ToLower().Equals(tagName.ToLower()) ? true : false;
        }

        /// <summary>
        /// getAttribute is called with flags 0. The result is true when the attribute comes back
        /// null or its string form is "".
        /// </summary>
        public static bool IsAttributeEmptyOrNull(IHTMLElement element, string attributeName)
        {
            Object attrVal = element.getAttribute(attributeName, 0);
            return attrVal == null || (attrVal != null && attrVal.ToString().Equals("")) ? true : false;
        }

        /// <summary>
        /// True when the attribute's string form equals valueToCompare, and also true when the
        /// attribute comes back null.
        /// </summary>
        public static bool AttributeValueIs(IHTMLElement element, string attributeName, string valueToCompare)
        {
            Object attrVal = element.getAttribute(attributeName, 0);
            return attrVal == null || (attrVal != null && attrVal.ToString().Equals(valueToCompare)) ? true : false;
        }

        public static int GetUniqueNumber(IHTMLElement element)
        {
            // Casts straight to IHTMLUniqueName, so an element without that interface throws
            // InvalidCastException.
            return ((IHTMLUniqueName)element).uniqueNumber;
        }

        /// <summary>
        /// Gets the deepest Active Element that recursively points to
        /// the HTML element with focus in IE.        
        /// </summary>
        /// <param name="doc">the document containing the probable target element</param>
        /// <returns>null, if the Active Element in the document is null</returns>
        public static IHTMLElement GetDeepestActiveElement(IHTMLDocument2 doc)
        {            
            IHTMLElement ele = doc == null ? null : doc.activeElement;
            if (ele != null)
            {
                // For a frame or iframe, the method recurses into the frame's own document. The
                // deepest active element found there replaces the frame element, and the outer
                // reference is released. If the frame document has no active element, the frame
                // element itself is returned.
                if (IsFrameElement(ele))
                {
               
                    // This cast assumes a frame or iframe element supports IHTMLFrameBase2;
                    // contentWindow would throw on a null here.
                    IHTMLFrameBase2 f = ele as IHTMLFrameBase2;
                    IHTMLWindow2 contentWindow = f.contentWindow;
                    IHTMLDocument2 frameDoc = ComUtil.getFrameDocument(contentWindow);
                     
                    ComUtil.SafeReleaseComObject(contentWindow); 
                    IHTMLElement frameEle = GetDeepestActiveElement(frameDoc);
                    if (frameEle != null)
                    {
                        ComUtil.SafeReleaseComObject(ele);
                        ele = frameEle;
                    }
                    ComUtil.SafeReleaseComObject(frameDoc);
                      
                }
            }            
            return ele;
        }
        
        /// <summary>
        /// Determines whether the specified element is a frame element (frame | iframe).
        /// </summary>
        /// <param name="element">The <see cref="mshtml.IHTMLElement"/> to test.</param>
        /// <returns>
        /// 	<c>true</c> if the specified element is a frame element; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFrameElement(IHTMLElement element)
        {
            // Both comparisons ignore case, so "IFRAME" and "Frame" both count.
            return ((String.Compare("iframe", element.tagName, true) == 0)
                 || (String.Compare("frame", element.tagName, true) == 0));
        }

        /// <summary>
        /// Joins the text of every option in order with ";", e.g. options A, B and C give "A;B;C".
        /// An empty select gives "". Semicolons inside the texts are not escaped.
        /// </summary>
        public static string GetSelectElementAllItems(IHTMLSelectElement select)
        {
            int count = select.length;
            string selectAllItems = "";
            for (int i = 0; i < count; i++)
            {
                IHTMLOptionElement optionElement = select.item(i, 0) as IHTMLOptionElement;
                selectAllItems += (i == 0 ? "" : ";") + optionElement.text;
                ComUtil.SafeReleaseComObject(optionElement);
            }
            return selectAllItems;
        }

        /// <summary>
        /// A selectedIndex below zero means nothing is selected, so "" is returned. In a multiple
        /// select, the values of all selected options are joined with ";", e.g. options valued a,
        /// b, c with a and c selected give "a;c". A single select returns only the value at
        /// selectedIndex.
        /// </summary>
        public static string GetSelectElementSelectedValues(IHTMLSelectElement select)
        {
            int count = select.length;
            string selectedValues = "";
            if (select.selectedIndex < 0)
            {
                return selectedValues;
            }

            if (select.multiple)
            {
                for (int i = 0; i < count; i++)
                {
                    IHTMLOptionElement optionElement = select.item(i, 0) as IHTMLOptionElement;
                    if (optionElement.selected)
                    {
                        // The separator is added only when the result is non-empty so far, so an
                        // earlier selected option with an empty value adds no leading ";".
                        selectedValues += (selectedValues == "" ? "" : ";") + optionElement.value;
                    }
                    ComUtil.SafeReleaseComObject(optionElement);
                }
            }
            else
            {
                IHTMLOptionElement optionElement = select.item(select.selectedIndex, 0) as IHTMLOptionElement;
                selectedValues = optionElement.value;
                ComUtil.SafeReleaseComObject(optionElement);
            }

            return selectedValues;
        }

        /// <summary>
        /// Same flow as GetSelectElementSelectedValues, but it collects each option's display text
        /// instead of its value.
        /// </summary>
        public static string GetSelectElementSelectedText(IHTMLSelectElement select)
        {
            int count = select.length;
            string selectedText = "";
            if (select.selectedIndex < 0)
            {
                return selectedText;
            }
            if (select.multiple)
            {
                for (int i = 0; i < count; i++)
                {
                    IHTMLOptionElement optionElement = select.item(i, 0) as IHTMLOptionElement;
                    if (optionElement.selected)
                    {
                        selectedText += (selectedText == "" ? "" : ";") + optionElement.text;
                    }
                    ComUtil.SafeReleaseComObject(optionElement);
                }
            }
            else
            {
                IHTMLOptionElement optionElement = select.item(select.selectedIndex, 0) as IHTMLOptionElement;
                selectedText = optionElement.text;
                ComUtil.SafeReleaseComObject(optionElement);
            }
            return selectedText;
        }

        /// <summary>
        /// In a multiple select, the zero-based positions of the selected options are joined with
        /// ";", e.g. options 0 and 2 selected give "0;2". A single select returns selectedIndex as
        /// text. No selection gives "".
        /// </summary>
        public static string GetSelectElementSelectedIndices(IHTMLSelectElement select)
        {
            int count = select.length;
            string selectedIndice = "";
            if (select.selectedIndex < 0)
            {
                return selectedIndice;
            }
            if (select.multiple)
            {
                for (int i = 0; i < count; i++)
                {
                    IHTMLOptionElement optionElement = select.item(i, 0) as IHTMLOptionElement;
                    if (optionElement.selected)
                    {
                        selectedIndice += (selectedIndice == "" ? "" : ";") + i;
                    }
                    ComUtil.SafeReleaseComObject(optionElement);
                }
            }
            else
            {
                selectedIndice = select.selectedIndex.ToString();
            }
            return selectedIndice;
        }       
        
        /// <summary>
        /// A single select with a selection counts as 1 without iterating. A multiple select counts
        /// every selected option. No selection gives 0.
        /// </summary>
        public static int GetSelectElementSelectedItemsCount(IHTMLSelectElement select)
        {
            int count = select.length;
            int selectedItemsCount = 0;
            if (select.selectedIndex < 0)
            {
                return selectedItemsCount;
            }
            if (select.multiple)
            {
                for (int i = 0; i < count; i++)
                {
                    IHTMLOptionElement optionElement = select.item(i, 0) as IHTMLOptionElement;
                    if (optionElement.selected)
                    {
                        selectedItemsCount++;
                    }
                    ComUtil.SafeReleaseComObject(optionElement);
                }
            }
            else
            {
                selectedItemsCount = 1;
            }
            return selectedItemsCount;
        }

        /// <summary>
        /// Recursively writes one properties file that describes a frame tree. The top-level call
        /// (no stream passed) creates the file in the temp folder, closes it and returns its path.
        /// Recursive calls share that stream and return null. Each frame adds the keys FramePath
        /// (path of its content file), FramePath.URL and, when present, FramePath.Name.
        /// </summary>
        public static String SavePageContent(Frame root,FileStream propertiesFile = null)
        {
            Boolean isMain = false;
            string main_propertiesFileName = null;
            if (propertiesFile == null)  
            {
                main_propertiesFileName = GenerateUniqueFileName("properties"); 
                try 
                {
                     propertiesFile = new FileStream(main_propertiesFileName, FileMode.Create);
                }
                catch (Exception e) 
                {
                    _logger.Debug("Create page content file failed:" + e.ToString());
                }
                // isMain is set even when creating the file fails, so this call still counts as
                // the owner of the stream.
                isMain = true;
            }

            string contentFilePath = GenerateUniqueFileName("properties");
            // The content file path is generated and recorded in the properties even when
            // GlobalSettings.IsCaptureHTML is off and no content is written to it.
            if (GlobalSettings.IsCaptureHTML)
                FileUtil.SaveStringToFile(root.FrameContent, contentFilePath, false);

            Dictionary<string, string> propertities = new Dictionary<string, string>();
            // Backslashes are doubled because a backslash is the escape character in the
            // properties format, e.g. C:\Temp\a.properties is stored as C:\\Temp\\a.properties.
            propertities.Add(root.FramePath , contentFilePath.Replace("\\", "\\\\"));
            propertities.Add(root.FramePath + ".URL", root.FrameURL);
            if (root.FrameName != null)
            {
                propertities.Add(root.FramePath + ".Name", root.FrameName);
            }
            FileUtil.SaveProperities(propertities, propertiesFile);
            if (root.FrameChildrenList.Count > 0)
            {

                foreach (Frame frame in root.FrameChildrenList)
                {
                    // Children write into the same stream, so the file lists frames depth-first,
                    // each parent before its children.
                    SavePageContent(frame, propertiesFile); 
                }
            }
            if (isMain)
            {
                // Only the call that created the stream closes it; nested calls leave it open for
                // their siblings.
                propertiesFile.Close();
            }
            return main_propertiesFileName;
        }

        /// <summary>
        /// GetRandomFileName returns a random name with a random extension, which ChangeExtension
        /// replaces. For example, "k3v9qz1a.x4t" with "xml" becomes "k3v9qz1a.xml" inside the temp
        /// folder.
        /// </summary>
        public static string GenerateUniqueFileName(string extension)
        {
            String filename = System.IO.Path.GetRandomFileName();
            filename = System.IO.Path.ChangeExtension(filename, extension);
            filename = Path.Combine(_tempDir, filename);
            return filename;
        }       
    }
}
