using System;
using Oracle.GALDELIX.OpenScript.IEToolBar.ComInterop;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // ComUtil on managed objects, as the toolbar meets the DOM of the Internet Explorer stand-in.
    public class ComUtilTests
    {
        public class Window
        {
            public object webdom { get; set; }
        }

        [Fact]
        public void PutPropertySetsWhatGetPropertyReadsAndAnUnknownNameReadsNull()
        {
            Window window = new Window();
            object recorder = new object();

            ComUtil.PutPropertyToIDispatch_IE9StandardMode(window, "webdom", recorder);

            Assert.Same(recorder, window.webdom);
            Assert.Same(recorder, ComUtil.GetPropertyFromIDispatch(window, "webdom"));
            Assert.Null(ComUtil.GetPropertyFromIDispatch(window, "WebdomJavascriptRegistered"));
        }

        [Fact]
        public void WrappedObjectPtrIsAnIdentity()
        {
            Window a = new Window(), b = new Window();

            Assert.Equal(ComUtil.GetWrappedObjectPtr(a), ComUtil.GetWrappedObjectPtr(a));
            Assert.NotEqual(ComUtil.GetWrappedObjectPtr(a), ComUtil.GetWrappedObjectPtr(b));
            ComUtil.SafeReleaseComObject(a);
        }
    }
}
