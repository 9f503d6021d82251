/*
 * Converts a SearchTemplate to its DTO and back by turning its Uri location into a string and
 * parsing that string again.
 */
using System;
using FTM.Research.BusinessEntities;
using FTM.Services;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
	/// <summary>	
	/// This class is used to translate Obsolete SearchTemplate to SearchTemplateType.	
	/// </summary>	
	internal class SearchTemplateTranslator : EntityMapperTranslator<SearchTemplate, SearchTemplateType>
	{
		protected override SearchTemplateType BusinessToOther(IEntityTranslatorService service, SearchTemplate value)
		{
			return new SearchTemplateType { Location = value.Location.ToString() };
		}

		protected override SearchTemplate OtherToBusiness(IEntityTranslatorService service, SearchTemplateType value)
		{
			// new Uri throws ArgumentNullException when Location is null, and UriFormatException
			// when it is relative or malformed.
			return new SearchTemplate(new Uri(value.Location));
		}
	}
}
