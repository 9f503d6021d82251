/*
 * Converts hints between the program's Hint and the service's HintType, handing criteria and
 * matches to the translator service. Either incoming part may be null: missing matches build a
 * Hint from null, and missing criteria leave Criteria as Hint's constructor set it.
 */
namespace FTM.Research.EntityTranslators;

using FTM.Services;
using FTM.Research.BusinessEntities;

class HintTranslator : TaldaTor.Shared.Translators.EntityMapperTranslator<Hint, FTM.Services.HintType>
{
    protected override HintType BusinessToOther(TaldaTor.Shared.Translators.IEntityTranslatorService service, Hint value)
    {
        // Both parts are translated unconditionally, so null criteria or matches reach the
        // translator service as they are.
        return new HintType
        {
            SearchCriteria = service.Translate<SearchCriteriaType>(value.Criteria),
            Matches = service.Translate<MatchType[]>(value.Matches)
        };
    }

    protected override Hint OtherToBusiness(TaldaTor.Shared.Translators.IEntityTranslatorService service, HintType value)
    {

        //BusinessEntity.Match is removed when all matches are invalid. The requirement from hint for FR to work is that
        //hint must have atleast one match available.
        Hint hint;
        if (value.Matches != null)
        {
            hint = new Hint(service.Translate<BusinessEntities.Match[]>(value.Matches));
        }
        else
        {
            hint = new Hint(null);
        }

        //We allow for the Criteria not being set to allow for updating a hint wihtout 
        //--sending the same search criteria over and over
        if (value.SearchCriteria != null)
            hint.Criteria = service.Translate<SearchCriteria>(value.SearchCriteria);

        return hint;
    }
}
