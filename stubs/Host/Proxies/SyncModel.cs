// Stand-in for the host's Sync.ATM3 library: the tree/search service data model (Sync.ATM3, .Model, .JSON) as src/ reads and sends it; plain Newtonsoft-friendly classes.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace Sync.ATM3
{
    /// <summary>Answer of a web request: status and body text.</summary>
    public class RestResponse
    {
        /// <summary>
        /// Plain data classes for the hint, person, search and category calls, which
        /// Newtonsoft.Json fills from answers and, through JsonModel.ToJson, serializes into
        /// request bodies. RestResponse counts any status from 200 to 299 as success. GidHelper
        /// splits a moniker on colons, leaving each missing part null, so "a:b" gives "a", "b" and
        /// null. Two Gid values are equal only when both V and Value match, and ToString gives V,
        /// or Value when V is null.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
        public string Content { get; set; }
        public bool IsSuccessful => (int)StatusCode >= 200 && (int)StatusCode < 300;
    }

    /// <summary>Splits the colon-separated monikers ("a:b:c") the services use for records, persons and hints.</summary>
    public static class GidHelper
    {
        public static void ParseRecordMoniker(string moniker, out string first, out string second, out string third)
        {
            var parts = (moniker ?? string.Empty).Split(':');
            first = parts.Length > 0 ? parts[0] : null;
            second = parts.Length > 1 ? parts[1] : null;
            third = parts.Length > 2 ? parts[2] : null;
        }

        /// <summary>How many colon-separated parts the moniker has ("a:b" gives 2).</summary>
        public static int GetRecordMonikerPartsCount(string moniker) => string.IsNullOrEmpty(moniker) ? 0 : moniker.Split(':').Length;

        public static void ParseHintMatchMoniker(string moniker, out string first, out string second)
        {
            ParseRecordMoniker(moniker, out first, out second, out _);
        }
    }
}

namespace Sync.ATM3.Model
{
    public abstract class JsonModel
    {
        public string ToJson() => JsonConvert.SerializeObject(this);
    }

    /// <summary>A service id; V is the current form, Value the older one.</summary>
    public class Gid
    {
        public Gid() { }
        public Gid(string v) { V = v; }
        public string V { get; set; }
        public string Value { get; set; }
        public override bool Equals(object obj) => obj is Gid g && g.V == V && g.Value == Value;
        public override int GetHashCode() => (V ?? string.Empty).GetHashCode() ^ (Value ?? string.Empty).GetHashCode();
        public override string ToString() => V ?? Value;
    }

    public class MemberTreePersonGid : Gid
    {
        public MemberTreePersonGid() { }
        public MemberTreePersonGid(string gid) : base(gid) { }
    }

    public enum HintType { None, Record, Person, SearchMetadata, AddConnectedTrees }
    public enum HintStatus { None, Active, Pending, Ignored }

    public class Hint
    {
        public string Hid { get; set; }
        public MemberTreePersonGid Pgid { get; set; }
        public Gid Tgid { get; set; }
        public HintType? T { get; set; }
        public HintStatus? St { get; set; }
        public int? Sc { get; set; }
    }

    public class HintOptions { public List<HintType> HintTypes { get; set; } }
    public class GetHintOptions : HintOptions { }

    public class GetHintsRequest : JsonModel
    {
        public List<MemberTreePersonGid> Gids { get; set; }
        public int Rows { get; set; }
        public GetHintOptions Options { get; set; }
    }

    public class GetHintsInfo
    {
        public bool HintsInProcess { get; set; }
        public int TotalCount { get; set; }
    }

    public class GetHintsResponse
    {
        public Dictionary<string, GetHintsInfo> HintsInfo { get; set; }
        public Dictionary<string, List<Hint>> Hints { get; set; }
    }

    public class UpdateHintsRequest : JsonModel
    {
        public UpdateHintsRequest() { }
        public UpdateHintsRequest(List<Hint> hints) { Hints = hints; }
        public List<Hint> Hints { get; set; }
    }

    public class GetPersonHintCountsRequest : JsonModel
    {
        public List<MemberTreePersonGid> PersonGids { get; set; }
        public HintOptions Options { get; set; }
    }

    public class HintTypeCount
    {
        public HintType T { get; set; }
        public int Hc { get; set; }
    }

    public class PersonHintCountsInfo
    {
        public bool HintsInProcess { get; set; }
        public int TotalCount { get; set; }
        public List<HintTypeCount> HintTypeCounts { get; set; }
    }

    public class GetPersonHintCountsResponse
    {
        public Dictionary<string, PersonHintCountsInfo> HintCounts { get; set; }
    }

    /// <summary>A citation as the tree and record services return it.</summary>
    public class Citation
    {
        public Gid Gid { get; set; }
        public Gid Sgid { get; set; }
        public Gid Cgid { get; set; }
        public List<string> Iids { get; set; }
    }

    public class Person
    {
        public Gid Gid { get; set; }
        public List<Citation> Ep { get; set; }
    }

    public class PersonContainer
    {
        public List<Person> Persons { get; set; }
        public List<Citation> Citations { get; set; }
    }

    public class GetPersonResponse : JsonModel { public PersonContainer Container { get; set; } }
    public class GetPersonsResponse : GetPersonResponse { }

    public class GetPersonsOptions
    {
        public enum FieldsEnum
        {
            Gender, Names, Places, Events, Relationships, Identifiers, Description, Childandparentsupport,
            Spouseandchildrensupport, ExtendedOwnerInfo, MergeInformation, TreeHints, MatchingRecordHints, ExtendedCounts,
            Vitalinformation, Facts, CitationFacts, Sources, Citations, Sourcereferences, Repositories, Notes,
            TreeUserPersonLinks, RelationshipEventMetadata, MediaRefs
        }
        public List<FieldsEnum> Fields { get; set; }
    }

    public class GetPersonsRequest : JsonModel
    {
        public List<MemberTreePersonGid> PersonGids { get; set; }
        public GetPersonsOptions Options { get; set; }
    }

    public class Feature { public string GlobalSearchCategory { get; set; } }

    /// <summary>One record of a search result.</summary>
    public class ResultRecord
    {
        public Gid Gid { get; set; }
        public List<Feature> Features { get; set; } = new List<Feature>();
        public List<string> ImageIds { get; set; } = new List<string>();
    }

    public class RecordView { public List<ResultRecord> Records { get; set; } }

    public class QueryTermResponse : JsonModel
    {
        public int TotalResults { get; set; }
        public RecordView RecordView { get; set; }
    }

    public class RecordsResponse : QueryTermResponse { }

    public class CategoryInfo
    {
        public string CategoryName { get; set; }
        public string Title { get; set; }
    }

    public class CategoryNamesResponse { public List<string> CategoryNames { get; set; } }

    public class GetCategoryInfoRequest : JsonModel
    {
        public GetCategoryInfoRequest() { }
        public GetCategoryInfoRequest(List<string> categoryNames, bool? includeDbids, string culture)
        {
            CategoryNames = categoryNames; IncludeDbids = includeDbids ?? false; Culture = culture;
        }
        public List<string> CategoryNames { get; set; }
        public bool IncludeDbids { get; set; }
        public string Culture { get; set; }
    }

    public class GetCategoryInfoResponse : JsonModel { public List<CategoryInfo> Categories { get; set; } }

    public class CategorySearchFormMetadataRequest : JsonModel
    {
        public CategorySearchFormMetadataRequest() { }
        public CategorySearchFormMetadataRequest(string category, string culture, string formType, string version)
        {
            Category = category; Culture = culture; FormType = formType; Version = version;
        }
        public string Category { get; set; }
        public string Culture { get; set; }
        public string FormType { get; set; }
        public string Version { get; set; }
    }

    public class SearchFormMetadataResponse : JsonModel
    {
        public string Category { get; set; }
        public List<string> Fields { get; set; }
    }

    public class Document
    {
        public Document() { }
        public Document(int collectionId, long recordId) { CollectionId = collectionId; RecordId = recordId; }
        public int CollectionId { get; set; }
        public long RecordId { get; set; }
    }

    public class DisplayFieldOptions { public string DisplayView { get; set; } }

    public class RequestedFeature
    {
        public string Name { get; set; }
        public DisplayFieldOptions Options { get; set; }
    }
}

namespace Sync.ATM3.JSON
{
    using Sync.ATM3.Model;

    public class API3DocumentsRequest : JsonModel
    {
        public List<Document> Documents { get; set; }
        public List<RequestedFeature> Features { get; set; }
    }

    public class API3GetCategoryInfoRequest : GetCategoryInfoRequest { }

    /// <summary>Person request of the tree service; sent through GenericRestServiceProvider.</summary>
    public class API3GetPersonsRequest : GetPersonsRequest, WebServiceProxies.API3.ServiceProvider.IRestRequest
    {
        public string Resource => "persons";
    }
}

namespace Sync.ATM3.Model
{
    /// <summary>Points at a tree media item: its id and, when it comes from a collection, the collection object id.</summary>
    public class MediaPointer
    {
        public string Id { get; set; }
        public string Coid { get; set; }
    }
}
