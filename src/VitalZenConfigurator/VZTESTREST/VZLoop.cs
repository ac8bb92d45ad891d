using System;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Xml;

namespace VitalZenConfigurator.VZTESTREST
{
    /// <summary>
    /// Appel SOAP (RPC) du service VitalZen
    /// </summary>
    public class VZLoop
    {
        /// <summary>
        /// Adresse du service
        /// </summary>
        public string Url;

        /// <summary>
        /// Prend l'adresse où écoute le service : la première URL de URLS dans VitalZenService.exe.config
        /// </summary>
        public VZLoop()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VitalZenService.exe.config"));
            XmlNode node = doc.SelectSingleNode("//appSettings/add[@key='URLS']");
            // Only the first entry of the semicolon-separated URLS value is used. An empty value
            // makes [0] throw IndexOutOfRangeException.
            string url = node.Attributes["value"].InnerText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)[0];
            Url = url.Replace("://+", "://localhost").Replace("://*", "://localhost");
        }

        /// <summary>
        /// Envoie la commande au service et rend la réponse SOAP telle quelle
        /// </summary>
        public string SSV_Command(int numLecteur, string commande)
        {
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\""
                + " soap:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><soap:Body><tns:SSV_Command xmlns:tns=\"urn:VZLoop\">"
                + "<numLecteur xsi:type=\"xsd:int\">" + numLecteur + "</numLecteur>"
                + "<commande xsi:type=\"xsd:string\">" + SecurityElement.Escape(commande) + "</commande>"
                + "</tns:SSV_Command></soap:Body></soap:Envelope>";

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8";
                // The SOAPAction value keeps its double quotes.
                client.Headers["SOAPAction"] = "\"urn:VZLoop#SSV_Command\"";
                return client.UploadString(Url, envelope);
            }
        }
    }
}
