/*
 * Tests of the request signature, the day-by-day split of the range and the reading of one reply
 * into a group of files.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;
using XmlMapper.Crypt;
using XmlMapperFatturePaServiceIcad.Directory;
using XmlMapperFatturePaServiceIcad.Dto;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XmlMapperFatturePaServiceIcad.Tests
{
    /// <summary>
    /// The assembly attribute above turns off parallel tests. This matters because ImportTests
    /// swaps the global Console.Out while a test runs.
    /// </summary>
    public class UnitTests
    {
        [Fact]
        public void ComputeHashSignsTheDatesAndImpiantoElseRetista()
        {
            // Expected values from: printf '01-03-202601-03-2026P7' | openssl enc -des-ede -K $(printf segreto | md5sum | cut -c1-32) | base64
            Assert.Equal("r/YZ01n9/fDhefTH0UWzAKqzYI4Ar/Pn", IcadUtils.ComputeHash("01-03-2026", "01-03-2026", "segreto", "R3", "P7"));
            // The DateTime overload must give the same signature as the same dates written as
            // dd-MM-yyyy strings.
            Assert.Equal("r/YZ01n9/fDhefTH0UWzAKqzYI4Ar/Pn", IcadUtils.ComputeHash(new DateTime(2026, 3, 1), new DateTime(2026, 3, 1), "segreto", "R3", "P7"));
            // With the same dates but no impianto, the signature differs from the one above.
            Assert.Equal("r/YZ01n9/fDhefTH0UWzADN0izGjlE4I", IcadUtils.ComputeHash("01-03-2026", "01-03-2026", "segreto", "R3"));
        }

        [Fact]
        public void SplitGivesOnePieceADayWithTheOriginSettings()
        {
            // The explicit cast wraps plain text, so Key.Value is "segreto" with no decryption.
            var origin = new IcadParameters { Key = (EncryptedString)"segreto", Dal = "01-03-2026", Al = "03-03-2026", Retista = "R3", Impianto = "P7", Interno = false, Url = "http://u" };
            // Three days split by one day give three pieces. Each piece has Dal equal to Al, and
            // every other setting is copied from the origin.
            var pieces = origin.Split(TimeSpan.FromDays(1)).ToList();

            Assert.Equal(new[] { "01-03-2026", "02-03-2026", "03-03-2026" }, pieces.Select(p => p.Dal));
            Assert.All(pieces, p => Assert.Equal((p.Dal, "segreto", "R3", "P7", false, "http://u"), (p.Al, p.Key.Value, p.Retista, p.Impianto, p.Interno, p.Url)));

            // Dal after Al gives no pieces.
            origin.Dal = "04-03-2026";
            Assert.Empty(origin.Split(TimeSpan.FromDays(1)));
        }

        private static IcadGroup Group(string fatture, string esito = "OK", HttpStatusCode status = HttpStatusCode.OK)
        {
            // With ESITO set to KO, the group's single error carries the MESSAGGIO text.
            var xml = $"<R><X><ESITO>{esito}</ESITO><MESSAGGIO>Firma non valida</MESSAGGIO><FATTURE>{fatture}</FATTURE></X></R>";
            // From after To: the directory posts no request.
            var directory = new IcadDirectory(new IcadParameters { Dal = "02-03-2026", Al = "01-03-2026", Url = "u" });

            // The response is built in memory, so no HTTP request is made.
            return new IcadGroup(new HttpResponseMessage(status) { Content = new StringContent(xml) }, directory);
        }

        private static string File(string name, string base64)
        {
            return $"<Filename>{name}</Filename><File>{base64}</File>";
        }

        [Fact]
        public void GroupTakesReceiptsThenInvoiceOrRecordsTheError()
        {
            // Each file holds one byte. Reading the files in order must give "BCA", which shows
            // the receipts come first, then the invoice.
            var ok = Group($"<F>{File("f.xml", "QQ==")}<Stato>CONSEGNATA</Stato><Esiti><E>{File("rc.xml", "Qg==")}</E><E>{File("ne.xml", "Qw==")}</E></Esiti></F>");
            Assert.Equal(new[] { "rc.xml", "ne.xml", "f.xml" }, ok.Files.Select(f => f.Name));
            Assert.Equal("BCA", string.Concat(ok.Files.Select(f => (char)f.Content.Single())));
            // The invoice's Stato is prefixed with ICAD_ and set on every file, receipts included.
            Assert.All(ok.Files, f => Assert.Equal("ICAD_CONSEGNATA", f.Attributes["STATO"]));
            Assert.Empty(ok.Errors);

            // "!!" is not valid Base64. The receipt read before it is kept, the invoice is not
            // added, and one FormatException is recorded.
            var bad = Group($"<F>{File("f.xml", "QQ==")}<Esiti><E>{File("rc.xml", "Qg==")}</E><E>{File("ne.xml", "!!")}</E></Esiti></F>");
            Assert.Equal("rc.xml", Assert.Single(bad.Files).Name);
            Assert.IsType<FormatException>(Assert.Single(bad.Errors).Item2);

            Assert.Equal("Firma non valida", Assert.Single(Group("", "KO").Errors).Item2.Message);
            // A status other than success becomes a single error that names the status, with no
            // files.
            Assert.Equal("Errore HTTP NotFound", Assert.Single(Group("", status: HttpStatusCode.NotFound).Errors).Item2.Message);
        }
    }
}
