// Stand-in for the host's FTM.Services library: the search/hint web service's data entities, locations and locator.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace FTM.Services
{
    /// <summary>
    /// Holds the search service's data shapes as plain settable properties that do no checking,
    /// along with its locator; the locator returns null for a location that has no listed address
    /// instead of returning an endpoint.
    /// </summary>
    public enum SexType { Unknown = 0, Male = 1, Female = 2 }
    public enum MatchTypeType { Record = 0, Tree = 1 }
    public enum SearchProviderTypeType { TaldaTor = 0, Other = 1 }
    public enum FactTypeTypeName { Custom = 0, Name, Sex, Birth, Death, Marriage, Burial, Residence, Occupation }
    public enum RoleType { Unknown = 0, Self, Father, Mother, Parent, Husband, Wife, Spouse, Child, Twin, Informant }
    public enum Location { AncestrySearchPage, AncestrySearchRecordPage, FS, FH, Service_Citation }

    /// <summary>A date as the service codes it; a range has Begin and End.</summary>
    public class DateType
    {
        public string Code { get; set; }
        public DateType Begin { get; set; }
        public DateType End { get; set; }
    }

    public class PlaceNameType { public string Text { get; set; } }
    public class PlaceType
    {
        public string ID { get; set; }
        public PlaceNameType Name { get; set; }
    }

    public class PersonNameType
    {
        public string GivenName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string Text { get; set; }
    }

    public class FactTypeType
    {
        public FactTypeTypeName Name { get; set; }
        public string Label { get; set; }
    }

    /// <summary>A citation a fact rests on.</summary>
    public class EvidenceType
    {
        public string CitationReference { get; set; }
        public string PID { get; set; }
    }

    public class FactType
    {
        public string ID { get; set; }
        public FactTypeType Type { get; set; }
        public DateType Date { get; set; }
        public PlaceType Place { get; set; }
        public string Text { get; set; }
        public EvidenceType[] Evidence { get; set; }
    }

    public class CitationType
    {
        public string ID { get; set; }
        public string PID { get; set; }
        public string SourceID { get; set; }
        public string Detail { get; set; }
        public string Text { get; set; }
        public string[] MediaReferences { get; set; }
    }

    public class SourceType
    {
        public string ID { get; set; }
        public string PID { get; set; }
        public string RepositoryID { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string CallNumber { get; set; }
        public string Comment { get; set; }
        public string PublishDate { get; set; }
        public string PublishPlace { get; set; }
        public string PublisherName { get; set; }
    }

    public class RepositoryType
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
    }

    public class MediaType
    {
        public string ID { get; set; }
        public string PID { get; set; }
        public string Caption { get; set; }
        public string Date { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public Endpoint Endpoint { get; set; }
    }

    public class PersonType
    {
        public string ID { get; set; }
        public string PID { get; set; }
        public string ExternalID { get; set; }
        public PersonNameType Name { get; set; }
        public SexType Sex { get; set; }
        public FactType[] Facts { get; set; }
    }

    public class ClanMemberType
    {
        public RoleType Role { get; set; }
        public string Person { get; set; }
    }

    public class ClanType
    {
        public ClanMemberType[] Members { get; set; }
        public FactType[] Facts { get; set; }
    }

    /// <summary>A record the search service returned: its people, clans, sources, citations, repositories and media.</summary>
    public class RecordType
    {
        public string ID { get; set; }
        public string Focus { get; set; }
        public PersonType[] People { get; set; }
        public ClanType[] Clans { get; set; }
        public SourceType[] Source { get; set; }
        public CitationType[] Citation { get; set; }
        public RepositoryType[] Repository { get; set; }
        public MediaType[] Media { get; set; }
        public Endpoint View { get; set; }
    }

    public class MatchType
    {
        public string Moniker { get; set; }
        public MatchTypeType Type { get; set; }
        public int Provider { get; set; }
        public int Score { get; set; }
        public int Expiry { get; set; }
    }

    public class SearchCriteriaType
    {
        public string Focus { get; set; }
        public ClanType Clan { get; set; }
        public PersonType[] People { get; set; }
        public string[] Citations { get; set; }
    }

    public class HintCriteriaType : SearchCriteriaType { }

    [XmlRoot(Namespace = "urn:service.familytreemaker.com/Search")]
    public class HintType
    {
        public SearchCriteriaType SearchCriteria { get; set; }
        public MatchType[] Matches { get; set; }
    }

    public class SearchProviderType
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public SearchProviderTypeType Type { get; set; }
    }

    public class SearchTemplateType { public string Location { get; set; } }

    /// <summary>A web location the locator service resolved.</summary>
    public class Endpoint
    {
        public Endpoint() { }

        public Endpoint(string location) { Location = location; }

        public Endpoint(string location, string method, byte[] data, string contentType, string headers)
        {
            Location = location;
            Method = method;
            Data = data;
            ContentType = contentType;
            Headers = headers;
        }

        public string Location { get; set; }
        public string Method { get; set; }
        /// <summary>Data to post to the location.</summary>
        public byte[] Data { get; set; }
        public string ContentType { get; set; }
        public string Headers { get; set; }
    }

    /// <summary>Resolves named web locations of the service.</summary>
    public interface ILocatorService
    {
        Endpoint GetEndpoint(Location location, byte[] data);
    }

    /// <summary>The host's locator: the base address of each location, read from the "locations" section of the record file (stubs/data/records.json); the data (UTF-8 text) is appended to the address.</summary>
    public class LocatorService : ILocatorService
    {
        public Endpoint GetEndpoint(Location location, byte[] data)
        {
            var address = (string)WebServiceProxies.RecordStore.Data["locations"]?[location.ToString()];
            if (address == null) return null;
            return new Endpoint { Location = address + (data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(data)) };
        }
    }
}

namespace FTM.Services.Research
{
    /// <summary>A person's hints from one provider: counts of record and tree matches.</summary>
    public abstract class Hint
    {
        public abstract int RecordCount { get; }
        public abstract int TreeCount { get; }
    }
}

namespace FTM.Services.FamilySearch
{
    /// <summary>The body of a person-matches request: the person with the family around it, in GEDCOM X form.</summary>
    public class GetPersonMatchesRequest
    {
        public string description { get; set; }
        public List<Gx.Conclusion.Person> persons { get; set; }
        public List<Gx.Conclusion.Relationship> relationships { get; set; }
        public List<Gx.Source.SourceDescription> sourceDescriptions { get; set; }
    }
}
