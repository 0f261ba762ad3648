/*
 * Stand-in for the remote invoice web service, which can't be reached from here: an HttpListener that
 * answers POST .../MultiPOService.svc/FattureConDateImpianto.xml (a site's invoices) and
 * .../FattureEsterneConDateImpianto.xml (a retailer's external invoices) from a data folder. The
 * JSON request's hashedString is checked against the shared key with IcadUtils.ComputeHash.
 * Start: dotnet run --project stubs/IcadService -- PORT KEY DATA_FOLDER
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using XmlMapperFatturePaServiceIcad;

namespace IcadServiceStub
{
    public class ServizioIcad : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _key;
        private readonly string _data;

        public ServizioIcad(int port, string key, string data)
        {
            _key = key;
            _data = data;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            new ServizioIcad(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine($"In ascolto su http://127.0.0.1:{args[0]}/MultiPOService.svc");
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (HttpListenerException) { return; }

                using (var response = context.Response)
                {
                    var path = context.Request.Url.AbsolutePath;
                    bool interno = path.EndsWith("/MultiPOService.svc/FattureConDateImpianto.xml");
                    if (!interno && !path.EndsWith("/MultiPOService.svc/FattureEsterneConDateImpianto.xml"))
                    {
                        response.StatusCode = 404;
                        continue;
                    }

                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                        body = reader.ReadToEnd();

                    response.ContentType = "application/xml";
                    Risposta(JObject.Parse(body), interno).Save(response.OutputStream);
                }
            }
        }

        /// <summary>
        /// The reply: ESITO OK with the invoices of the code in da..a (both included), their
        /// receipts only when esiti is true; ESITO KO with the reason for a missing date or a
        /// wrong signature.
        /// </summary>
        private XDocument Risposta(JObject request, bool interno)
        {
            string da = (string)request["da"], a = (string)request["a"], retista = (string)request["retista"], impianto = (string)request["impianto"];
            string esito = "OK", messaggio = "";
            var fatture = new XElement("FATTURE");

            if (!DateTime.TryParseExact(da, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var dal) ||
                !DateTime.TryParseExact(a, "dd-MM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var al))
            {
                esito = "KO";
                messaggio = "Date da e a mancanti o non nel formato gg-mm-aaaa";
            }
            else if ((string)request["hashedString"] != IcadUtils.ComputeHash(da, a, _key, retista, impianto))
            {
                esito = "KO";
                messaggio = "Firma hashedString non valida";
            }
            else
            {
                // fatture.txt: data;impianto;retista;interno;stato;file;ricevute separate da virgole
                foreach (var riga in File.ReadAllLines(Path.Combine(_data, "fatture.txt")).Where(r => !r.StartsWith("#")).Select(r => r.Split(';')))
                {
                    var data = DateTime.ParseExact(riga[0], "dd-MM-yyyy", CultureInfo.InvariantCulture);
                    if (data < dal || data > al || bool.Parse(riga[3]) != interno || riga[interno ? 1 : 2] != (interno ? impianto : retista))
                        continue;

                    var esiti = new XElement("Esiti");
                    if ((bool?)request["esiti"] ?? false)
                        esiti.Add(riga[6].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(f => Elemento("Esito", f)));

                    fatture.Add(Elemento("Fattura", riga[5], new XElement("Stato", riga[4]), esiti));
                }
            }

            return new XDocument(new XElement("Risposta", new XElement("Risultato", new XElement("ESITO", esito), new XElement("MESSAGGIO", messaggio), fatture)));
        }

        private XElement Elemento(string name, string filename, params object[] content)
        {
            var bytes = File.ReadAllBytes(Path.Combine(_data, filename));
            return new XElement(name, new XElement("Filename", filename), new XElement("File", Convert.ToBase64String(bytes)), content);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
