using System;
using System.Collections.Generic;
using System.Linq;
using Accessibility;
using Oracle.GALDELIX.OpenScript.IEToolBar.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.Command;
using Oracle.GALDELIX.OpenScript.IEToolBar.DataObject;
using Oracle.GALDELIX.OpenScript.IEToolBar.Extensions;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Actions;
using Oracle.GALDELIX.OpenScript.IEToolBar.MSAAExtension.Util;
using Oracle.GALDELIX.OpenScript.IEToolBar.Result;
using Xunit;
using MessageBuilder = Oracle.GALDELIX.OpenScript.IEToolBar.Util.MessageBuilder;

namespace OpenScriptToolBar.Tests
{
    [CollectionDefinition("Singletons")]
    public class SingletonsCollection : ICollectionFixture<ToolbarExtensions>
    {
    }

    // The extensions loaded once, by IEManager.InitializeController as the toolbar connects to the IDE.
    public class ToolbarExtensions : IDisposable
    {
        public MessageBase SelectNodeAfterLoad { get; private set; }
        public IdeConnection Connection { get; private set; }

        public ToolbarExtensions()
        {
            Connection = new IdeConnection();
            SelectNodeAfterLoad = MessageBuilder.LoadMessageFromString(
                "<Message name=\"SelectNode\"><Parameter AppType=\"AccMenuItem\" MenuPath=\"File->Open\"/></Message>");
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    // The MSAA extension (004): loaded from the cfg beside the toolbar, handed the IDE's "Acc" messages.
    [Collection("Singletons")]
    public class MSAAExtensionTests
    {
        private readonly ToolbarExtensions _extensions;

        public MSAAExtensionTests(ToolbarExtensions extensions)
        {
            _extensions = extensions;
        }

        [Fact]
        public void ExtensionIsLoadedFromTheCfgAndRegistersItsMessages()
        {
            Assert.Single(ExtensionManager.Instance.Extensions.OfType<MSAAToolbarExtension>());
            Assert.IsType<MSAASelectNode>(_extensions.SelectNodeAfterLoad);
        }

        [Fact]
        public void AccCommandGoesToTheExtensionAndHtmlCommandDoesNot()
        {
            var acc = (CommandBase)MessageBuilder.LoadMessageFromString(
                "<Message name=\"GetChildren\"><Parameter WindowIndex=\"0\" DocumentIndex=\"0\" tag=\"AccPushButton\"/></Message>");
            var html = (CommandBase)MessageBuilder.LoadMessageFromString(
                "<Message name=\"GetChildren\"><Parameter WindowIndex=\"0\" DocumentIndex=\"0\" tag=\"INPUT\"/></Message>");
            ResultBase before = new ResultBase { Source = acc }, result = before;

            Assert.True(ExtensionManager.OnCommand(acc, ref result));
            Assert.NotSame(before, result);
            Assert.Same(acc, result.Source);
            Assert.False(result.IsSuccess); // no parent window or element to search

            result = new ResultBase { Source = html };
            Assert.False(ExtensionManager.OnCommand(html, ref result));
        }

        [Fact]
        public void AccActionIsPlayedByTheExtensionAndHtmlActionIsNot()
        {
            var acc = (ActionBase)MessageBuilder.LoadMessageFromString(
                "<Message name=\"Click\"><Parameter AppType=\"AccPushButton\" WindowIndex=\"0\" DocumentIndex=\"0\" role=\"PushButton\" Accindex=\"0\"/></Message>");
            var html = (ActionBase)MessageBuilder.LoadMessageFromString(
                "<Message name=\"Click\"><Parameter WindowIndex=\"0\" DocumentIndex=\"0\" tag=\"INPUT\" index=\"0\"/></Message>");
            ResultBase result = new ResultBase();

            Assert.True(ExtensionManager.OnPlayAction(acc, ref result));
            Assert.Same(acc, result.Source);
            Assert.False(result.IsSuccess);

            result = new ResultBase();
            Assert.False(ExtensionManager.OnPlayAction(html, ref result));
        }

        [Fact]
        public void PathAttributesNameTheRoleAndTheStatesButFocus()
        {
            // ROLE_SYSTEM_CHECKBUTTON; STATE_SYSTEM_FOCUSED | CHECKED | READONLY | FOCUSABLE
            var checkBox = new MSAAObject(new Accessible { Role = 0x2C, State = 0x4 | 0x10 | 0x40 | 0x100000 });
            Dictionary<string, string> attrs = ObjectPath.GetAttributes(checkBox);

            Assert.Equal("CheckButton", attrs["role"]);
            Assert.Equal("Checked,ReadOnly", attrs["state"]);
            Assert.True(checkBox.IsChecked());

            var focused = new MSAAObject(new Accessible { Role = 0x2A, State = 0x4 | 0x100000 });
            Assert.Equal("Text", ObjectPath.GetAttributes(focused)["role"]);
            Assert.Equal("None", ObjectPath.GetAttributes(focused)["state"]);
            Assert.True(focused.IsFocused());
        }

        // an accessible object with a role and a state, and no children
        private class Accessible : IAccessible
        {
            public int Role, State;
            public object accParent { get { return null; } }
            public int accChildCount { get { return 0; } }
            public object accFocus { get { return null; } }
            public object accSelection { get { return null; } }
            public object get_accChild(object child) { return null; }
            public string get_accName(object child) { return "OK"; }
            public string get_accValue(object child) { return ""; }
            public string get_accDescription(object child) { return ""; }
            public object get_accRole(object child) { return Role; }
            public object get_accState(object child) { return State; }
            public string get_accHelp(object child) { return null; }
            public int get_accHelpTopic(out string file, object child) { file = null; return 0; }
            public string get_accKeyboardShortcut(object child) { return null; }
            public string get_accDefaultAction(object child) { return "Check"; }
            public void accSelect(int flags, object child) { }
            public void accLocation(out int left, out int top, out int width, out int height, object child) { left = top = width = height = 0; }
            public object accNavigate(int dir, object start) { return null; }
            public object accHitTest(int x, int y) { return null; }
            public void accDoDefaultAction(object child) { }
            public void set_accName(object child, string name) { }
            public void set_accValue(object child, string value) { }
        }
    }
}
