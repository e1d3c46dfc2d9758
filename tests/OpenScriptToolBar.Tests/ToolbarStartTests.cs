using Xunit;

namespace OpenScriptToolBar.Tests
{
    // The start: stubs/iexplore loads the registered toolbar, which connects through the helper service to the IDE.
    [Collection("IE")]
    public class ToolbarStartTests
    {
        private const string Page = "<html><head><title>Start</title></head><body><input id=\"q\" type=\"text\" value=\"abc\"/></body></html>";

        [Fact]
        public void ToolbarInIEConnectsAndAnswersTestConnectionAndQueryBrowser()
        {
            using (var ie = new ToolbarInIE(Page))
            {
                Assert.Contains("name=\"RegisterHelper\" browserId=\"" + ie.ProcessId + "\"", ie.NextFromHelper());
                Assert.Contains("helperStatus=\"Running\"", ie.NextFromHelper());
                Assert.Equal("<Message name=\"Result\"><Parameter AppType=\"HTML\" /><Parameter IsSuccess=\"True\" /></Message>", ie.Send("TestConnection"));
                Assert.Equal(ie.ProcessId.ToString(), ie.Send("QUERY_BROWSER"));
            }
        }
    }
}
