/*
 * Round-trips a search template through its location text: outbound writes Location as a string,
 * and inbound parses it back with new Uri.
 */
using FTM.Research.BusinessEntities;
using TaldaTor.Shared.Translators;
using System;

namespace FTM.Research.EntityTranslators
{
    class SearchTemplateTranslator : TaldaTor.Shared.Translators.EntityMapperTranslator<BusinessEntities.SearchTemplate, FTM.Services.SearchTemplateType>
    {
        protected override FTM.Services.SearchTemplateType BusinessToOther(IEntityTranslatorService service, BusinessEntities.SearchTemplate value)
        {
            // Location must not be null, since it is dereferenced here.
            return new FTM.Services.SearchTemplateType { Location = value.Location.ToString() };
        }

        protected override BusinessEntities.SearchTemplate OtherToBusiness(IEntityTranslatorService service, FTM.Services.SearchTemplateType value)
        {
            // Uri requires an absolute, well-formed address, so null or relative text throws here.
            return new SearchTemplate(new Uri((value.Location)));
        }
    }
}
