/*
 * Maps the two provider-type values one to one between the in-app enum and the service contract
 * enum, in both directions. Any value outside TaldaTor and Other, such as a number cast into the
 * enum, throws EntityTranslatorException instead of falling back to a default. A member added to
 * either enum therefore needs a case in both switches here.
 */
using FTM.Services;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
    class SearchProviderTypeTranslator : EntityMapperTranslator<FTM.Research.BusinessEntities.SearchProvider.ProviderType, FTM.Services.SearchProviderTypeType>
    {
        protected override FTM.Services.SearchProviderTypeType BusinessToOther(IEntityTranslatorService service, BusinessEntities.SearchProvider.ProviderType value)
        {
            switch (value)
            {
                case FTM.Research.BusinessEntities.SearchProvider.ProviderType.TaldaTor:
                    return FTM.Services.SearchProviderTypeType.TaldaTor;

                case FTM.Research.BusinessEntities.SearchProvider.ProviderType.Other:
                    return FTM.Services.SearchProviderTypeType.Other;

                // Reached only by values that no case names.
                default:
                    throw new EntityTranslatorException();
            }
        }

        protected override FTM.Research.BusinessEntities.SearchProvider.ProviderType OtherToBusiness(IEntityTranslatorService service, FTM.Services.SearchProviderTypeType value)
        {
            switch (value)
            {
                case FTM.Services.SearchProviderTypeType.TaldaTor:
                    return FTM.Research.BusinessEntities.SearchProvider.ProviderType.TaldaTor;

                case FTM.Services.SearchProviderTypeType.Other:
                    return FTM.Research.BusinessEntities.SearchProvider.ProviderType.Other;

                // The same rule applies inbound: any value that is not named throws.
                default:
                    throw new EntityTranslatorException();
            }
        }
    }
}
