/*
 * Builds record-linking Person objects from family-tree people, filling in name, sex, event date
 * and place attributes along with parent and spouse family links. The
 * IFtmPersonManager.DataService setter must run before any GetPerson call, because every lookup
 * goes through the service it stores. GetPerson fetches the family-tree person, and ReadFacts then
 * reads the fact types listed in RlfFactTypes straight from the database. ReadParents and
 * ReadSpouses turn each relationship into a FamilyRelation keyed by source records in the same
 * database. Dates and places pass through the component manager's normalizer before they become
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FTM.Data;
using FTM.Data.DB;
using FTM.Research.EntityTranslators;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;
using Gender = RecordLinkingFramework.Gender;
using System.Xml;
using FTM.Data.NextDB;
using RecordLinkingFramework;
using Date = TaldaTor.Shared.Date;

namespace FTM.Research
{
    /// <summary>
    /// IFtmPersonManager with Access to Contact.Source (SOUR) Facts
    /// </summary>
    public class MergePersonManagerForContacts : IFtmPersonManager
    {
        /// <summary>
        /// Shared by all instances and set up once in the static constructor with the sex and
        /// fact-type translators that the Translate calls below rely on.
        /// </summary>
        private static readonly IEntityTranslatorService Translator;

        private readonly ComponentManager _cm;
        private IDataService _dm;

        static MergePersonManagerForContacts()
        {
            // Only facts of these types are queried for each person, so an event type missing from
            // this list never reaches the translation step in ReadFacts.
            RlfFactTypes = new List<FactTypeID>
            {
                FactTypeID.FTM_NAME,
                FactTypeID.FTM_SEX,
                FactTypeID.Birth,
                FactTypeID.Christ,
                FactTypeID.Death,
                FactTypeID.Burial
            };

            Translator = new EntityTranslatorService();
            Translator.RegisterEntityTranslator(new RLF_SexTranslator());
            Translator.RegisterEntityTranslator(new RLF_FactTypeTranslator());
        }

        public MergePersonManagerForContacts(XmlElement configElement, ComponentManager componentManager)
        {
             _cm = componentManager;
        }

        #region PersonManager Implementation

        #region FamilyTreeManager IPersonManager Implementation

        /// <summary>
        /// The stored service must be the concrete DataManager, because ReadFacts casts it to reach
        /// the database.
        /// </summary>
        IDataService IFtmPersonManager.DataService { set { _dm = value; } }

        IPerson IFtmPersonManager.GetFtmPerson(long personId)
        {
            // The long id is narrowed to int before it becomes a PersonID, so Pid 42 fetches
            // person 42.
            return _dm.People.Get((PersonID) (int) personId);
        }

        /// <summary>
        /// Obtains source person from database by person id.
        /// </summary>
        private Person GetPerson(SourceRecord source)
        {
            IPerson ftmPerson = ((IFtmPersonManager)this).GetFtmPerson(source.Pid);
            // An unknown id gives null, which the public GetPerson passes straight back to its
            // caller.
            if (ftmPerson == null)
                return null;
            Person p = new Person(source);

            ReadFacts(ftmPerson, p);
            // Parents and spouses are keyed with the same DbId as the person, so linked records
            // point into the same database.
            ReadParents(ftmPerson, p, source.DbId);
            ReadSpouses(ftmPerson, p, source.DbId);

            return p;
        }

        private void ReadSpouses(IPerson ftmPerson, Person p, int dbId)
        {
            IEnumerable<IRelationship> spouses = ftmPerson.GetRelationships(false);

            foreach (IRelationship relationship in spouses)
            {
                // A missing partner becomes a null side of the FamilyId, so one-sided
                // relationships are still recorded.
                SourceRecord primarySource = relationship.Primary == null ? null : new SourceRecord((long) (int) relationship.Primary.ID, dbId);
                SourceRecord secondarySource = relationship.Secondary == null ? null : new SourceRecord((long) (int) relationship.Secondary.ID, dbId);
                p.Marriages.Add(new FamilyRelation(new FamilyId(primarySource, secondarySource)));
                // The relationship's events are added to this person's own attributes, not to the
                // family relation.
                AddMarriageFacts(p, relationship);
            }
        }

        private static void ReadParents(IPerson ftmPerson, Person p, int dbId)
        {
            IEnumerable<IRelationship> parents = ftmPerson.GetParents();

            foreach (IRelationship relationship in parents)
            {
                SourceRecord primarySource = relationship.Primary == null ? null : new SourceRecord((long) (int) relationship.Primary.ID, dbId);
                SourceRecord secondarySource = relationship.Secondary == null ? null : new SourceRecord((long) (int) relationship.Secondary.ID, dbId);
                p.Parents.Add(new FamilyRelation(new FamilyId(primarySource, secondarySource)));
            }
        }

        private void ReadFacts(IPerson ftmPerson, Person p)
        {
            // we must use IDbManagersProvider because at the moment "facts" are still not cached in FTM DataManager object.
            IFtmDatabaseNext dbOperationalData = ((DataManager)_dm).NextDB;

            IDbManagersProvider dmp = dbOperationalData;
            // The fact-type list is converted to int ids for the query, which returns only facts
            // of those types for this person's database row.
            IDbFact[] facts = dmp.DbFactManager.GetFacts(dmp.DbPersonManager.Get((int) ftmPerson.ID), RlfFactTypes.Select(factTypeId => (int) factTypeId).ToArray());

            foreach (IDbFact fact in facts)
            {
                switch (fact.FactTypeId)
                {
                    case (int) FactTypeID.FTM_NAME:
                        {
                            PersonName name = PersonName.Decode(fact.Text);
                            NameAttribute attName = new NameAttribute { GivenName = name.GivenName, Surname = name.FamilyName };
                            p.Attributes.Add(attName);
                            break;
                        }
                    case (int) FactTypeID.FTM_SEX:
                        {
                            // The sex is read from the person record, not from the fact text; the
                            // fact only triggers the read.
                            p.Gender = Translator.Translate<Gender>(ftmPerson.Sex);

                            // Gender.Other still sets Gender but adds no GenderAttribute; any
                            // other value records whether the person is male.
                            if (p.Gender != Gender.Other)
                            {
                                GenderAttribute attGender = new GenderAttribute
                                {
                                    Male = p.Gender == Gender.Male
                                };
                                p.Attributes.Add(attGender);
                            }
                            break;
                        }
                    default:
                        {
                            FactTypeID ftmFactTypeId = _dm.FactTypes.Get((FactTypeID) fact.FactTypeId).ID;
                            // A fact type that the translator cannot map gives null, and the whole
                            // fact is skipped.
                            EventType? eventType = Translator.Translate<EventType?>(ftmFactTypeId);

                            if (eventType != null)
                            {
                                if (!string.IsNullOrEmpty(fact.Date))
                                {
                                    Date facDate = fact.Date.DecodeDate();

                                    if (facDate != null)
                                    {
                                        // A date range is added once as a whole and again by its
                                        // End, so a range yields two date attributes for the event
                                        // while a single date yields one.
                                        AddDate(p, eventType.Value, facDate);
                                        DateRange facDateRange = facDate as DateRange;
                                        if (facDateRange != null)
                                        {
                                            AddDate(p, eventType.Value, facDateRange.End);
                                        }
                                    }
                                }

                                if (fact.Place != null)
                                {
                                    // This path normalizes the place's Name, whereas marriage
                                    // facts use the place's ToString.
                                    AddPlace(p, eventType.Value, fact.Place.Name);
                                }
                            }
                            break;
                        }
                }
            }
        }
        #endregion

        private void AddMarriageFacts(Person p, IFactContainer spouses)
        {
            foreach (IFact fact in spouses.Facts.GetAll())
            {
                EventType? eventType = Translator.Translate<EventType?>(fact.Type.ID);
                if (eventType != null)
                {
                    if (fact.Date != null)
                    {
                        DateRange dateRange = fact.Date as DateRange;

                        // Here a range contributes its Begin and End as two separate dates instead
                        // of the range itself.
                        if (dateRange != null)
                        {
                            AddDate(p, eventType.Value, dateRange.Begin);
                            AddDate(p, eventType.Value, dateRange.End);
                        }
                        else
                        {
                            AddDate(p, eventType.Value, fact.Date);
                        }
                    }

                    if (fact.Place != null)
                    {
                        AddPlace(p, eventType.Value, fact.Place.ToString());
                    }
                }
            }
        }

        private void AddDate(Person p, EventType eType, IDate date)
        {
            // The component manager's normalizer must be a MatchNormalizer, because the cast is
            // made before NormalizeDate is called.
            p.Attributes.Add(new EventDate(eType, ((MatchNormalizer)_cm.Normalizer).NormalizeDate(date)));
        }

        private void AddPlace(Person p, EventType eType, string place)
        {
            p.Attributes.Add(new EventPlace(eType, _cm.Normalizer.NormalizePlace(place)));
        }

        public FamilyRelation GetFamily(FamilyId familyId)
        {
            // Returns a relation holding only the id, with no members filled in.
            return new FamilyRelation(familyId);
        }

        static readonly List<FactTypeID> RlfFactTypes;

        public Person GetPerson(ConsolidationTable consolidationTable, SourceRecord source)
        {
            return source != null ? GetPerson(source): null;
        }

        #endregion

        #region RecordLinkingComponent

        /// <summary>
        /// Nothing is tracked or held, so statistics collection and disposal are empty.
        /// </summary>
        public void GetStatistics(List<ComponentStatistic> statistics)
        {
        }

        public void Dispose()
        {
        }

        #endregion
    }
}
