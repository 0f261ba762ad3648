/*
 * Builds the signature string the remote service expects on each request, from the date bounds, a
 * site or retailer code and the shared key. The DateTime overload only formats both dates as
 * day-month-year and defers to the string overload. IcadParameters calls the string overload
 * directly with its already formatted Dal and Al.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using XmlMapper.Crypt;

namespace XmlMapperFatturePaServiceIcad
{
    public static class IcadUtils
    {
        /// <summary>
        /// Funzione di utilità che incapsula la logica di codifica HashString richiesta da ICAD:
        ///
        /// 1.	Concatenazione delle stringhe di interesse (Dal, Al, Impianto/Retista)
        /// 2.	Cifratura 3DES (ECB, Padding.PKCS7) della stringa ottenuta, con chiave derivata dalla password
        /// 3.	Codifica del risultato in alfabeto Base64
        /// </summary>
        /// <param name="dal">Data ricerca dal</param>
        /// <param name="al">Data ricerca al</param>
        /// <param name="key">Chiave di cifratura</param>
        /// <param name="retista">Retista</param>
        /// <param name="impianto">Impianto</param>
        /// <returns>Stringa codificata in Base64</returns>
        public static string ComputeHash(DateTime dal, DateTime al, string key, string retista, string impianto = null)
        {
            // Formattazione date
            var dalString = dal.ToString("dd-MM-yyyy");
            var alString = al.ToString("dd-MM-yyyy");

            return ComputeHash(dalString, alString, key, retista, impianto);
        }

        /// <summary>
        /// Impianto wins over retista through ??, so retista only counts when impianto is null. For
        /// example, dal "D1", al "D2" and impianto "P7" give "D1D2P7", while impianto null with
        /// retista "R3" gives "D1D2R3". An empty impianto is still used and simply adds nothing.
        /// </summary>
        public static string ComputeHash(string dal, string al, string key, string retista, string impianto = null)
        {
            // Concatenazione
            string concatenation = string.Format("{0}{1}{2}", dal, al, impianto ?? retista);

            // Codifica in UTF8
            byte[] concatenationByte = Encoding.UTF8.GetBytes(concatenation);

            // Algoritmo di cifratura 3DES
            byte[] encodedBytes;
            using (var cryptoProvider = new TripleDESCryptoServiceProvider())
            using (var hashProvider = MD5.Create())
            {
                cryptoProvider.Padding = PaddingMode.PKCS7;
                cryptoProvider.Mode = CipherMode.ECB;
                // MD5 of the UTF-8 key yields 16 bytes, a valid two-key TripleDES key length, so
                // any key text produces a usable key.
                cryptoProvider.Key = hashProvider.ComputeHash(Encoding.UTF8.GetBytes(key));
                encodedBytes = cryptoProvider.CreateEncryptor().TransformFinalBlock(concatenationByte, 0, concatenationByte.Length);
            }

            // Codifica in Base64
            string base64 = Convert.ToBase64String(encodedBytes);

            // Fine
            return base64;
        }
    }
}
