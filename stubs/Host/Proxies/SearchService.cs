// Stand-in for the host's search web service proxy (WebServiceProxies.SearchService, .ClientSearchServiceAPI3): answers every request from the local record file (see RecordStore).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Sync.ATM3;
using Sync.ATM3.FMP.Model;
using Sync.ATM3.JSON;
using Sync.ATM3.Model;
using TaldaTor.Shared.Translators;
using WebServiceProxies.FamilySearch;
using WebServiceProxies.SearchAsyncService.Findmypast;

namespace WebServiceProxies.FTMServiceAPI
{
    /// <summary>The provider ids as the program service names them (same values as ClientSearchServiceAPI3.SearchProviderID).</summary>
    public enum SearchProviderID { Ancestry = 1, FamilySearch = 6, Findmypast = 7 }
}

namespace WebServiceProxies.SearchService.ClientSearchServiceAPI3
{
    public enum SearchProviderID { Ancestry = 1, FamilySearch = 6, Findmypast = 7 }
    public enum AncestrySearchPageID
    {
        AncestrySearchApp, AncestryResultsPage, AncestryResultsDetail, AncestryRecordSearchPage, AncestryRecordSearchPageExtended,
        AncestryImageViewer, AncestryImageViewerSimple, AncestryViewHintPage, AncestryAccessRestricted
    }
    public enum FamilySearchSearchPageID { Unknown, Find, Results, Hints }
    public enum FindMyPastSearchPageID { Invalid, InitialState, Hints }
}

namespace WebServiceProxies.SearchService
{
    public interface IAncestrySearchProxy
    {
        void GetSearchRecordResponse(int timeout, API3DocumentsRequest request, Action<bool, string> callback);
        void GetSearchRecordsResponse(int timeout, IList<string> gids, Action<bool, string> callback);
        void GetAllCategories(int timeout, Action<bool, CategoryNamesResponse> callback);
        void GetSearchFormMetadataResponse(int timeout, CategorySearchFormMetadataRequest request, Action<bool, SearchFormMetadataResponse> callback);
        void FetchRecord(int timeout, string moniker, Action<bool, Tuple<string, GetPersonResponse, FTM.Services.RecordType, string>> callback);
        void GetHitCountResponse(int timeout, string queryTerms, Action<bool, string> callback);
        void GetCollectionProvider(int timeout, string query, Action<bool, string> callback);
    }

    public interface IFamilySearchProxy
    {
        void GetSearchPersonResponse(int timeout, string request, Action<bool, object> callback, bool useRelogin);
        void GetMatchPersonResponse(int timeout, string request, Action<bool, object> callback);
        void GetPersonResponse(int timeout, string request, Action<bool, object> callback, bool useRelogin);
    }

    public interface IFindMyPastProxy
    {
        void GetMatchPersonResponse(int timeout, Tuple<string, string> request, Action<bool, string> callback);
        void GetHintsResponse(int timeout, string request, Action<bool, string> callback);
        void GetHintResponse(int timeout, string request, Action<bool, string> callback);
        void GetUpdateStatusResponse(int timeout, Tuple<string, string> request, Action<bool, string> callback);
        void GetSearchPersonResponse(int timeout, string request, Action<bool, FMPSearchResponse> callback);
    }

    public interface ISearchServiceProxy : IDisposable
    {
        IAncestrySearchProxy AncestrySearchProxy { get; }
        IFamilySearchProxy FamilySearchProxy { get; }
        IFindMyPastProxy FindMyPastProxy { get; }
        void SetTranslator(IEntityTranslatorService translator);
        void GetProviders(int timeout, Action<bool, FTM.Services.SearchProviderType[]> callback);
        void GetTemplate(int timeout, int providerId, FTM.Services.SearchCriteriaType criteria, Action<bool, FTM.Services.SearchTemplateType> callback);
        void GetQueryTermsResponse(int timeout, string jsonQueryTerms, Action<bool, string> callback);
        void GetCategoryInfoResponse(int timeout, string jsonRequest, Action<bool, object> callback);
        void FetchImage(int timeout, string imageId, string collectionId, Action<bool, Uri> callback);
        void FetchImageThumbnail(int timeout, string imageId, string collectionId, Action<bool, Uri> callback);
        void GetDenyUrls(int timeout, Action<bool, string[]> callback);
    }

    /// <summary>
    /// The search server stand-in. Reads stubs/data/records.json (sections "providers", "templates", "denyUrls",
    /// "categories", "records"; see RecordStore) and answers by the names, dates, places and ids sent. Every call
    /// fails (callback false) when no record file is found.
    /// </summary>
    public class SearchServiceProxy : ISearchServiceProxy, IAncestrySearchProxy, IFamilySearchProxy, IFindMyPastProxy
    {
        public IEntityTranslatorService Translator { get; private set; }
        public IAncestrySearchProxy AncestrySearchProxy => this;
        public IFamilySearchProxy FamilySearchProxy => this;
        public IFindMyPastProxy FindMyPastProxy => this;

        public void SetTranslator(IEntityTranslatorService translator) => Translator = translator;

        private static void Answer<T>(Action<bool, T> callback, Func<T> answer)
        {
            if (!RecordStore.Available) { callback(false, default(T)); return; }
            T value;
            try { value = answer(); }
            catch (Exception) { callback(false, default(T)); return; }
            callback(value != null, value);
        }

        public void GetProviders(int timeout, Action<bool, FTM.Services.SearchProviderType[]> callback) =>
            Answer(callback, () => RecordStore.Section<FTM.Services.SearchProviderType[]>("providers"));

        /// <summary>Fills the provider's URL template ("...?fn={given}&ln={surname}&by={birth}...") from the criteria's names and dates.</summary>
        public void GetTemplate(int timeout, int providerId, FTM.Services.SearchCriteriaType criteria, Action<bool, FTM.Services.SearchTemplateType> callback) =>
            Answer(callback, () =>
            {
                var template = (string)RecordStore.Data["templates"]?[providerId.ToString()];
                if (template == null) return null;
                var q = RecordQuery.FromCriteria(criteria);
                string E(object v) => Uri.EscapeDataString(v?.ToString() ?? string.Empty);
                var url = template.Replace("{given}", E(q.GivenName)).Replace("{surname}", E(q.Surname)).Replace("{birth}", E(q.BirthYear))
                    .Replace("{death}", E(q.DeathYear)).Replace("{birthplace}", E(q.BirthPlace)).Replace("{deathplace}", E(q.DeathPlace));
                return new JObject { ["Location"] = url }.ToObject<FTM.Services.SearchTemplateType>();
            });

        public void GetQueryTermsResponse(int timeout, string jsonQueryTerms, Action<bool, string> callback) =>
            Answer(callback, () => AncestryRecords.ToResponse(RecordStore.Search(AncestryRecords.Provider, RecordQuery.FromRequest(jsonQueryTerms), "record")).ToJson());

        public void GetCategoryInfoResponse(int timeout, string jsonRequest, Action<bool, object> callback) =>
            Answer(callback, () =>
            {
                var wanted = Newtonsoft.Json.JsonConvert.DeserializeObject<GetCategoryInfoRequest>(jsonRequest ?? "{}")?.CategoryNames;
                var all = RecordStore.Section<List<CategoryInfo>>("categories") ?? new List<CategoryInfo>();
                return (object)new GetCategoryInfoResponse { Categories = all.Where(c => wanted == null || wanted.Contains(c.CategoryName)).ToList() };
            });

        /// <summary>
        /// Images are files named after the image id in the "images" folder beside the record file; a fetch downloads a copy
        /// into a temp file (callers' caches delete the files they evict).
        /// </summary>
        public void FetchImage(int timeout, string imageId, string collectionId, Action<bool, Uri> callback) =>
            Answer(callback, () =>
            {
                var dir = Path.Combine(Path.GetDirectoryName(RecordStore.FilePath), "images");
                var file = Directory.Exists(dir) ? Directory.GetFiles(dir, imageId + ".*").FirstOrDefault() : null;
                if (file == null) return null;
                var copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(file));
                File.Copy(file, copy);
                return new Uri(copy);
            });

        public void FetchImageThumbnail(int timeout, string imageId, string collectionId, Action<bool, Uri> callback) =>
            FetchImage(timeout, imageId, collectionId, callback);

        public void GetDenyUrls(int timeout, Action<bool, string[]> callback) =>
            Answer(callback, () => RecordStore.Section<string[]>("denyUrls") ?? new string[0]);

        #region Ancestry
        public void GetSearchRecordResponse(int timeout, API3DocumentsRequest request, Action<bool, string> callback) =>
            Answer(callback, () =>
            {
                var wanted = (request?.Documents ?? new List<Document>()).Select(d => d.RecordId + ":" + d.CollectionId).ToList();
                return AncestryRecords.ToResponse(RecordStore.Records(AncestryRecords.Provider)
                    .Where(r => wanted.Any(w => r.Id.StartsWith(w, StringComparison.OrdinalIgnoreCase)))).ToJson();
            });

        public void GetSearchRecordsResponse(int timeout, IList<string> gids, Action<bool, string> callback) =>
            Answer(callback, () => AncestryRecords.ToResponse(RecordStore.Records(AncestryRecords.Provider).Where(r => gids?.Contains(r.Id) == true)).ToJson());

        public void GetAllCategories(int timeout, Action<bool, CategoryNamesResponse> callback) =>
            Answer(callback, () => new CategoryNamesResponse
            {
                CategoryNames = (RecordStore.Section<List<CategoryInfo>>("categories") ?? new List<CategoryInfo>()).Select(c => c.CategoryName).ToList()
            });

        /// <summary>The search form of a category: the record fields its records carry.</summary>
        public void GetSearchFormMetadataResponse(int timeout, CategorySearchFormMetadataRequest request, Action<bool, SearchFormMetadataResponse> callback) =>
            Answer(callback, () => new SearchFormMetadataResponse
            {
                Category = request?.Category,
                Fields = new List<string> { "GivenName", "Surname", "BirthDate", "BirthPlace", "DeathDate", "DeathPlace" }
            });

        /// <summary>
        /// Answers the record as JSON text, as person container and as the contract record (see RecordStore.ToRecordType).
        /// An unknown id fails with a tuple of nulls, which the caller repackages. The last item is the record's full gid (matched against the hints).
        /// A moniker with more parts than the record's id ("record:collection:database") finds the record whose id leads it, as GetSearchRecordResponse matches ids.
        /// </summary>
        public void FetchRecord(int timeout, string moniker, Action<bool, Tuple<string, GetPersonResponse, FTM.Services.RecordType, string>> callback) =>
            Answer<Tuple<string, GetPersonResponse, FTM.Services.RecordType, string>>((ok, value) => callback(ok, value ?? Tuple.Create<string, GetPersonResponse, FTM.Services.RecordType, string>(null, null, null, null)), () =>
            {
                var r = RecordStore.Records(AncestryRecords.Provider).Where(x => (moniker + ":").StartsWith(x.Id + ":", StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(x => x.Id.Length).FirstOrDefault();
                if (r == null) return null;
                var container = new GetPersonResponse { Container = new PersonContainer { Persons = new List<Sync.ATM3.Model.Person> { new Sync.ATM3.Model.Person { Gid = new Gid(r.Id), Ep = new List<Citation>() } }, Citations = new List<Citation>() } };
                return Tuple.Create(JObject.FromObject(r).ToString(), container, RecordStore.ToRecordType(r), r.Id);
            });

        public void GetHitCountResponse(int timeout, string queryTerms, Action<bool, string> callback) =>
            Answer(callback, () => RecordStore.Search(AncestryRecords.Provider, RecordQuery.FromRequest(queryTerms), "record").Count.ToString());

        /// <summary>The categories (collections) that hold records matching the query.</summary>
        public void GetCollectionProvider(int timeout, string query, Action<bool, string> callback) =>
            Answer(callback, () => new JArray(RecordStore.Search(AncestryRecords.Provider, RecordQuery.FromRequest(query), "record")
                .Select(r => r.Category).Where(c => c != null).Distinct()).ToString());
        #endregion

        #region FamilySearch
        public void GetSearchPersonResponse(int timeout, string request, Action<bool, object> callback, bool useRelogin) =>
            Answer(callback, () => (object)FsDocuments.SearchResponse(request));

        public void GetMatchPersonResponse(int timeout, string request, Action<bool, object> callback) =>
            Answer(callback, () => (object)FsDocuments.SearchResponse(request));

        public void GetPersonResponse(int timeout, string request, Action<bool, object> callback, bool useRelogin) =>
            Answer(callback, () => (object)FsDocuments.PersonResponse(request));
        #endregion

        #region Findmypast
        public void GetMatchPersonResponse(int timeout, Tuple<string, string> request, Action<bool, string> callback) =>
            Answer(callback, () => FindmypastRecords.MatchPerson(request?.Item2));

        public void GetHintsResponse(int timeout, string request, Action<bool, string> callback) =>
            Answer(callback, () => FindmypastRecords.HintList(request));

        /// <summary>One record by its id.</summary>
        public void GetHintResponse(int timeout, string request, Action<bool, string> callback) =>
            Answer(callback, () =>
            {
                var r = RecordStore.Get(FindmypastRecords.Provider, request?.Trim());
                return r == null ? null : JObject.FromObject(r).ToString();
            });

        /// <summary>Sets a hint's status: Item1 the record id, Item2 the new status.</summary>
        public void GetUpdateStatusResponse(int timeout, Tuple<string, string> request, Action<bool, string> callback) =>
            Answer(callback, () =>
            {
                if (request?.Item1 == null) return null;
                lock (FindmypastRecords.Statuses) FindmypastRecords.Statuses[request.Item1] = request.Item2;
                return "{}";
            });

        /// <summary>The address of the provider's result page for the request's names and years.</summary>
        public void GetSearchPersonResponse(int timeout, string request, Action<bool, FMPSearchResponse> callback) =>
            Answer(callback, () =>
            {
                var q = RecordQuery.FromRequest(request);
                return new FMPSearchResponse
                {
                    ResultUrl = "https://www.findmypast.co.uk/search/results?firstname=" + Uri.EscapeDataString(q.GivenName ?? "") +
                                "&lastname=" + Uri.EscapeDataString(q.Surname ?? "") + (q.BirthYear.HasValue ? "&yearofbirth=" + q.BirthYear : "")
                };
            });
        #endregion

        public void Dispose() { }
    }
}

namespace WebServiceProxies.SearchService
{
    using TaldaTor.Shared.Interfaces;

    /// <summary>Builds the query terms (JSON) of a search for a tree person: names, sex, birth and death years and places.</summary>
    public static class SearchQueryTermProvider
    {
        public static string BuildQueryTermsSearch(IPerson person)
        {
            if (person == null) return null;
            var terms = new JObject
            {
                ["FirstName"] = person.Name?.GivenName,
                ["LastName"] = person.Name?.FamilyName,
                ["Gender"] = person.Sex == Sex.Male ? "M" : person.Sex == Sex.Female ? "F" : null,
                ["BirthYear"] = person.Birth?.Date?.Year,
                ["BirthPlace"] = person.Birth?.Place?.Name?.ToString(),
                ["DeathYear"] = person.Death?.Date?.Year,
                ["DeathPlace"] = person.Death?.Place?.Name?.ToString()
            };
            return terms.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}

namespace WebServiceProxies.SearchService
{
    using System.Text;
    using WebServiceProxies.SearchService.ClientSearchServiceAPI3;

    /// <summary>
    /// Writes the local search pages the browser shows for each provider page ("Ancestry_AncestrySearchApp.html", ...) into
    /// a temp folder and tells which provider a URL belongs to. The pages are plain placeholders: the provider apps' own
    /// page scripts don't ship.
    /// </summary>
    public class SearchHTMLCreator
    {
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==";

        public static SearchHTMLCreator Instance { get; } = new SearchHTMLCreator();

        public string TempHTMLPageFolderPath()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ResearchSearchPages");
            Directory.CreateDirectory(folder);
            return folder;
        }

        public string MakeHTMLPageAncestry(AncestrySearchPageID pageId) => MakePage(SearchProviderID.Ancestry, pageId.ToString());
        public string MakeHTMLPageFamilySearch(FamilySearchSearchPageID pageId) => MakePage(SearchProviderID.FamilySearch, pageId.ToString());
        public string MakeHTMLPageFindMyPast(FindMyPastSearchPageID pageId) => MakePage(SearchProviderID.Findmypast, pageId.ToString());

        /// <summary>An image of the Ancestry pages (a blank placeholder written on first use).</summary>
        public string GetAncestryPageImage(string imageName)
        {
            var path = Path.Combine(TempHTMLPageFolderPath(), "images", imageName);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, Convert.FromBase64String(BlankPng));
            }
            return path;
        }

        /// <summary>(true, provider) for one of this program's local pages or a provider's web site; (false, _) otherwise.</summary>
        public Tuple<bool, SearchProviderID> MapLocationToProviderID(Uri url)
        {
            if (url == null) return Tuple.Create(false, default(SearchProviderID));
            if (url.IsFile)
            {
                var name = Path.GetFileName(url.LocalPath);
                foreach (SearchProviderID id in Enum.GetValues(typeof(SearchProviderID)))
                    if (name.StartsWith(id + "_", StringComparison.OrdinalIgnoreCase) && url.LocalPath.StartsWith(TempHTMLPageFolderPath(), StringComparison.OrdinalIgnoreCase))
                        return Tuple.Create(true, id);
                return Tuple.Create(false, default(SearchProviderID));
            }
            var host = url.Host.ToLowerInvariant();
            if (host.Contains("ancestry.")) return Tuple.Create(true, SearchProviderID.Ancestry);
            if (host.Contains("familysearch.")) return Tuple.Create(true, SearchProviderID.FamilySearch);
            if (host.Contains("findmypast.")) return Tuple.Create(true, SearchProviderID.Findmypast);
            return Tuple.Create(false, default(SearchProviderID));
        }

        private string MakePage(SearchProviderID provider, string page)
        {
            var path = Path.Combine(TempHTMLPageFolderPath(), provider + "_" + page + ".html");
            if (!File.Exists(path))
                File.WriteAllText(path, "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + provider + " " + page +
                    "</title></head><body data-provider=\"" + provider + "\" data-page=\"" + page + "\"></body></html>", Encoding.UTF8);
            return path;
        }
    }
}
