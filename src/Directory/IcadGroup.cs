/*
 * Turns one HTTP reply into a group of files. The constructor reads the XML body, and
 * ExtractIcadContent walks its invoices, passing each invoice's receipts and then the invoice
 * itself to AddFile, tagged with that invoice's status. Failures are not thrown but collected in
 * ErrorsMutable together with the group Id, and the recorded map is always null.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using XmlMapper.Dto;
using XmlMapperDirectory;

namespace XmlMapperFatturePaServiceIcad.Directory
{
    public class IcadGroup : AbstractGroup
    {
        public IcadGroup(System.Net.Http.HttpResponseMessage response, IDirectory directory)
        {
            Id = directory.Id;
            Name = directory.Id;
            Directory = directory;

            IXmlMap map = null;

            if (response.IsSuccessStatusCode)
            {
                // Lettura stream da web services
                try
                {
                    var task = response.Content.ReadAsStreamAsync();
                    task.Wait();

                    XDocument xDoc = XDocument.Load(task.Result);

                    ExtractIcadContent(xDoc);
                }
                catch (Exception e)
                {
                    // Any exception from parsing or extraction lands here. A bad entry therefore
                    // stops the remaining files of this reply, while files already added stay in
                    // the group.
                    ErrorsMutable.Add(Tuple.Create(Id, e, map));
                }
            }
            else
            {
                Exception e = new IcadException($"Errore HTTP {response.StatusCode}");

                ErrorsMutable.Add(Tuple.Create(Id, e, map));
            }
        }

        protected void ExtractIcadContent(XDocument document)
        {
            IXmlMap map = null;
            // Selects the root's grandchildren, where ESITO, MESSAGGIO and FATTURE are looked up.
            // The query is deferred and reruns for each lookup.
            var allChildren = document.XPathSelectElements("/*/*/*");

            string esito = allChildren.Where(el => el.Name.LocalName == "ESITO").Select(el => el.Value).FirstOrDefault();

            // Only the exact text OK counts as success. Anything else, including a missing ESITO,
            // records the MESSAGGIO text as the error message, which is null when that element is
            // also absent.
            if (esito == "OK")
            {
                // Prossimo lavoro nel WS
                var fattureResponse = allChildren.Where(el1 => el1.Name.LocalName == "FATTURE").SelectMany(el1 => el1.Elements());

                foreach (var fattura in fattureResponse)
                {
                    ExtractIcadContentFattura(fattura);
                }
            }
            else
            {
                Exception e = new IcadException(allChildren.Where(el => el.Name.LocalName == "MESSAGGIO").Select(el => el.Value).FirstOrDefault());

                ErrorsMutable.Add(Tuple.Create(Id, e, map));
            }
        }

        protected void ExtractIcadContentFattura(XElement fattura)
        {
            var ns = fattura.Name.Namespace;
            // A missing Stato leaves stato null, and the attribute value is then ICAD_ alone.
            var stato = fattura.Element(ns + "Stato")?.Value;

            var fattureEsiti = fattura.Elements(ns + "Esiti").SelectMany(el1 => el1.Elements());

            foreach (var fatturaEsito in fattureEsiti)
            {
                ExtractIcadContentFile(fatturaEsito, stato);
            }

            ExtractIcadContentFile(fattura, stato);
        }

        protected void ExtractIcadContentFile(XElement file, string stato)
        {
            var ns = file.Name.Namespace;
            var nome = file.Element(ns + "Filename")?.Value ?? "NULL.XML";
            // A missing File element throws NullReferenceException and bad Base64 throws
            // FormatException; the constructor's catch records either one.
            var bytes = Convert.FromBase64String(file.Element(ns + "File").Value);
            var fullPath = Path.Combine(Id, nome);

            using (var mem = new MemoryStream(bytes))
            {
                var attributes = new System.Collections.Generic.Dictionary<string, object>();
                attributes["STATO"] = "ICAD_" + stato;

                // The stream is disposed as soon as AddFile returns.
                AddFile(nome, fullPath, mem, attributes);
            }
        }

        public override void MoveToOldDirectory()
        {
            // Noop
        }
    }
}
