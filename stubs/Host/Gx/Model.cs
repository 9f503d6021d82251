// Stand-in for the GEDCOM X model library (Gx, Gx.Common, Gx.Conclusion, Gx.Source, Gx.Fs) as src/ reads and builds it; XmlSerializer-friendly.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Gedcomx.Model.Util;
using Gx.Common;
using Gx.Conclusion;
using Gx.Source;
using Gx.Types;

namespace Gx
{
    /// <summary>
    /// This stub keeps only persons, relationships and source descriptions, so XmlSerializer skips
    /// the other elements of a document; the GEDCOM X library's Gedcomx also holds agents, events,
    /// places, documents and more.
    /// </summary>
    [XmlRoot("gedcomx", Namespace = Ns)]
    public class Gedcomx
    {
        public const string Ns = "http://gedcomx.org/v1/";
        [XmlElement("person")] public List<Person> Persons { get; set; } = new List<Person>();
        [XmlElement("relationship")] public List<Relationship> Relationships { get; set; } = new List<Relationship>();
        [XmlElement("sourceDescription")] public List<SourceDescription> SourceDescriptions { get; set; } = new List<SourceDescription>();

        /// <summary>Adds the persons, relationships and source descriptions of another document to this one.</summary>
        public void Embed(Gedcomx other)
        {
            if (other == null) return;
            // This stub appends every entry, so two persons with the same Id both stay; the GEDCOM
            // X library merges an entry into an existing one with the same id.
            Persons.AddRange(other.Persons ?? new List<Person>());
            Relationships.AddRange(other.Relationships ?? new List<Relationship>());
            SourceDescriptions.AddRange(other.SourceDescriptions ?? new List<SourceDescription>());
        }
    }
}

namespace Gx.Fs
{
    [XmlRoot("familysearch", Namespace = Gx.Gedcomx.Ns)]
    public class FamilySearchPlatform : Gx.Gedcomx { }
}

namespace Gx.Common
{
    public class ResourceReference
    {
        public ResourceReference() { }
        public ResourceReference(string resource) { Resource = resource; }
        [XmlAttribute("resource")] public string Resource { get; set; }
        [XmlAttribute("resourceId")] public string ResourceId { get; set; }
    }

    public class TextValue
    {
        [XmlText] public string Value { get; set; }
    }

    public class Note
    {
        [XmlElement("text")] public string Text { get; set; }
    }
}

namespace Gx.Conclusion
{
    public class Person
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlElement("gender")] public Gender Gender { get; set; }
        [XmlElement("name")] public List<Name> Names { get; set; } = new List<Name>();
        [XmlElement("fact")] public List<Fact> Facts { get; set; } = new List<Fact>();
        [XmlElement("source")] public List<SourceReference> Sources { get; set; } = new List<SourceReference>();

        public Person SetId(string id) { Id = id; return this; }
        public Person SetName(Name name) { if (name != null) Names.Add(name); return this; }
        public Person SetFact(Fact fact) { if (fact != null) Facts.Add(fact); return this; }
    }

    public class Gender
    {
        public Gender() { }
        public Gender(GenderType type) { KnownType = type; }
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlIgnore] public GenderType KnownType
        {
            get => XmlQNameEnumUtil.GetEnumValue<GenderType>(Type);
            set => Type = XmlQNameEnumUtil.GetNameValue(value);
        }
    }

    public class Name
    {
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlAttribute("preferred")] public bool Preferred { get; set; }
        [XmlElement("nameForm")] public List<NameForm> NameForms { get; set; } = new List<NameForm>();
        [XmlIgnore] public NameForm NameForm => NameForms?.FirstOrDefault();
        [XmlIgnore] public NameType KnownType
        {
            get => XmlQNameEnumUtil.GetEnumValue<NameType>(Type);
            set => Type = XmlQNameEnumUtil.GetNameValue(value);
        }
        public Name SetNameForm(NameForm form) { if (form != null) NameForms.Add(form); return this; }
        public Name SetType(NameType type) { KnownType = type; return this; }
    }

    public class NameForm
    {
        [XmlElement("fullText")] public string FullText { get; set; }
        [XmlElement("part")] public List<NamePart> Parts { get; set; } = new List<NamePart>();
        public NameForm SetFullText(string text) { FullText = text; return this; }
        public NameForm SetPart(NamePartType type, string value)
        {
            Parts.Add(new NamePart { Type = XmlQNameEnumUtil.GetNameValue(type), Value = value });
            return this;
        }
    }

    public class NamePart
    {
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlAttribute("value")] public string Value { get; set; }
    }

    public class Fact
    {
        public Fact() { }
        public Fact(FactType type, DateInfo date, PlaceReference place) { KnownType = type; Date = date; Place = place; }
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlIgnore] public FactType KnownType
        {
            get => XmlQNameEnumUtil.GetEnumValue<FactType>(Type);
            set => Type = XmlQNameEnumUtil.GetNameValue(value);
        }
        [XmlElement("date")] public DateInfo Date { get; set; }
        [XmlElement("place")] public PlaceReference Place { get; set; }
        [XmlElement("value")] public string Value { get; set; }
    }

    public class DateInfo
    {
        [XmlElement("original")] public string Original { get; set; }
        [XmlElement("normalized")] public List<TextValue> NormalizedExtensions { get; set; }
        public DateInfo SetOriginal(string original) { Original = original; return this; }
    }

    public class PlaceReference
    {
        [XmlElement("original")] public string Original { get; set; }
        public PlaceReference SetOriginal(string original) { Original = original; return this; }
    }

    public class Identifier
    {
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlText] public string Value { get; set; }
    }

    public class Relationship
    {
        [XmlAttribute("type")] public string Type { get; set; }
        [XmlIgnore] public RelationshipType KnownType
        {
            get => XmlQNameEnumUtil.GetEnumValue<RelationshipType>(Type);
            set => Type = XmlQNameEnumUtil.GetNameValue(value);
        }
        [XmlElement("person1")] public ResourceReference Person1 { get; set; }
        [XmlElement("person2")] public ResourceReference Person2 { get; set; }
        [XmlElement("fact")] public List<Fact> Facts { get; set; } = new List<Fact>();

        /// <summary>
        /// A null person, or one without an Id, gives the bare reference "#" here; the GEDCOM X
        /// library refuses a person that has no id.
        /// </summary>
        public Relationship SetPerson1(Person person) { Person1 = new ResourceReference("#" + person?.Id) { ResourceId = person?.Id }; return this; }
        public Relationship SetPerson2(Person person) { Person2 = new ResourceReference("#" + person?.Id) { ResourceId = person?.Id }; return this; }
        public Relationship SetFact(Fact fact) { if (fact != null) Facts.Add(fact); return this; }
    }
}

namespace Gx.Source
{
    public class SourceDescription
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlAttribute("about")] public string About { get; set; }
        [XmlAttribute("resourceType")] public string ResourceType { get; set; }
        [XmlElement("citation")] public List<SourceCitation> Citations { get; set; }
        [XmlElement("identifier")] public List<Identifier> Identifiers { get; set; }
        [XmlElement("note")] public List<Note> Notes { get; set; }
    }

    public class SourceCitation
    {
        [XmlElement("value")] public string Value { get; set; }
    }

    public class SourceReference
    {
        [XmlAttribute("description")] public string DescriptionRef { get; set; }
        [XmlElement("tag")] public List<Tag> Tags { get; set; }
        [XmlAnyElement] public List<XmlElement> ExtensionElementsXml { get; set; }
    }

    public class Tag
    {
        [XmlAttribute("resource")] public string Resource { get; set; }
    }
}
