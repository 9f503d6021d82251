/*
 * Converts between SearchProvider and SearchProviderType. ID, name and label are copied across,
 * and the provider kind is handed to the translator service. In the incoming direction the
 * provider ID decides which class is created.
 */
using FTM.Research.BusinessEntities;
using FTM.Services;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
	/// <summary>	
	/// This class is used to translate Obsolete SearchProvider to SearchProviderType.	
	/// </summary>	
	internal class SearchProviderTranslator : EntityMapperTranslator<SearchProvider, SearchProviderType>
	{
		protected override SearchProviderType BusinessToOther(IEntityTranslatorService service, SearchProvider value)
		{
			return new SearchProviderType
			{
				ID = value.ID,
				Name = value.Name,
				Type = service.Translate<SearchProviderTypeType>(value.Type),
				Label = value.Label
			};
		}

		protected override SearchProvider OtherToBusiness(IEntityTranslatorService service, SearchProviderType value)
		{
			SearchProvider retVal = null;

			// A DTO with ID 1 produces the dedicated derived provider class. Every other ID
			// produces a plain SearchProvider. Both get the same ID, name, label and translated
			// kind.
			switch (value.ID)
			{
				case 1:
					retVal = new AncestrySearchProvider(value.ID, value.Name, value.Label,
					                                    service.Translate<SearchProvider.ProviderType>(value.Type));
					break;
				default:
					retVal = new SearchProvider(value.ID, value.Name, value.Label,
					                            service.Translate<SearchProvider.ProviderType>(value.Type));
					break;
			}

			return retVal;
		}
	}
}
