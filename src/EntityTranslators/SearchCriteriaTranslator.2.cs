/*
 * Converts SearchCriteria to a search-criteria DTO and back. The concrete DTO type is fixed when
 * the translator is constructed, so a subclass can produce a derived DTO. HintCriteriaTranslator
 * uses this to emit HintCriteriaType. It also widens CanTranslate so the service will pick it for
 * hint DTOs. Nested clan and people values are handed to the translator service.
 */
using System;
using System.Collections.Generic;
using FTM.Research.BusinessEntities;
using FTM.Services;
using FTM.Shared;
using FTM.Shared.Entities;
using FTM.Shared.Translator;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
	/// <summary>	
	/// This class is used to translate SearchCriteria to SearchCriteriaType.
	/// </summary>	
	internal class SearchCriteriaTranslator : EntityMapperTranslator<SearchCriteria, SearchCriteriaType>
	{
		/// <summary>
		/// The DTO type that BusinessToOther creates through Activator.CreateInstance. That call
		/// needs the type to have a public parameterless constructor.
		/// </summary>
		private Type _criteriaType;
		internal SearchCriteriaTranslator()
		{
			_criteriaType = typeof (SearchCriteriaType);
		}

		internal SearchCriteriaTranslator(SearchCriteriaType prototype)
		{
			// Only the prototype's runtime type is kept. The instance itself is not used after
			// this.
			_criteriaType = prototype.GetType();
		}

		protected override SearchCriteriaType BusinessToOther(IEntityTranslatorService service, SearchCriteria value)
		{
			var retVal = (SearchCriteriaType) Activator.CreateInstance(_criteriaType);

			retVal.Focus = value.FocusPerson.ToString();
			retVal.Clan = service.Translate<ClanType>(value.Clan);
			retVal.People = service.Translate<PersonType[]>(value.People);

			// Citations are deduplicated by PID string, and invalid PIDs are skipped. For example,
			// PIDs 5, 5 and 7 give two entries. When the source array is null or empty,
			// retVal.Citations is left unset.
			if (value.Citations != null && value.Citations.Length > 0)
			{
				var refs = new Dictionary<string, string>();
				foreach (var citation in value.Citations)
				{
					if (citation.PID.IsValid)
					{
						string id = citation.PID.ToString();
						if (!refs.ContainsKey(id))
							refs.Add(id, id);
					}
				}

				retVal.Citations = new List<string>(refs.Values).ToArray();
			}

			return retVal;
		}

		protected override SearchCriteria OtherToBusiness(IEntityTranslatorService service, SearchCriteriaType value)
		{
			var criteria = new SearchCriteria();
			// A Focus that does not parse as an int, such as null, empty or "abc", leaves
			// FocusPerson at 0.
			int temp = 0;
			int.TryParse(value.Focus, out temp);
			criteria.FocusPerson = temp;
			criteria.Clan = service.Translate<TaldaTor.Shared.Data.Clan>(value.Clan);
			
			// The loop reads value.People with no null check, so the DTO must carry a People
			// array.
			foreach (var palneType in value.People)
				criteria.AddPerson(service.Translate<IPerson>(palneType));

			return criteria;
		}
	}

	internal class HintCriteriaTranslator : SearchCriteriaTranslator
	{
		internal HintCriteriaTranslator() : base(new HintCriteriaType())
		{
			
		}

		/// <summary>
		/// Returns true in two cases. The first is a HintCriteriaType source (or a subtype) with a
		/// SearchCriteria target (or a subtype). The second is a SearchCriteria source with a
		/// target that HintCriteriaType can be assigned to, such as SearchCriteriaType itself.
		/// </summary>
		public override bool CanTranslate(Type targetType, Type sourceType)
		{
			return (typeof(SearchCriteria).IsAssignableFrom(targetType) && typeof (HintCriteriaType).IsAssignableFrom(sourceType)) ||
					(targetType.IsAssignableFrom(typeof(HintCriteriaType)) && typeof(SearchCriteria).IsAssignableFrom(sourceType));
		}
	}
}
