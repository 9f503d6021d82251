/*
 * Converts between the business IPerson and the service PersonType. Nested parts such as name, sex
 * and facts are handed to the translator service, which picks the matching translator for each
 * part. The outgoing direction copies the IDs and gathers up to three facts into one array. The
 * incoming direction builds a Person from only its ID, name and sex.
 */
using System.Collections.Generic;
using FTM.Services;
using FTM.Shared;
using FTM.Shared.Entities;
using FTM.Shared.Translator;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;
using FactType = FTM.Services.FactType;

namespace FTM.Research.EntityTranslators
{
	/// <summary>	
	///	This class is used to translate IPerson to PersonType.	
	///	</summary>	
	internal class PersonTranslator : EntityMapperTranslator<IPerson, PersonType>
	{
		protected override PersonType BusinessToOther(IEntityTranslatorService service, IPerson value)
		{
			var retVal = new PersonType();

			retVal.ID = value.ID.ToString();
			retVal.PID = value.PID.ToString();
			
			// ExternalID is left unset on the DTO when the business value is not valid, rather
			// than being written out as a string.
			if (value.ExternalID.IsValid)
				retVal.ExternalID = value.ExternalID.ToString();

			retVal.Name = service.Translate<PersonNameType>(value.Name);
			retVal.Sex = service.Translate<SexType>(value.Sex);

			// Only birth, death and marriage are sent, in that order. A null fact is skipped, so a
			// person with none of them yields an empty array.
			var facts = new List<IFact>();

			if (value.Birth != null)
				facts.Add(value.Birth);

			if (value.Death != null)
				facts.Add(value.Death);

			if (value.Marriage != null)
				facts.Add(value.Marriage);

			retVal.Facts = service.Translate<FactType[]>(facts.ToArray());
			
			return retVal;
		}

		protected override IPerson OtherToBusiness(IEntityTranslatorService service, PersonType value)
		{
			// PID, ExternalID and Facts on the DTO are not read here. RecordTranslator attaches
			// the facts afterwards.
			return new Person(new PersonData
				{
					ID = value.ID,
					Name = service.Translate<PersonName>(value.Name),
					Sex = service.Translate<Sex>(value.Sex)
				});
		}
	}
}
