using DotNetParser;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    public class DotNetParserTests
    {
        [Fact]
        public void ServiceNameComesFromTheWsdlFileName()
        {
            Assert.Equal("Calc_Service", UtilWSDL.GetWSDLName("/tmp/Calc-Service.wsdl"));
            Assert.Equal("Calc", UtilWSDL.GetWSDLName("http://localhost/Calc.asmx?wsdl"));
        }
    }
}
