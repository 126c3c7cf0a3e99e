// Stand-in for the version web service whose client contract is src/WebService/WebServiceVersionSoap:
// the real service can't be had here. It answers GetVersion, GetVersionString and GetUpdateXmlFile over
// SOAP 1.1 from one DataSet XML file per software, <SoftwareName>.xml, in its data folder.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace VersionService
{
    public static class Program
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Tempuri = "http://tempuri.org/";
        private static readonly string[] Operations = { "GetVersion", "GetVersionString", "GetUpdateXmlFile" };

        /// <summary>
        /// Usage: VersionService [url, default http://127.0.0.1:8731/] [data folder, default its data/ folder]
        /// </summary>
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:8731/";
            string folder = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            Start(url, folder);
            Console.WriteLine("Version service stand-in listening on {0}, data from {1}", url, folder);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on the url and answers each request in the background until the listener is stopped.
        /// </summary>
        public static HttpListener Start(string url, string folder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (HttpListenerException)
                    {
                        break;
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    Answer(context, folder);
                }
            });
            return listener;
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            using (context.Response)
            {
                XElement request = XDocument.Load(context.Request.InputStream).Root.Element(XName.Get("Body", Soap)).Elements().First();
                string operation = request.Name.LocalName;
                if (!Operations.Contains(operation))
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                DataSet dataSet = Load(folder, (string)request.Element(XName.Get("SoftwareName", Tempuri)));
                DataRow row = dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0 ? dataSet.Tables[0].Rows[0] : null;

                context.Response.ContentType = "text/xml; charset=utf-8";
                using (XmlWriter writer = XmlWriter.Create(context.Response.OutputStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartElement("soap", "Envelope", Soap);
                    writer.WriteStartElement("Body", Soap);
                    writer.WriteStartElement(operation + "Response", Tempuri);
                    writer.WriteStartElement(operation + "Result", Tempuri);
                    switch (operation)
                    {
                        case "GetVersion":
                            writer.WriteString(row == null ? "0" : Convert.ToInt32(row["Version"]).ToString());
                            break;
                        case "GetVersionString":
                            writer.WriteString(row == null ? "" : row["VersionString"].ToString());
                            break;
                        default:
                            // GetUpdateXmlFile: schema then diffgram, as the client's XmlSerializer reads a DataSet.
                            ((IXmlSerializable)dataSet).WriteXml(writer);
                            break;
                    }
                    writer.WriteEndDocument();
                }
            }
        }

        private static DataSet Load(string folder, string softwareName)
        {
            var dataSet = new DataSet();
            string file = Path.Combine(folder, softwareName + ".xml");
            if (!string.IsNullOrEmpty(softwareName) && File.Exists(file))
            {
                dataSet.ReadXml(file);
            }
            return dataSet;
        }
    }
}
