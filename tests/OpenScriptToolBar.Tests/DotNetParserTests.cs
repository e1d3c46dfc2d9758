using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DotNetParser;
using Xunit;

namespace OpenScriptToolBar.Tests
{
    // Runs `mono DotNetParser.exe <wsdl> <outDir>` as users do, with the SDK stand-in (stubs/netfx-sdk) in a temporary Mono registry.
    public class DotNetParserTests : IDisposable
    {
        const string Wsdl = @"<definitions xmlns='http://schemas.xmlsoap.org/wsdl/' xmlns:soap='http://schemas.xmlsoap.org/wsdl/soap/' xmlns:s='http://www.w3.org/2001/XMLSchema' xmlns:tns='urn:calc' targetNamespace='urn:calc'>
 <types><s:schema elementFormDefault='qualified' targetNamespace='urn:calc'>
  <s:element name='Add'><s:complexType><s:sequence><s:element name='a' type='s:int'/><s:element name='b' type='s:int'/></s:sequence></s:complexType></s:element>
  <s:element name='Echo'><s:complexType><s:sequence><s:element name='text' type='s:string'/></s:sequence></s:complexType></s:element>
  <s:element name='Done'><s:complexType/></s:element>
  <s:complexType name='Node'><s:sequence><s:element name='name' type='s:string'/><s:element minOccurs='0' name='next' type='tns:Node'/></s:sequence></s:complexType>
  <s:element name='Link'><s:complexType><s:sequence><s:element name='node' type='tns:Node'/></s:sequence></s:complexType></s:element>
 </s:schema></types>
 <message name='AddIn'><part name='p' element='tns:Add'/></message>
 <message name='EchoIn'><part name='p' element='tns:Echo'/></message>
 <message name='LinkIn'><part name='p' element='tns:Link'/></message>
 <message name='Out'><part name='p' element='tns:Done'/></message>
 <portType name='CalcSoap'>
  <operation name='Add'><input message='tns:AddIn'/><output message='tns:Out'/></operation>
  <operation name='Echo'><input message='tns:EchoIn'/><output message='tns:Out'/></operation>
  <operation name='Link'><input message='tns:LinkIn'/><output message='tns:Out'/></operation>
 </portType>
 <binding name='CalcSoap' type='tns:CalcSoap'><soap:binding transport='http://schemas.xmlsoap.org/soap/http'/>
  <operation name='Add'><soap:operation soapAction='urn:calc/Add'/><input><soap:body use='literal'/></input><output><soap:body use='literal'/></output></operation>
  <operation name='Echo'><soap:operation soapAction='urn:calc/Echo'/><input><soap:body use='literal'/></input><output><soap:body use='literal'/></output></operation>
  <operation name='Link'><soap:operation soapAction='urn:calc/Link'/><input><soap:body use='literal'/></input><output><soap:body use='literal'/></output></operation>
 </binding>
 <service name='Calc'><port name='CalcSoap' binding='tns:CalcSoap'><soap:address location='http://localhost:PORT/Calc.asmx'/></port></service>
</definitions>";

        readonly string m_dir = Path.Combine(Path.GetTempPath(), "dotnetparser-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        // the output folder's name has a space, and Link's Node holds a Node
        [Fact]
        public void EachWebMethodOfTheWsdlIsCalledOnce()
        {
            string registry = SetUpSdk();
            TcpListener free = new TcpListener(IPAddress.Any, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string wsdl = Path.Combine(m_dir, "Calc.wsdl");
            File.WriteAllText(wsdl, Wsdl.Replace("PORT", port.ToString()));

            // all addresses: the Parser turns localhost into the machine name, which must still be this machine
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            List<string> requests = new List<string>();
            new Thread(() => Serve(listener, requests)) { IsBackground = true }.Start();
            string output = Run("mono", ParserArgs(wsdl), registry);
            listener.Close();

            requests.Sort();
            Assert.Equal(new[] { "<Add xmlns=\"urn:calc\"><a>0</a><b>0</b></Add>", "<Echo xmlns=\"urn:calc\"><text>string</text></Echo>",
                "<Link xmlns=\"urn:calc\"><node><name>string</name></node></Link>" }, requests);
            Assert.True(File.Exists(Path.Combine(m_dir, "out dir", "Calc.dll")), output);
        }

        [Fact]
        public void AWsdlThatCannotBeReadIsReportedAndBuildsNoProxy()
        {
            string output = Run("mono", ParserArgs(Path.Combine(m_dir, "Missing.wsdl")), SetUpSdk());
            Assert.Contains("Error: ExerciseType", output);
            Assert.False(File.Exists(Path.Combine(m_dir, "out dir", "Missing.dll")), output);
        }

        [Fact]
        public void WithoutTheSdkInTheRegistryTheRunIsReported()
        {
            string output = Run("mono", ParserArgs(Path.Combine(m_dir, "Calc.wsdl")), Path.Combine(m_dir, "registry"));
            Assert.Contains("Error: Execute", output);
        }

        [Fact]
        public void ServiceNameComesFromTheWsdlFileName()
        {
            Assert.Equal("Calc_Service", UtilWSDL.GetWSDLName("/tmp/Calc-Service.wsdl"));
            Assert.Equal("Calc", UtilWSDL.GetWSDLName("http://localhost/Calc.asmx?wsdl"));
        }

        string ParserArgs(string wsdl)
        {
            return "\"" + typeof(UtilWSDL).Assembly.Location + "\" \"" + wsdl + "\" \"" + Path.Combine(m_dir, "out dir") + "\"";
        }

        string SetUpSdk()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            string registry = Path.Combine(m_dir, "registry");
            Run("bash", "\"" + Path.Combine(dir, "stubs", "netfx-sdk", "setup.sh") + "\" \"" + Path.Combine(m_dir, "sdk") + "\"", registry);
            return registry;
        }

        // runs a program with MONO_REGISTRY_PATH set, traces on standard output; returns that output once it exits with 0
        static string Run(string program, string args, string registry)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, args);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, program + " " + args + Environment.NewLine + output);
                return output;
            }
        }

        // a SOAP endpoint: keeps the body element of each request and answers with an empty response
        static void Serve(HttpListener listener, List<string> requests)
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    int start = body.IndexOf("<soap:Body>") + "<soap:Body>".Length;
                    requests.Add(body.Substring(start, body.IndexOf("</soap:Body>") - start));
                    byte[] answer = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body><Done xmlns='urn:calc'/></soap:Body></soap:Envelope>");
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
