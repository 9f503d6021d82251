/*
 * Maps the two named members of SearchProvider.ProviderType to SearchProviderTypeType and back.
 * Any other value, such as an undefined number cast to either enum, throws
 * EntityTranslatorException. SearchProviderTranslator reaches this class through the service when
 * it translates a provider's Type.
 */
using System;
using FTM.Research.BusinessEntities;
using FTM.Services;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
	/// <summary>
	/// This class is used to translate Obsolete SearchProvider.ProviderType and SearchProviderTypeType.	
	/// </summary>	
	internal class SearchProviderTypeTranslator : EntityMapperTranslator<SearchProvider.ProviderType, SearchProviderTypeType>
	{
		#region Overrides

		protected override SearchProviderTypeType BusinessToOther(IEntityTranslatorService service, SearchProvider.ProviderType value)
		{
            switch (value)
			{
				case SearchProvider.ProviderType.TaldaTor:
					return SearchProviderTypeType.TaldaTor;

				case SearchProvider.ProviderType.Other:
					return SearchProviderTypeType.Other;

				// Values without a named case are not mapped to a default. They fail the
				// translation instead.
				default:
					throw new EntityTranslatorException();
			}
		}

		protected override SearchProvider.ProviderType OtherToBusiness(IEntityTranslatorService service, SearchProviderTypeType value)
		{
			switch (value)
			{
				case SearchProviderTypeType.TaldaTor:
					return SearchProvider.ProviderType.TaldaTor;

				case SearchProviderTypeType.Other:
					return SearchProvider.ProviderType.Other;

				// The reverse direction is just as strict: an unmatched DTO value throws rather
				// than picking a kind.
				default:
					throw new EntityTranslatorException();
			}
		}

		#endregion Overrides
	}
}
