// Stand-in for the host's API3 web service providers (WebServiceProxies.API3, .API3.ServiceProvider): tree-person requests answered from the local record file, media fetched by URL.
using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Sync.ATM3;
using Sync.ATM3.Model;

namespace WebServiceProxies.API3.ServiceProvider
{
    /// <summary>A request that can be sent to the REST service; Resource names what it asks for.</summary>
    public interface IRestRequest
    {
        string Resource { get; }
    }

    /// <summary>Sends one request object; the tree-person request is answered from the Ancestry tree persons of the record file.</summary>
    public class GenericRestServiceProvider<T> where T : class
    {
        private readonly IRestRequest _request;
        private readonly T _body;

        public GenericRestServiceProvider(IRestRequest request, T body)
        {
            _request = request;
            _body = body;
        }

        public RestResponse GetRestResponse()
        {
            if (!RecordStore.Available) return null;
            if (_body is GetPersonsRequest persons)
            {
                var found = (persons.PersonGids ?? new System.Collections.Generic.List<MemberTreePersonGid>())
                    .Select(g => { GidHelper.ParseRecordMoniker(g.V ?? g.Value, out var id, out _, out _); return RecordStore.Get(AncestryRecords.Provider, id); })
                    .Where(r => r != null)
                    .Select(r => new Person
                    {
                        Gid = new Gid(r.Id),
                        Ep = AncestryRecords.HintsFor(r.Id).Select(h => new Citation { Gid = new Gid(h.Id), Cgid = new Gid(h.Category ?? h.Id) }).ToList()
                    }).ToList();
                var response = new GetPersonsResponse { Container = new PersonContainer { Persons = found } };
                return new RestResponse { StatusCode = found.Count > 0 ? HttpStatusCode.OK : HttpStatusCode.NotFound, Content = JsonConvert.SerializeObject(response) };
            }
            return new RestResponse { StatusCode = HttpStatusCode.NotFound, Content = string.Empty };
        }
    }

    /// <summary>Fetches the media a download helper asks for.</summary>
    public interface DownloadMediaServiceProvider
    {
        void FetchMediaAtURL(string url, Action<HttpWebResponse, Stream> action);
    }

    /// <summary>Fetches one media URL and hands the response and its stream to the caller.</summary>
    public class GetMediaByURLProvider
    {
        private readonly string _url;
        public GetMediaByURLProvider(string url) { _url = url; }

        public void FetchMediaWithAction(Action<HttpWebResponse, Stream> action)
        {
            var request = WebRequest.Create(_url);
            using (var response = request.GetResponse())
            using (var stream = response.GetResponseStream())
                action(response as HttpWebResponse, stream);
        }
    }
}

namespace WebServiceProxies.API3
{
    using WebServiceProxies.API3.ServiceProvider;

    /// <summary>Downloads one media file to disk, reporting progress in percent.</summary>
    public class DownloadMediaHelper
    {
        /// <summary>Fetches the URL; when unset, the URL is fetched directly.</summary>
        public DownloadMediaServiceProvider ServiceProvider { get; set; }

        public event EventHandler<FTM.Shared.EventArgs<int>> ProgressChanged;

        /// <summary>
        /// Saves the media at the URL (or, for a bare media id, the file of that name in the record file's "images"
        /// folder) to filePath; returns filePath, or an empty string when nothing could be fetched.
        /// </summary>
        public string DownloadImage(string urlOrId, string filePath)
        {
            try
            {
                if (!Uri.TryCreate(urlOrId, UriKind.Absolute, out var uri))
                {
                    var folder = RecordStore.FilePath == null ? null : Path.Combine(Path.GetDirectoryName(RecordStore.FilePath), "images");
                    var file = folder != null && Directory.Exists(folder) ? Directory.GetFiles(folder, urlOrId + ".*").FirstOrDefault() : null;
                    if (file == null) return string.Empty;
                    uri = new Uri(file);
                }
                bool saved = false;
                Action<HttpWebResponse, Stream> save = (response, stream) => { Save(stream, response?.ContentLength ?? -1, filePath); saved = true; };
                if (ServiceProvider != null && !uri.IsFile) ServiceProvider.FetchMediaAtURL(uri.AbsoluteUri, save);
                else new GetMediaByURLProvider(uri.AbsoluteUri).FetchMediaWithAction(save);
                return saved ? filePath : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private void Save(Stream stream, long length, string filePath)
        {
            using (var file = File.Create(filePath))
            {
                var buffer = new byte[81920];
                long done = 0;
                int read;
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, read);
                    done += read;
                    if (length > 0) ProgressChanged?.Invoke(this, new FTM.Shared.EventArgs<int>((int)(done * 100 / length)));
                }
            }
            ProgressChanged?.Invoke(this, new FTM.Shared.EventArgs<int>(100));
        }
    }
}

namespace WebServiceProxies.API3.ServiceProvider
{
    using System.Collections.Generic;

    /// <summary>An entry of the web browser's download cache.</summary>
    public class UrlCacheEntry
    {
        public string lpszSourceUrlName { get; set; }
        public string lpszLocalFileName { get; set; }
    }

    /// <summary>
    /// Looks pages and media up in the web browser's download cache. The browser stand-ins keep there the page documents
    /// they are given (Cache); anything else is not found and callers download it instead.
    /// </summary>
    public static class WinInetAPI
    {
        private static readonly List<UrlCacheEntry> Entries = new List<UrlCacheEntry>();

        public static IEnumerable<UrlCacheEntry> FindUrlCacheEntries(string pattern) =>
            Entries.Where(e => e.lpszSourceUrlName != null && e.lpszSourceUrlName.IndexOf(pattern ?? string.Empty, StringComparison.OrdinalIgnoreCase) >= 0).ToList();

        public static UrlCacheEntry GetUrlCacheEntryInfo(string url) =>
            FindUrlCacheEntries(url).FirstOrDefault() ?? new UrlCacheEntry { lpszSourceUrlName = url };

        /// <summary>Keeps the document of the page at that address in a cache file, replacing an older copy.</summary>
        public static void Cache(string url, string document)
        {
            var file = Path.Combine(Path.GetTempPath(), "url-cache-" + Guid.NewGuid().ToString("N") + ".htm");
            File.WriteAllText(file, document ?? string.Empty);
            Entries.RemoveAll(e => string.Equals(e.lpszSourceUrlName, url, StringComparison.OrdinalIgnoreCase));
            Entries.Insert(0, new UrlCacheEntry { lpszSourceUrlName = url, lpszLocalFileName = file });
        }
    }
}
