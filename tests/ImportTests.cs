/*
 * The jobs run through Program.Main as a user runs them, against the stand-in service started on a
 * free loopback port, with a temporary database and settings file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IcadServiceStub;
using Microsoft.Data.Sqlite;
using Xunit;

namespace XmlMapperFatturePaServiceIcad.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temporary folder, port
    /// and service, and Dispose removes them.
    /// </summary>
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// Listed in the order Rows returns them, sorted by NOME. Each entry is the file name, a
        /// space, then the stored state.
        /// </summary>
        private static readonly string[] FattureP7 =
        {
            "IT01234567890_00001.xml ICAD_CONSEGNATA", "IT01234567890_00001_NE_002.xml ICAD_CONSEGNATA", "IT01234567890_00001_RC_001.xml ICAD_CONSEGNATA",
            "IT01234567890_00002.xml ICAD_SCARTATA", "IT01234567890_00002_NS_001.xml ICAD_SCARTATA", "IT01234567890_00003.xml ICAD_CONSEGNATA"
        };

        private readonly string _dir = System.IO.Directory.CreateTempSubdirectory().FullName;
        private readonly int _port;
        private readonly ServizioIcad _servizio;

        public ImportTests()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The data folder is found relative to the test output directory, four levels up.
            _servizio = new ServizioIcad(_port, "segreto", Path.Combine(AppContext.BaseDirectory, "../../../../stubs/IcadService/data"));
        }

        public void Dispose()
        {
            _servizio.Dispose();
            System.IO.Directory.Delete(_dir, true);
        }

        private string Ini { get { return Path.Combine(_dir, "settings.ini"); } }
        private string Db { get { return "Data Source=" + Path.Combine(_dir, "fatture.db"); } }

        private string[] Import(params string[] options)
        {
            // The tests rely on these positions: index 1 is the URL value and index 3 is the key
            // value.
            return new[] { "--url", $"http://127.0.0.1:{_port}/MultiPOService.svc", "--key", "segreto", "--dal", "01-03-2026", "--al", "03-03-2026", "--connection", Db }.Concat(options).ToArray();
        }

        private string Run(params string[] args)
        {
            // Console output is captured so the tests can check messages. The finally block
            // restores the real writer even if Main throws.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            // "--ini" is appended to every run, so each run reads and writes only the temporary
            // settings file.
            try { Program.Main(args.Concat(new[] { "--ini", Ini }).ToArray()); }
            finally { Console.SetOut(console); }
            return output.ToString();
        }

        private List<string> Rows()
        {
            var rows = new List<string>();
            using (var connection = new SqliteConnection(Db))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                // Rows are ordered by NOME so they can be compared with fixed arrays.
                command.CommandText = "SELECT NOME || ' ' || STATO FROM FATTUREPA ORDER BY NOME";
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        rows.Add(reader.GetString(0));
            }
            return rows;
        }

        [Fact]
        public void SiteImportStoresItsFilesOfTheRangeOnce()
        {
            // The same range is imported twice. The rows must still hold each name once, since a
            // repeated NOME replaces its row.
            Run(Import("--impianto", "P7", "--retista", "R3"));
            Assert.Contains(": 1 file salvati", Run(Import("--impianto", "P7", "--retista", "R3")));
            Assert.Equal(FattureP7, Rows());
        }

        [Fact]
        public void RetailerImportStoresOnlyItsExternalInvoices()
        {
            Run(Import("--interno", "false", "--retista", "R3", "--impianto", "P7"));
            Assert.Equal(new[] { "IT09876543210_00006.xml ICAD_CONSEGNATA", "IT09876543210_00006_RC_001.xml ICAD_CONSEGNATA" }, Rows());
        }

        [Fact]
        public void ErrorsAreReportedNotThrown()
        {
            var args = Import("--impianto", "P7");
            // Swapping the key makes the signature wrong. The service replies KO, the reason is
            // printed, and nothing is stored.
            args[3] = "sbagliata";
            Assert.Contains("Firma hashedString non valida", Run(args));
            Assert.Empty(Rows());

            // Nothing listens on loopback port 1, so the connection failure must appear in the
            // output rather than escape as an exception.
            args[1] = "http://127.0.0.1:1/MultiPOService.svc";
            Assert.Contains("127.0.0.1:1", Run(args));
            // An option that was never set up is reported by the parser, and the run stops before
            // the settings are loaded.
            Assert.Contains("Opzione sconosciuta: --dall", Run("--dall", "01-03-2026"));
        }

        [Fact]
        public void SavedSettingsHoldTheKeyEncryptedAndImportAlone()
        {
            // The existing section must survive the save, because the loader rewrites the file
            // with every section it read.
            File.WriteAllText(Ini, "[altro]\nvalore=1\n");
            // With "--save" the settings are only written, and the test expects nothing to be
            // printed.
            Assert.Empty(Run(Import("--impianto", "P7", "--retista", "R3", "--save")));

            var ini = File.ReadAllText(Ini);
            Assert.DoesNotContain("segreto", ini);
            Assert.Contains("[altro]", ini);

            // Run with only "--ini" takes every setting from the saved file.
            Run();
            Assert.Equal(FattureP7, Rows());
        }

        [Fact]
        public void AnIcadOptionMakesTheFileSectionUnused()
        {
            Run(Import("--impianto", "P7", "--save"));
            // When one option of the section is given on the command line, that section is flagged
            // and not read from the file. The test expects no import to run and no rows to be
            // stored.
            Assert.DoesNotContain("Executing", Run("--impianto", "P9"));
            Assert.Empty(Rows());

            // An unparsable value in the file must come out as a printed message that quotes the
            // value.
            File.WriteAllText(Ini, "[icad]\ninterno=forse\n");
            Assert.Contains("'forse'", Run());
        }
    }
}
