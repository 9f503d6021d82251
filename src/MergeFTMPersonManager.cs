using System.Collections.Generic;
using RecordLinkingFramework;
using System.Xml;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using FTM.Research.EntityTranslators;
using TaldaTor.Shared.Translators;
using System;
using System.Linq;
using FTM.Data.NextDB;
using FTM.Data;
using FTM.Data.DB;

namespace FTM.Research
{
	public class MergeFTMPersonManager : PersonManager, RecordLinkingComponent, IDisposable
	{
		protected static IEntityTranslatorService _translator;
		protected ComponentManager _cm;
		protected IDataService _dm;
		private static List<FactTypeID> _RLF_FactTypes;

		static MergeFTMPersonManager()
		{
			_translator = new EntityTranslatorService();
			_translator.RegisterEntityTranslator(new RLF_SexTranslator());
			_translator.RegisterEntityTranslator(new RLF_FactTypeTranslator());
			_RLF_FactTypes = new List<FactTypeID>();
			_RLF_FactTypes.Add(FactTypeID.Name);
			_RLF_FactTypes.Add(FactTypeID.Sex);
			_RLF_FactTypes.Add(FactTypeID.Birth);
			_RLF_FactTypes.Add(FactTypeID.Marriage);
			_RLF_FactTypes.Add(FactTypeID.Death);
			_RLF_FactTypes.Add(FactTypeID.Burial);
		}

		public MergeFTMPersonManager(XmlElement configElement, ComponentManager componentManager)
		{
			this._cm = componentManager;
		}

		/// <summary>
		/// Provide a data services handle to this person manager instance.
		/// </summary>
		public IDataService DataService
		{
			set
			{
				_dm = value;
			}
		}

		private Person GetPerson(SourceRecord source)
		{
			Person profile = null;

			var person = this._dm.People.Get(source.Pid);
			if (person != null)
			{
				profile = new Person(source);

				var ftmDbContext = ((DataManager)_dm).NextDB;
				// Query the database to pull out the facts we're interested in 
				var facts = ftmDbContext.DbFactManager.GetFacts(ftmDbContext.DbPersonManager.Get((int)person.ID), _RLF_FactTypes.Select(factTypeID => (int)factTypeID).ToArray());

				// Iterate over the person database object's facts, and create consolidation profiles for them
				foreach (var factRecord in facts)
				{
					int factTypeId = factRecord.FactTypeId;
					switch (factTypeId)
					{
						case ((int)FactTypeID.Name):
							{
								NameAttribute name = new NameAttribute();
								if (person.Name != null)
								{
									name.GivenName = person.Name.GivenName;
									name.Surname = person.Name.FamilyName;
								}
								else // No longer supporting unparsed names in FTM, so this case isn't ever hit
								{
									name.GivenName = factRecord.Text;
								}

								profile.Attributes.Add(name);
								break;
							}
						case ((int)FactTypeID.Sex):
							{
								profile.Gender = _translator.Translate<RecordLinkingFramework.Gender>(person.Sex);
								var male = new GenderAttribute();
								male.Male = profile.Gender == RecordLinkingFramework.Gender.Male;
								profile.Attributes.Add(male);
								break;
							}
						default:
							{
								EventType? eventType = _translator.Translate<EventType?>(_dm.FactTypes.Get((FactTypeID)factRecord.FactTypeId).ID);
								if (eventType != null)
								{
									if (factRecord.Date != null && factRecord.Date != "")
									{
										Date date = factRecord.Date.DecodeDate();
										if (date != null)
										{
											EventDate eventDate = new EventDate(eventType.Value, ((MatchNormalizer)_cm.Normalizer).NormalizeDate(date));
											profile.Attributes.Add(eventDate);
											// if the date was a date-range, we need to check, if all the matching info falls in the range,
											// when doing the comparison
											if (date is DateRange)
											{
												date = ((DateRange)date).End;
												eventDate = new EventDate(eventType.Value, ((MatchNormalizer)_cm.Normalizer).NormalizeDate(date));
												profile.Attributes.Add(eventDate);
											}
										}
									}
									if (factRecord.Place != null)
									{
										EventPlace eventPlace = new EventPlace(eventType.Value, _cm.Normalizer.NormalizePlace(factRecord.Place.Name));
										profile.Attributes.Add(eventPlace);
									}
								}
								break;
							}
					}
				}

				// parents
				foreach (var relationship in person.GetParents())
				{
					var primary = relationship.Primary == null ? null : new SourceRecord(relationship.Primary.ID + ":" + source.DbId);
					var secondary = relationship.Secondary == null ? null : new SourceRecord(relationship.Secondary.ID + ":" + source.DbId);

					var familyRelation = new FamilyRelation(new FamilyId(primary, secondary));
					profile.Parents.Add(familyRelation);
				}

				// spouses
				foreach (var relationship in person.GetRelationships(false))
				{
					var primary = relationship.Primary == null ? null : new SourceRecord(relationship.Primary.ID + ":" + source.DbId);
					var secondary = relationship.Secondary == null ? null : new SourceRecord(relationship.Secondary.ID + ":" + source.DbId);
					var familyRelation = new FamilyRelation(new FamilyId(primary, secondary));
					profile.Marriages.Add(familyRelation);
					// marriage event
					foreach (var ftmFact in relationship.Facts.GetAll())
					{
						EventType? eventType = _translator.Translate<EventType?>(ftmFact.Type.ID);

						if (eventType != null)
						{
							if (ftmFact.Date != null)
							{
								if (ftmFact.Date is DateRange)
								{
									var dateRange = (ftmFact.Date as DateRange);

									var eventDate = new EventDate(eventType.Value, ((MatchNormalizer)_cm.Normalizer).NormalizeDate(dateRange.Begin));
									profile.Attributes.Add(eventDate);
									eventDate = new EventDate(eventType.Value, ((MatchNormalizer)_cm.Normalizer).NormalizeDate(dateRange.End));
									profile.Attributes.Add(eventDate);
								}
								else
								{
									// re-use as is, the RLF datatype don't support date ranges
									var eventDate = new EventDate(eventType.Value, ((MatchNormalizer)_cm.Normalizer).NormalizeDate(ftmFact.Date));
									profile.Attributes.Add(eventDate);
								}
							}
							if (ftmFact.Place != null)
							{
								EventPlace eventPlace = new EventPlace(eventType.Value, _cm.Normalizer.NormalizePlace(ftmFact.Place.ToString()));
								profile.Attributes.Add(eventPlace);
							}
						}
					}

				}
			}

			return profile;
		}

		public FamilyRelation GetFamily(FamilyId familyId)
		{
			// note: Family profile interface is deprecated, just use the ATM/FTM context lookup instead
			return new FamilyRelation(familyId);
		}

		/// <summary>
		/// Match the source record to a person, but we don't look for the consolidation table matches,
		/// we just building profile on a source database only identify matches that are exact matches on the
		/// database PID, GID, _PID, etc.
		/// </summary>
		/// <param name="consolidationTable"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		public Person GetPerson(ConsolidationTable consolidationTable, SourceRecord source)
		{
			// extract person attributes referenced in the consolidation table
			Person profile = null;

			if (source != null)
			{
				profile = GetPerson(source);
			}

			return profile;
		}

		#region IDisposable Members

		/// <summary>
		/// Dispose managed resources if any
		/// </summary>
		public void Dispose() { }

		#endregion


		/// <summary>
		/// Add diagnostic statistics about a specific component for reporting purposes
		/// </summary>
		/// <param name="statistics">Collects statistics for a component</param>
		public void GetStatistics(List<ComponentStatistic> statistics)
		{ }
	}
}
