/*
 * Fetches every reply up front. The constructor splits the configured range with a one-day
 * interval through IcadParameters.Split and posts each piece's JSON request synchronously. It
 * wraps each reply in an IcadGroup, and enumeration returns the groups in the order Split yielded
 * the pieces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using XmlMapperDirectory;
using XmlMapperFatturePaServiceIcad.Dto;

namespace XmlMapperFatturePaServiceIcad.Directory
{
    public class IcadDirectory : IDirectory
    {
        private readonly IcadParameters _parameters;
        /// <summary>
        /// One client serves every request and is released in Dispose, or when a request fails.
        /// </summary>
        private readonly HttpClient _client = new HttpClient();
        private readonly List<IcadGroup> _list = new List<IcadGroup>();
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string OldDirectory { get; private set; }
        public void CreateOldDirectory()
        {
        }

        private const string SuffissoUrlInterno = "/FattureConDateImpianto.xml";
        private const string SuffissoUrlEsterno = "/FattureEsterneConDateImpianto.xml";
        private static readonly TimeSpan _splitInterval = TimeSpan.FromDays(1);

        public IcadDirectory(IcadParameters parameters)
        {
            Id = parameters.Url;
            Name = parameters.Url;
            _parameters = parameters;

            _client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

            // Slitto eventuali parametri (caso range ampio)
            foreach (var splitted in parameters.Split(_splitInterval))
            {
                Task<HttpResponseMessage> task;

                // The endpoint depends on the origin's Interno, the same rule HashCode and
                // ToJsonRequest use for Impianto.
                if (_parameters.Interno)
                    task = _client.PostAsJsonAsync(_parameters.Url + SuffissoUrlInterno, splitted.ToJsonRequest());
                else
                    task = _client.PostAsJsonAsync(_parameters.Url + SuffissoUrlEsterno, splitted.ToJsonRequest());

                // Wait blocks until the reply arrives. A transport failure surfaces as
                // AggregateException and leaves the constructor after releasing the client, while an
                // HTTP error status is passed on to IcadGroup, which records it.
                try
                {
                    task.Wait();
                }
                catch
                {
                    _client.Dispose();
                    throw;
                }

                var group = new IcadGroup(task.Result, this);
                _list.Add(group);
            }
        }

        public IEnumerator<IGroup> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
