// Stand-in for the GEDCOM X type enums (Gx.Types), the Atom feed (Gx.Atom) and the URI helper (Gedcomx.Model.Util).
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Gx.Types
{
    public enum FactType
    {
        Unknown, Adoption, Appointment, Apprenticeship, Arrival, Baptism, Birth, Burial, Census, CensusEnumeration,
        CensusSchedule, ChristeningAdult, Circumcision, Cremation, Death, Description, EducationAcceptance,
        EducationCertificate, EducationCompletion, EducationGraduation, EducationRegistration, Emigration, Endowment,
        Immigration, Learning, Marriage, MarriageBanns, Membership, Military, MilitaryAward, MilitaryCitation,
        MilitaryDischarge, MilitaryDischargeMaster, MilitaryDraftRegistration, MilitaryInduction, MilitaryPromotion,
        MilitaryService, Naturalization, NumberOfChildren, Occupation, Ordinance, Probate, Residence, Retirement,
        SealingToParents, SealingToSpouse
    }
    public enum NameType { Unknown, BirthName, Nickname }
    public enum NamePartType { Unknown, Prefix, Given, Surname, Suffix }
    public enum GenderType { Unknown, Male, Female }
    public enum RelationshipType { Unknown, Couple, ParentChild }
}

namespace Gedcomx.Model.Util
{
    /// <summary>Maps GEDCOM X type URIs ("http://gedcomx.org/Birth") to enum members and back.</summary>
    public static class XmlQNameEnumUtil
    {
        public const string Base = "http://gedcomx.org/";

        public static T GetEnumValue<T>(string uri) where T : struct
        {
            var name = uri != null && uri.StartsWith(Base, StringComparison.OrdinalIgnoreCase) ? uri.Substring(Base.Length) : null;
            return name != null && Enum.TryParse(name, out T value) && Enum.IsDefined(typeof(T), value) ? value : default(T);
        }

        public static string GetNameValue(Enum value) => value == null ? null : Base + value;
    }
}

namespace Gx.Atom
{
    [XmlRoot("feed", Namespace = "http://www.w3.org/2005/Atom")]
    public class Feed
    {
        [XmlElement("results", Namespace = "http://a9.com/-/spec/opensearch/1.1/")] public int Results { get; set; }
        [XmlElement("entry")] public List<Entry> Entries { get; set; }
    }

    public class Entry
    {
        [XmlElement("id")] public string Id { get; set; }
        [XmlElement("published")] public DateTime Published { get; set; }
        [XmlElement("content")] public Content Content { get; set; }
    }

    public class Content
    {
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlElement("gedcomx", Namespace = Gx.Gedcomx.Ns)] public Gx.Gedcomx Gedcomx { get; set; }
    }
}
