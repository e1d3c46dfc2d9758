using Oracle.GALDELIX.OpenScript.IEToolBar.Win32Helper;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    public class Win32HelperTests
    {
        [Fact]
        public void StateTextNamesEachStateOfTheMask()
        {
            // STATE_SYSTEM_FOCUSED | STATE_SYSTEM_READONLY | STATE_SYSTEM_FOCUSABLE
            string text = AccState.GetStateText(0x4 | 0x40 | 0x100000);

            Assert.Contains("Focused", text);
            Assert.Contains("ReadOnly", text);
            Assert.DoesNotContain("Checked", text);
            Assert.Equal("None", AccState.GetStateText(0));
        }

        [Fact]
        public void RoleOfARoleNumber()
        {
            Assert.Equal(AccRole.RoleType.PushButton, AccRole.GetRole(0x2B));
            Assert.Equal(AccRole.RoleType.None, AccRole.GetRole(0x3D)); // ROLE_SYSTEM_CLOCK: not told apart
        }
    }
}
