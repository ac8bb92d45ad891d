/*
 * Runs VZLoop.SSV_Command against an HttpListener on a free loopback port. It writes a service
 * config whose first URL uses the + host, and a background task answers one request with a fixed
 * SOAP response. The test then checks the SOAPAction header, the encoded arguments and that the
 * answer comes back unchanged.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VitalZenConfigurator.VZTESTREST;
using Xunit;

namespace VitalZenConfigurator.Tests
{
    public class VZLoopTests
    {
        [Fact]
        public async Task SSVCommandPostsTheCommandToTheServiceOfTheConfigAndReturnsItsAnswer()
        {
            // Binding to port 0 lets the system choose a free port. The listener is stopped
            // straight away so that HttpListener can take that port.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();

            // VZLoop reads this file from the application base directory. It uses only the first
            // URL, and turns "+" into localhost so that it matches the listener prefix below. The
            // second URL must never be called.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "VitalZenService.exe.config"),
                "<configuration><appSettings><add key=\"URLS\" value=\"http://+:" + port + "/VitalZen/;http://+:1/Autre/\"/></appSettings></configuration>");
            string reponse = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><SOAP-ENV:Body>"
                + "<ns1:SSV_CommandResponse xmlns:ns1=\"urn:VZLoop\"><return xsi:type=\"xsd:string\">P</return></ns1:SSV_CommandResponse></SOAP-ENV:Body></SOAP-ENV:Envelope>";

            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add("http://localhost:" + port + "/VitalZen/");
                listener.Start();
                // The server side runs on its own task because SSV_Command blocks until the
                // response is closed. GetContext waits for exactly one request.
                Task<string> requete = Task.Run(() =>
                {
                    HttpListenerContext context = listener.GetContext();
                    string corps = new StreamReader(context.Request.InputStream).ReadToEnd();
                    string soapAction = context.Request.Headers["SOAPAction"];
                    byte[] octets = System.Text.Encoding.UTF8.GetBytes(reponse);
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(octets, 0, octets.Length);
                    context.Response.Close();
                    // The header goes in front of the body so that the assertion below can test
                    // the part before the first '<' on its own.
                    return soapAction + corps;
                });

                string resultsCall = new VZLoop().SSV_Command(0, "CP");

                string recu = await requete;
                // The SOAPAction value holds no '<', so the text before the first '<' is the
                // header alone.
                Assert.Contains("SSV_Command", recu.Substring(0, recu.IndexOf('<')));
                Assert.Contains("<numLecteur xsi:type=\"xsd:int\">0</numLecteur><commande xsi:type=\"xsd:string\">CP</commande>", recu);
                // The raw SOAP envelope is returned as received, with no parsing of the return
                // element.
                Assert.Equal(reponse, resultsCall);
                Assert.True(resultsCall.IndexOf("<return xsi:type=\"xsd:string\">P</return>") > 0);
            }
        }
    }
}
