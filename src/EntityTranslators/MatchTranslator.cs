/*
 * Converts a Match to and from the service's MatchType, passing the match type enum through the
 * translator service.
 */
namespace FTM.Research.EntityTranslators;

using FTM.Services;
using FTM.Research.BusinessEntities;

class MatchTranslator : TaldaTor.Shared.Translators.EntityMapperTranslator<Match, MatchType>
{
    protected override MatchType BusinessToOther(TaldaTor.Shared.Translators.IEntityTranslatorService service, Match value)
    {
        // Expiry goes out as whole seconds, truncated by the int cast: 90.7 seconds is sent as 90.
        return new MatchType
        {
            Expiry = (int)value.Expiry.TotalSeconds,
            Moniker = value.Moniker,
            Provider = value.Provider,
            Score = value.Score,
            Type = service.Translate<MatchTypeType>(value.Type)
        };
    }

    protected override Match OtherToBusiness(TaldaTor.Shared.Translators.IEntityTranslatorService service, MatchType value)
    {
        // Incoming matches start with status None and an empty string as the last argument,
        // whatever the service sent.
        return new Match(value.Moniker, service.Translate<Match.MatchType>(value.Type), value.Provider, value.Score, value.Expiry, FTM.Shared.Services.MatchStatus.None, string.Empty);
    }
}
