/*
 * Starts the web service once through start.sh and shares it across the tests as an xUnit class
 * fixture. Startup waits until the service's WSDL can be downloaded. Each test posts a hand-built
 * SOAP 1.1 Verification_Request envelope, parses the XML text returned inside
 * Verification_RequestResult, and checks the result. Dispose sends SIGTERM to the started process
 * and waits for it to end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using Xunit;

namespace ZALNEZO.Tests
{
    // El servicio como lo arranca start.sh, con el registro de tests/register.sql
    public class Servicio : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/ZALNEZOWS.asmx";
        private readonly Process start;
        public string Wsdl;

        public Servicio()
        {
            // Goes five directories up from the test binaries' folder to the directory that holds
            // start.sh, since the script is started by relative name.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            start = Process.Start(new ProcessStartInfo("bash", "start.sh tests/register.sql") { WorkingDirectory = root, UseShellExecute = false });
            // Polls once a second. The WebException is rethrown after 121 failed attempts (i from
            // 0 to 120), or as soon as the started process has exited.
            for (int i = 0; Wsdl == null; i++)
            {
                try { Wsdl = new WebClient().DownloadString(Url + "?wsdl"); }
                catch (WebException) { if (i == 120 || start.HasExited) throw; Thread.Sleep(1000); }
            }
        }

        public XmlDocument Verification_Request(string ZipCode, string IDNumber)
        {
            // ZipCode and IDNumber are inserted without escaping, so callers must pass plain text
            // with no XML markup.
            string body = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<Verification_Request xmlns=\" http://ws.pellerel.example/zalnezo/\"><username>u</username><password>p</password>"
                + "<FirstName>Ana</FirstName><SurName>Molina</SurName><Gender>F</Gender><StreetAddress>12 Calle Mayor</StreetAddress>"
                + "<ZipCode>" + ZipCode + "</ZipCode><DateOfBirth>1980-01-01</DateOfBirth><IDNumber>" + IDNumber + "</IDNumber>"
                + "</Verification_Request></soap:Body></soap:Envelope>";
            WebClient client = new WebClient();
            client.Headers["Content-Type"] = "text/xml; charset=utf-8";
            client.Headers["SOAPAction"] = "\" http://ws.pellerel.example/zalnezo/Verification_Request\"";
            XmlDocument envelope = new XmlDocument();
            envelope.LoadXml(client.UploadString(Url, body));
            XmlDocument result = new XmlDocument();
            // The result element carries a second XML document as text, so its InnerText is parsed
            // again. A response without that element throws here.
            result.LoadXml(envelope.GetElementsByTagName("Verification_RequestResult")[0].InnerText);
            return result;
        }

        public void Dispose()
        {
            // Sends SIGTERM through the external kill command, then waits for the bash process
            // itself to exit.
            Process.Start("kill", "-TERM " + start.Id).WaitForExit();
            start.WaitForExit();
        }
    }

    public class VerificationRequestTests : IClassFixture<Servicio>
    {
        private readonly Servicio servicio;

        public VerificationRequestTests(Servicio servicio)
        {
            this.servicio = servicio;
        }

        [Fact]
        public void FlagsEachField()
        {
            // Expects an Outlet row that echoes the IDNumber, with 1 in each listed field and 0 in
            // ZipCode.
            XmlNode outlet = servicio.Verification_Request("9999", "8001015009087").SelectSingleNode("/NewDataSet/Outlet");

            Assert.Equal("8001015009087", outlet["IDNumber"].InnerText);
            foreach (string campo in new[] { "FirstName", "SurName", "Gender", "StreetAddress", "DateOfBirth" })
            {
                Assert.Equal("1", outlet[campo].InnerText);
            }
            Assert.Equal("0", outlet["ZipCode"].InnerText);
        }

        [Fact]
        public void UnknownIDNumberHasNoRow()
        {
            XmlDocument result = servicio.Verification_Request("2001", "1");

            Assert.Equal("NewDataSet", result.DocumentElement.Name);
            // An unknown ID number yields an empty NewDataSet root rather than an error.
            Assert.Empty(result.DocumentElement.ChildNodes);
        }

        [Fact]
        public void DescribesItself()
        {
            Assert.Contains("name=\"Verification_Request\"", servicio.Wsdl);
        }
    }
}
