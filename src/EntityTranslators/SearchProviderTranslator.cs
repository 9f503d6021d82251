/*
 * Converts search providers between the in-app object and the service contract, copying ID, name
 * and label and converting the provider type through the translator service. Inbound, ID 1 yields
 * an AncestrySearchProvider, which also answers browser host callbacks; any other ID yields a
 * plain SearchProvider. Neither path sets Host, so it stays null until a caller assigns it.
 */
using FTM.Research.BusinessEntities;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
    class SearchProviderTranslator : EntityMapperTranslator<SearchProvider, FTM.Services.SearchProviderType>
    {
        protected override FTM.Services.SearchProviderType BusinessToOther(IEntityTranslatorService service, SearchProvider value)
        {
            return new FTM.Services.SearchProviderType
            {
                ID = value.ID,
                Name = value.Name,
                Type = service.Translate<FTM.Services.SearchProviderTypeType>(value.Type),
                Label = value.Label
            };
        }

        protected override SearchProvider OtherToBusiness(IEntityTranslatorService service, FTM.Services.SearchProviderType value)
        {
            SearchProvider sp = null;
            // The subclass is chosen by ID alone; both kinds still compare equal when their ID,
            // name, label and type match.
            if (value.ID == 1)
            {
                sp = new FTM.Research.BusinessEntities.AncestrySearchProvider(value.ID, value.Name,value.Label, service.Translate<FTM.Research.BusinessEntities.SearchProvider.ProviderType>(value.Type));
            }
            else
            {
                sp = new FTM.Research.BusinessEntities.SearchProvider(value.ID, value.Name,value.Label, service.Translate<FTM.Research.BusinessEntities.SearchProvider.ProviderType>(value.Type));
            }

            return sp;
        }
    }
}
