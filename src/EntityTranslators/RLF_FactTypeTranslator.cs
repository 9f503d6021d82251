/*
 * Maps desktop FactTypeID values to the nullable EventType of RecordLinkingFramework and back.
 * Only Birth, Marriage, Death and Occupation have counterparts. The outgoing direction reports
 * every other type as null, while the incoming direction accepts only those four and throws for
 * anything else, including null.
 */
using System;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;
using TaldaTor.Shared.Data;
using RecordLinkingFramework;
using RLF = RecordLinkingFramework;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for FactType objects.
    /// </summary>
    internal class RLF_FactTypeTranslator : EntityMapperTranslator<FactTypeID, RLF.EventType?>
    {
        /// <summary>
        /// Converts an instance of a BSN FactType to a SVC FactTypeType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override RLF.EventType? BusinessToOther(IEntityTranslatorService service, FactTypeID value)
        {
            // Each of the four supported IDs maps to the event of the same name, so Birth becomes
            // EventType.Birth and round-trips back to FactTypeID.Birth.
            switch (value)
            {
                case FactTypeID.Birth: return RLF.EventType.Birth;
                case FactTypeID.Marriage: return RLF.EventType.Marriage;
                case FactTypeID.Death: return RLF.EventType.Death;
                case FactTypeID.Occupation: return RLF.EventType.Occupation;
            }
            // Any other fact type, such as Name or Sex, gives null, so a caller can test HasValue
            // to see whether the fact has an event counterpart.
            return null; // no matching type
        }

        /// <summary>
        /// Converts an instance of a SVC FactType to the corresponding BSN FactType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override FactTypeID OtherToBusiness(IEntityTranslatorService service, RLF.EventType? value)
        {
            if (value.HasValue)
            {
                switch (value.Value)
                {
                    case RLF.EventType.Birth: return FactTypeID.Birth;
                    case RLF.EventType.Marriage: return FactTypeID.Marriage;
                    case RLF.EventType.Death: return FactTypeID.Death;
                    case RLF.EventType.Occupation: return FactTypeID.Occupation;
                }
            }
            // A null value, or an event type without a case above, ends in
            // ArgumentOutOfRangeException, so a null from the outgoing direction cannot be passed
            // back in.
            throw new ArgumentOutOfRangeException(nameof(value));
        }
    }
}
