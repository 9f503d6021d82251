// Stand-in for the host's FTM.Shared research-service contracts: the search service the module registers and its base entities.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sync.ATM3.Model;
using Sync.ATM3.JSON;
using Sync.ATM3.FMP.Model;
using TaldaTor.Shared.Data;

namespace FTM.Shared.Controls.ResearchService
{
    /// <summary>Base of a search location (web site) the search service lists.</summary>
    public class SearchProvider
    {
    }

    /// <summary>Base of a search page template returned for given criteria.</summary>
    public class SearchTemplate
    {
    }

    /// <summary>Base of the criteria a search is built from.</summary>
    public class SearchCriteria
    {
    }

    public interface IAncestrySearchService
    {
        void GetSearchRecord(API3DocumentsRequest request, Action<bool, string> callback);
        void GetSearchRecords(IList<string> gidList, Action<bool, string> callback);
        void GetAllCategories(Action<bool, CategoryNamesResponse> callback);
        void GetSearchFormMetadataResponse(CategorySearchFormMetadataRequest request, Action<bool, SearchFormMetadataResponse> callback);
        void FetchRecord(string moniker, Action<bool, Tuple<string, GetPersonResponse, Record, string>> callback);
        void GetHitCountResponse(string queryTerms, Action<bool, string> callback);
        void GetCollectionProvider(string query, Action<bool, string> callback);
    }

    public interface IFamilySearchSearchService
    {
        void GetSearchPersonResponse(string searchReqestData, Action<bool, object> callback, bool useRelogin);
        void GetMatchPersonResponse(string searchReqestData, Action<bool, object> callback);
        void GetPersonResponse(string searchReqestData, Action<bool, object> callback, bool useRelogin);
    }

    public interface IFindMyPastSearchService
    {
        void GetMatchPersonResponse(Tuple<string, string> searchRequestData, Action<bool, string> callback);
        void GetHintsResponse(string searchRequestData, Action<bool, string> callback);
        void GetHintResponse(string searchRequestData, Action<bool, string> callback);
        void GetUpdateHintStateResponse(Tuple<string, string> searchRequestData, Action<bool, string> callback);
        void GetSearchPersonReaponse(string searchRequestData, Action<bool, FMPSearchResponse> callback);
    }

    /// <summary>The search service: providers, templates, records and images from the search server.</summary>
    public interface ISearchService : IAncestrySearchService, IFamilySearchSearchService, IFindMyPastSearchService
    {
        IAncestrySearchService AncestrySearchService { get; }
        IFamilySearchSearchService FamilySearchService { get; }
        IFindMyPastSearchService FindMyPastSearchService { get; }
        void GetProviders(Action<bool, SearchProvider[]> callback);
        void RemoveProviders();
        Task<Tuple<bool, SearchProvider[]>> GetProvidersAsync();
        SearchProvider GetProvider(int providerId);
        void GetTemplate(int providerId, SearchCriteria criteria, Action<bool, SearchTemplate> callback);
        void GetQueryTermsResponse(string jsonQueryTerms, Action<bool, string> callback);
        void GetCategoryInfoResponse(string jsonRequest, Action<bool, object> callback);
        void FetchImage(string imageId, string collectionId, Action<bool, Uri> callback);
        void FetchImageThumbnail(string imageId, string collectionId, Action<bool, Uri> callback);
        void GetDenyUrls(Action<bool, string[]> callback);
    }
}
