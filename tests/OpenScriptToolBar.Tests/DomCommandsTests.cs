using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // One toolbar in stubs/iexplore for the IDE's DOM commands, on a page with an HTML and an XML frame, a select, a table and
    // two components of the ADF module, whose page functions the test hands over as the IDE does (GlobalJS).
    public sealed class DomPage : IDisposable
    {
        private readonly string _frameDir = Path.Combine(Path.GetTempPath(), "frame-" + Guid.NewGuid().ToString("N"));
        private string _mode;
        public readonly ToolbarInIE IE;

        public DomPage()
        {
            Directory.CreateDirectory(_frameDir);
            string frame = Path.Combine(_frameDir, "frame.html");
            File.WriteAllText(frame, "<html><head><title>F</title></head><body><input id=\"fq\" type=\"text\" value=\"inframe\"/></body></html>");
            File.WriteAllText(Path.Combine(_frameDir, "data.xml"), "<?xml version=\"1.0\"?><root><item>1</item></root>");
            IE = new ToolbarInIE("<html><head><title>DOM page</title></head><body>"
                + "<div id=\"d1\" class=\"box main\"><input id=\"q\" name=\"q\" type=\"text\" value=\"abc\"/><span id=\"s\" class=\"box\">Hello&nbsp;World </span>"
                + "<a id=\"l\" name=\"q\" href=\"#x\">Link</a></div>"
                + "<select id=\"sel\" multiple=\"multiple\"><option selected=\"selected\">A</option><option selected=\"selected\">B</option></select>"
                + "<select id=\"one\"><option>Red</option><option selected=\"selected\">Green</option><option>Blue</option></select>"
                + "<table id=\"t\" border=\"1\"><tr><td>r1</td><td><input type=\"checkbox\" id=\"c1\"/><input type=\"checkbox\" id=\"c2\"/></td></tr>"
                + "<tr><td> r2 </td><td>x</td></tr><tr><td>r1</td><td>y</td></tr><tr><td><input type=\"button\" value=\"go\"/></td><td>z</td></tr></table>"
                + "<div id=\"adfBtn\">Save</div><div id=\"adfTable\"><span id=\"adfCell\">cell</span></div>"
                + "<iframe id=\"f\" src=\"" + new Uri(frame).AbsoluteUri + "\"></iframe><iframe src=\"" + new Uri(Path.Combine(_frameDir, "data.xml")).AbsoluteUri + "\"></iframe>"
                // probes: a click on the link or the select writes what the page's scripts see into its title
                + "<script>document.cookie = 'k=v'; var l = document.getElementById('l'), sel = document.getElementById('sel');"
                + "l.attachEvent('onclick', function () { var e = window.selectedGALDELIXWebDomElement; l.setAttribute('title', document.cookie + '|' + (e ? e.id : '')); });"
                + "sel.attachEvent('onclick', function () { sel.setAttribute('title', '' + sel.selectedIndex); });"
                + "var c2 = document.getElementById('c2'); c2.attachEvent('onfocus', function () { c2.setAttribute('title', 'focused'); });</script></body></html>");
            // the ADF module's page functions, as the IDE hands them to the toolbar
            IE.Post("<GlobalJS moduleId=\"oracle.galdelix.scripting.modules.adf\">" + AdfScript + "</GlobalJS>");
            Mode("ACTION_CAPTURE_IS_OBJECTTEST");
        }

        private const string AdfScript = "function GetAllADFComponentByName(name) { var a = [], b = document.getElementById('adfBtn'), t = document.getElementById('adfTable');"
            + " if (b) if (!name || name == 'oracle.adf.RichCommandButton') a.push(b); if (t) if (!name || name == 'oracle.adf.RichTable') a.push(t); return a; }"
            + "function GetCustomComponentTypeById(id) { return id == 'adfBtn' ? 'ADFCommandButton' : id == 'adfTable' ? 'ADFTable' : ''; }"
            + "function GetAttributeFromComponent(id) { return [id, document.getElementById(id).innerText]; }"
            + "function GetCustomTableById(id) { return id == 'adfTable' ? 'ADFTable' : ''; }"
            + "function GetCustomTableFetchSize(id) { return '2'; }"
            + "function GetCustomTableColumnHeaderAttribute(id) { return 'A|B'; }"
            + "function GetCustomTableCellValue(id, row, column) { return 'c' + row + column; }"
            + "function OATSJETAdapter_ExecuteJETJSFunction(selector, name) { var b = document.getElementById(selector.substring(1)); return b ? [[b], ['oj-button']] : [[], []]; }";

        /// <summary>Hands the IDE's identifications of custom objects to the toolbar (some commands use them up).</summary>
        public void Identify(params string[] names)
        {
            foreach (string name in names)
                IE.Post("<Identification name=\"" + name + "\"/>");
            Assert.Equal(IdeConnection.EmptyResult, IE.Send("TestConnection"));
        }

        /// <summary>Sets the toolbar's status with a control token; the toolbar has taken it when TestConnection is answered.</summary>
        public void Mode(string token)
        {
            if (token == _mode)
                return;
            IE.Post(token);
            Assert.Equal(IdeConnection.EmptyResult, IE.Send("TestConnection"));
            _mode = token;
        }

        /// <summary>Moves the mouse over an element; the capture has seen it when CaptureObject answers with what it captures.</summary>
        public void Hover(string selector, string captured)
        {
            IE.Act("hover " + selector);
            for (int i = 0; i < 50 && !Run("CaptureObject").Contains(captured); i++)
                System.Threading.Thread.Sleep(100);
        }

        /// <summary>Sends a command on the page's first window and document; returns the toolbar's answer.</summary>
        public string Run(string name, string parameters = "", int document = 0)
        {
            return IE.Send("<Message name=\"" + name + "\"><Parameter WindowIndex=\"0\" DocumentIndex=\"" + document + "\" " + parameters + "/></Message>");
        }

        public string ReadFile(string reply, string name)
        {
            return System.IO.File.ReadAllText(Path.Combine(Path.GetDirectoryName(IE.Page), ToolbarInIE.Param(reply, name)));
        }

        // the values of one attribute in the element trees or element attributes of an answer, joined by ','
        public static string Attrs(string reply, string name)
        {
            return string.Join(",", Regex.Matches(reply, "<Attribute name=\"" + name + "\" value=\"([^\"]*)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        public void Dispose()
        {
            IE.Dispose();
            Directory.Delete(_frameDir, true);
        }
    }

    [Collection("IE")]
    public class DomCommandsTests : IClassFixture<DomPage>
    {
        private readonly DomPage _page;

        public DomCommandsTests(DomPage page)
        {
            _page = page;
            page.Mode("ACTION_CAPTURE_IS_OBJECTTEST");
        }

        private string Run(string name, string parameters = "")
        {
            return _page.Run(name, parameters);
        }

        private static string Ids(string reply)
        {
            return DomPage.Attrs(reply, "id");
        }

        [Fact]
        public void GetElementByIdFindsInTheDocumentOrUnderAnElement()
        {
            string reply = Run("GetElementById", "id=\"s\"");
            Assert.Equal("GetElementById succeeded", ToolbarInIE.Param(reply, "GetElementById"));
            Assert.Equal("s", Ids(reply));
            Assert.Equal("l", Ids(Run("GetElementById", "tag=\"DIV\" index=\"0\" id=\"l\"")));
        }

        [Fact]
        public void GetElementsByNameTagNameAndClassName()
        {
            Assert.Equal("q,l", Ids(Run("GetElementsByName", "name=\"q\"")));
            Assert.Equal("q,c1,c2", Ids(Run("GetElementsByTagName", "targetTag=\"input\"")));
            Assert.Equal("c1,c2", Ids(Run("GetElementsByTagName", "tag=\"TABLE\" index=\"0\" targetTag=\"input\"")));
            Assert.Equal("d1,s", Ids(Run("GetElementsByClassName", "className=\"box\"")));
        }

        [Fact]
        public void ParentChildrenAndSiblings()
        {
            Assert.Equal("d1", Ids(Run("GetParent", "tag=\"INPUT\" type=\"text\" index=\"0\"")));
            Assert.Equal("q,s,l", Ids(Run("GetElementChildren", "tag=\"DIV\" index=\"0\"")));
            Assert.Equal("l", Ids(Run("GetElementNextSibling", "tag=\"SPAN\" index=\"0\"")));
            Assert.Equal("q", Ids(Run("GetElementPreviousSibling", "tag=\"SPAN\" index=\"0\"")));
        }

        [Fact]
        public void TableCellsRowsAndTheTable()
        {
            Assert.Equal("r2", DomPage.Attrs(Run("GetCellElement", "tag=\"TABLE\" index=\"0\" row=\"2\" column=\"1\""), "innerText").Trim());
            Assert.Equal("c2", Ids(Run("GetElementInCell", "tag=\"TABLE\" index=\"0\" row=\"1\" column=\"2\" elementTag=\"input\" elementIndex=\"2\"")));
            Assert.Equal("1,3,", ToolbarInIE.Param(Run("GetRowIndexByColumnValue", "tag=\"TABLE\" index=\"0\" column=\"1\" text=\"r1\""), "GetRowIndexByColumnValue"));
            Assert.Equal("2,", ToolbarInIE.Param(Run("GetRowIndexByColumnValue", "tag=\"TABLE\" index=\"0\" column=\"1\" text=\"r2\" isTrim=\"true\""), "GetRowIndexByColumnValue"));
            // a cell's text is its text and the values of its text and button inputs (DOMPathSearcher.GetTableText)
            Assert.Equal("4,", ToolbarInIE.Param(Run("GetRowIndexByColumnValue", "tag=\"TABLE\" index=\"0\" column=\"1\" text=\"go\""), "GetRowIndexByColumnValue"));
            string table = Run("GetTable", "tag=\"TABLE\" index=\"0\"");
            Assert.Equal("t", ToolbarInIE.Param(table, "id"));
            Assert.Equal("r1,r2,x,r1,y,go,z", DomPage.Attrs(table, "value").Replace(" ", ""));
        }

        [Fact]
        public void AttributesAndText()
        {
            Assert.Equal("abc", ToolbarInIE.Param(Run("GetAttribute", "tag=\"INPUT\" type=\"text\" index=\"0\" AttrName=\"value\""), "GetAttribute"));
            Assert.Equal("box main", ToolbarInIE.Param(Run("GetAttribute", "tag=\"DIV\" index=\"0\" AttrName=\"ElementClass\""), "GetAttribute"));
            string all = Run("GetAllAttribute", "tag=\"A\" index=\"0\"");
            // a quirks page: IE reads an attribute through its property, the link's full address
            Assert.EndsWith("page.html#x", ToolbarInIE.Param(all, "href"));
            Assert.Equal("Link", ToolbarInIE.Param(all, "innerText"));
            Assert.Equal("Hello World", ToolbarInIE.Param(Run("GetDisplayText", "tag=\"SPAN\" index=\"0\""), "GetDisplayText"));
        }

        [Fact]
        public void WhatTheLocatorsDoNotFindIsAnsweredAsAFailure()
        {
            // DOMPathSearcher.SearchElement counts the inputs of the type asked for only
            Assert.Equal("False", ToolbarInIE.Param(Run("GetDisplayText", "tag=\"INPUT\" type=\"text\" index=\"1\""), "IsSuccess"));
            // a tree path past an element's children (DOMPathSearcher.SearchElementByDomTreePath)
            Assert.Equal("False", ToolbarInIE.Param(Run("GetDomChildren", "OS_WEBDOM_ELEMENT_UNIQUE_ID=\"1\" OS_WEBDOM_ELEMENT_TREE_PATH=\"0_9\""), "IsSuccess"));
            Assert.Equal("False", ToolbarInIE.Param(Run("GetRowIndexByColumnValue", "tag=\"TABLE\" index=\"0\" column=\"3\" text=\"x\""), "IsSuccess"));
            // no such document: GetCustomElement answers
            Assert.Equal("False", ToolbarInIE.Param(_page.Run("GetCustomElement", "id=\"q\"", 9), "IsSuccess"));
        }

        [Fact]
        public void DomTreeChildrenAndPath()
        {
            string root = Run("GetDomChildren");
            Assert.Equal("HTML", DomPage.Attrs(root, "TAG_NAME"));
            string html = DomPage.Attrs(root, "OS_WEBDOM_ELEMENT_UNIQUE_ID");
            string children = Run("GetDomChildren", "OS_WEBDOM_ELEMENT_UNIQUE_ID=\"" + html + "\" OS_WEBDOM_ELEMENT_TREE_PATH=\"0\"");
            Assert.Equal("HEAD,BODY", DomPage.Attrs(children, "TAG_NAME"));
            string body = DomPage.Attrs(children, "OS_WEBDOM_ELEMENT_UNIQUE_ID").Split(',')[1];
            string path = Run("GetDomPath", "OS_WEBDOM_ELEMENT_UNIQUE_ID=\"" + body + "\" OS_WEBDOM_ELEMENT_TREE_PATH=\"0_1\"");
            Assert.Equal("True", ToolbarInIE.Param(path, "IsSuccess"));
            Assert.Contains("BODY", path);
            // a unique id that is not the element's at the path: not found
            Assert.Equal("False", ToolbarInIE.Param(Run("GetDomPath", "OS_WEBDOM_ELEMENT_UNIQUE_ID=\"" + html + "\" OS_WEBDOM_ELEMENT_TREE_PATH=\"0_1\""), "IsSuccess"));
            Assert.Equal("0", ToolbarInIE.Param(Run("GetElementIndexByUniqueId", "uniqueId=\"" + html + "\""), "GetElementIndexByUniqueId"));
            Assert.Equal("3", ToolbarInIE.Param(Run("GetElementIndexByUniqueId", "uniqueId=\"" + body + "\""), "GetElementIndexByUniqueId"));
        }

        [Fact]
        public void GetAllElementsFindsTheNextMatchAndCountsAllElements()
        {
            string first = Run("GetAllElements", "index=\"0\" searchingPattern=\"Hello\" searchingNext=\"true\"");
            Assert.Equal("d1", Ids(first));
            string next = Run("GetAllElements", "index=\"" + DomPage.Attrs(first, "index") + "\" searchingPattern=\"Hello\" searchingNext=\"true\"");
            Assert.Equal("s", Ids(next));
            // 37 elements in the page, 5 in each frame
            Assert.Equal("47", ToolbarInIE.Param(Run("GetAllElementsCount"), "GetAllElementsCount"));
        }

        [Fact]
        public void PageTitleUrlAndCounts()
        {
            Assert.Equal("DOM page", ToolbarInIE.Param(Run("GetPageTitle"), "GetPageTitle"));
            Assert.Equal(new Uri(_page.IE.Page).AbsoluteUri, ToolbarInIE.Param(Run("GetRecordedURL"), "GetRecordedURL"));
            string counts = Run("GetDocumentCounts");
            Assert.Equal("1", ToolbarInIE.Param(counts, "GetDocumentCounts"));
            Assert.Equal("3", ToolbarInIE.Param(counts, "GetDocumentCounts0"));
        }

        [Fact]
        public void GetChildrenListsWindowsDocumentsAndElements()
        {
            Assert.Equal("DOM page", DomPage.Attrs(Run("GetChildren", "tag=\"window\""), "title"));
            string documents = Run("GetChildren", "tag=\"document\" ParentID=\"0\"");
            Assert.Equal("0,1,2", DomPage.Attrs(documents, "index"));
            Assert.Equal("DOM page,F", DomPage.Attrs(documents, "title"));
            Assert.Equal("q", Ids(Run("GetChildren", "tag=\"input\" type=\"text\" ElementType=\"document\" ParentID=\"0\"")));
            Assert.Equal("c1,c2", Ids(Run("GetChildren", "tag=\"input\" type=\"checkbox\" ElementType=\"element\" ParentTag=\"TABLE\" ParentID=\"0\"")));
            Assert.Equal("q,fq", Ids(Run("GetAllChildren", "tag=\"input\" type=\"text\"")));
        }

        [Fact]
        public void ObjectTreeXmlAndHtmlAreSavedToFiles()
        {
            Assert.Contains("DOM page", _page.ReadFile(Run("GetObjectTree"), "GetObjectTree"));
            Assert.Equal("<?xml version=\"1.0\"?><root><item>1</item></root>", _page.ReadFile(_page.Run("GetXML", "", 2), "GetXML"));
            Assert.Contains("id=\"d1\"", _page.ReadFile(Run("GetHtml"), "GetHtml"));
        }

        [Fact]
        public void ClearSelectionUnselectsTheOptions()
        {
            Assert.Equal("True", ToolbarInIE.Param(Run("ClearSelection", "tag=\"SELECT\" index=\"0\""), "IsSuccess"));
            Run("FireJSEvent", "tag=\"SELECT\" index=\"0\" JSEventName=\"onclick\"");
            Assert.Equal("-1", ToolbarInIE.Param(Run("GetAttribute", "tag=\"SELECT\" index=\"0\" AttrName=\"title\""), "GetAttribute"));
            // a single select that the toolbar cleared stays at -1, as IE keeps it
            Run("ClearSelection", "tag=\"SELECT\" index=\"1\"");
            Assert.Equal("-1", ToolbarInIE.Param(Run("GetAllAttribute", "tag=\"SELECT\" index=\"1\""), "selectedIndex"));
        }

        [Fact]
        public void SetSelectedJSElementIsSeenByTheFiredEventsScript()
        {
            Assert.Equal("True", ToolbarInIE.Param(Run("SetSelectedJSElement", "tag=\"SPAN\" index=\"0\""), "IsSuccess"));
            Assert.Equal("True", ToolbarInIE.Param(Run("FireJSEvent", "tag=\"A\" index=\"0\" JSEventName=\"onclick\""), "IsSuccess"));
            Assert.EndsWith("|s", ToolbarInIE.Param(Run("GetAttribute", "tag=\"A\" index=\"0\" AttrName=\"title\""), "GetAttribute"));
        }

        [Fact]
        public void HighlightsColourTheElementAndUnHighlightRestoresIt()
        {
            Run("DOMSelectElement", "DOM_ATTRIBUTE_ID=\"c1\"");
            Assert.Contains("#00ff66", Run("GetAttribute", "tag=\"INPUT\" type=\"checkbox\" index=\"0\" AttrName=\"Style\"").ToLower());
            _page.Hover("#c2", "\"c2\"");
            Assert.Equal("True", ToolbarInIE.Param(Run("Highlight"), "IsSuccess"));
            Assert.Contains("#00ff66", Run("GetAttribute", "tag=\"INPUT\" type=\"checkbox\" index=\"1\" AttrName=\"Style\"").ToLower());
            Run("UnHighlight");
            Assert.DoesNotContain("#00ff66", Run("GetAttribute", "tag=\"INPUT\" type=\"checkbox\" index=\"1\" AttrName=\"Style\"").ToLower());
        }

        [Fact]
        public void DOMHighlightFocusesTheElement()
        {
            // a hidden browser is not brought to the front (Win32, which Mono lacks)
            _page.IE.Post("<Settings><Setting name=\"BrowserHide\" value=\"true\"/></Settings>");
            Assert.Equal("True", ToolbarInIE.Param(Run("DOMHighlight", "tag=\"INPUT\" type=\"checkbox\" index=\"1\""), "IsSuccess"));
            _page.IE.Post("<Settings><Setting name=\"BrowserHide\" value=\"false\"/></Settings>");
            Assert.Equal("focused", ToolbarInIE.Param(Run("GetAttribute", "tag=\"INPUT\" type=\"checkbox\" index=\"1\" AttrName=\"title\""), "GetAttribute"));
        }

        [Fact]
        public void CaptureObjectInObjectTestCaptureAnswersThePathOfTheElementUnderTheMouse()
        {
            _page.Hover("#q", "\"q\"");
            string reply = Run("CaptureObject", "CaptureId=\"7\"");
            Assert.StartsWith("<Message name=\"CaptureResult\">", reply);
            Assert.Equal("True", ToolbarInIE.Param(reply, "IsSuccess"));
            Assert.Equal("7", ToolbarInIE.Param(reply, "CaptureId"));
            Assert.Contains("\"q\"", reply);
        }

        [Fact]
        public void CaptureObjectInCustomTableAndXmlTestCapture()
        {
            _page.Identify("ADFTable");
            _page.Mode("ACTION_CAPTURE_TABLE_TEST");
            _page.Hover("#adfCell", "ADFTable");
            string table = Run("CaptureObject", "GetValues=\"true\"");
            Assert.Equal("True", ToolbarInIE.Param(table, "IsSuccess"));
            Assert.Equal("c10,c11,c20,c21", DomPage.Attrs(table, "value"));
            _page.Mode("ACTION_CAPTURE_XML_TEST");
            _page.Hover("iframe[1]/pre", "data.xml");
            Assert.Equal("<?xml version=\"1.0\"?><root><item>1</item></root>", _page.ReadFile(Run("CaptureObject", "GetValues=\"true\""), "XML_FILE_PATH"));
        }

        [Fact]
        public void GetCustomElementAndGetCustomTableFindTheCustomObjectAroundAnElement()
        {
            _page.Identify("ADFTable");
            string element = Run("GetCustomElement", "id=\"adfCell\"");
            Assert.Contains("<Identification name=\"ADFTable\" />", element);
            Assert.Contains("value=\"adfTable\"", element);
            string table = Run("GetCustomTable", "id=\"adfCell\"");
            Assert.Contains("<Identification name=\"ADFTable\" />", table);
            Assert.Equal("c10,c11,c20,c21", DomPage.Attrs(table, "value"));
        }

        [Fact]
        public void CustomElementsOfAnIdentificationInADocumentAndInAllWindows()
        {
            _page.Identify("ADFTable");
            string elements = Run("GetCustomElements", "Identification=\"ADFTable\"");
            Assert.Equal("adfTable", Ids(elements));
            // TreeUtil.BuildTree marks the component as the tree's source element
            Assert.Equal("true", DomPage.Attrs(elements, "SourceElement"));
            Assert.Equal("adfBtn", Ids(Run("GetAllChildrenCustomElements", "Identification=\"ADFCommandButton\"")));
        }

        [Fact]
        public void GetAllCustomElementsFindsAComponentByItsAttributesAndItsIndex()
        {
            Assert.Equal("adfBtn", Ids(Run("GetAllCustomElements", "index=\"-1\" searchingPattern=\"Save\" searchingNext=\"true\"")));
            Assert.Equal("1", ToolbarInIE.Param(Run("GetCustomElementIndexByUniqueId", "uniqueId=\"adfTable\""), "GetCustomElementIndexByUniqueId"));
            string noWindow = _page.IE.Send("<Message name=\"GetCustomElementIndexByUniqueId\"><Parameter WindowIndex=\"5\" DocumentIndex=\"0\" uniqueId=\"adfTable\"/></Message>");
            Assert.Equal("False", ToolbarInIE.Param(noWindow, "IsSuccess"));
        }

        [Fact]
        public void PlaybackGetContentDocumentWindowCountFindComponentsInJQueryAndClearCookies()
        {
            _page.Mode("ACTION_PLAYBACK");
            string frame = Run("GetContentDocument", "tag=\"IFRAME\" index=\"0\"");
            Assert.Equal("0", ToolbarInIE.Param(frame, "WindowIndex"));
            Assert.Equal("1", ToolbarInIE.Param(frame, "DocumentIndex"));
            Assert.Equal("1", ToolbarInIE.Param(Run("GetWindowCount"), "GetWindowCount"));
            Assert.Equal("oj-button", DomPage.Attrs(Run("FindComponentsInJQuery", "Selector=\"#adfBtn\""), "componentType"));
            Run("ClearCookies");
            Run("FireJSEvent", "tag=\"A\" index=\"0\" JSEventName=\"onclick\"");
            Assert.StartsWith("|", ToolbarInIE.Param(Run("GetAttribute", "tag=\"A\" index=\"0\" AttrName=\"title\""), "GetAttribute"));
        }
    }
}
