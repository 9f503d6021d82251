/*
 * Maps the match kind between the business enum and the service enum in both directions, with one
 * case per member, for the translator service to call whenever a match value crosses between the
 * two sides. Only Record and Tree are recognised; any other value, such as an integer cast into
 * either enum, throws instead of being passed on.
 */
using TaldaTor.Shared.Translators;
using static FTM.Research.BusinessEntities.Match;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for MatchType objects.
    /// </summary>
    internal class MatchTypeTranslator : EntityMapperTranslator<MatchType, FTM.Services.MatchTypeType>
    {
        /// <summary>
        /// Converts an instance of a BSN MatchType to a SVC MatchTypeType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.MatchTypeType BusinessToOther(IEntityTranslatorService service, MatchType value)
        {
            // Each business member maps to the service member of the same name, so Record becomes
            // Record and Tree becomes Tree, and a value round-trips unchanged.
            switch (value)
            {
                case MatchType.Record:
                    return FTM.Services.MatchTypeType.Record;
                case MatchType.Tree:
                    return FTM.Services.MatchTypeType.Tree;
                default:
                    // A value outside the two known members fails with the parameter name rather
                    // than falling back to a default kind.
                    throw new System.ArgumentOutOfRangeException(nameof(value));
            }
        }

        /// <summary>
        /// Converts an instance of a SVC MatchTypeType to the corresponding BSN MatchType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override MatchType OtherToBusiness(IEntityTranslatorService service, FTM.Services.MatchTypeType value)
        {
            switch (value)
            {
                case FTM.Services.MatchTypeType.Record:
                    return MatchType.Record;
                case FTM.Services.MatchTypeType.Tree:
                    return MatchType.Tree;
                default:
                    // Unknown service values are rejected the same way, so a new service member
                    // needs its own case here before it can be read.
                    throw new System.ArgumentOutOfRangeException(nameof(value));
            }
        }
    }
}
