/*
 * Two translators map the in-app Sex value: SVC_SexTranslator to the service contract SexType, and
 * RLF_SexTranslator to RecordLinkingFramework.Gender. Male and Female map straight across in both.
 * Every other value collapses to the unknown member of the target enum rather than throwing, so no
 * input fails.
 */
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
    class SVC_SexTranslator : EntityMapperTranslator<Sex, FTM.Services.SexType>
    {
        protected override FTM.Services.SexType BusinessToOther(IEntityTranslatorService service, Sex value)
        {
            switch (value)
            {
                case Sex.Male:
                    return FTM.Services.SexType.Male;
                case Sex.Female:
                    return FTM.Services.SexType.Female;
                // Any Sex other than Male or Female becomes Unknown, so further members of Sex
                // cannot be told apart after a round trip.
                default:
                    return FTM.Services.SexType.Unknown;
            }
        }

        protected override Sex OtherToBusiness(IEntityTranslatorService service, FTM.Services.SexType value)
        {
            switch (value)
            {
                case FTM.Services.SexType.Male:
                    return Sex.Male;
                case FTM.Services.SexType.Female:
                    return Sex.Female;
                default:
                    return Sex.Unknown;
            }
        }
    }

    class RLF_SexTranslator : EntityMapperTranslator<Sex, RecordLinkingFramework.Gender>
    {
        protected override RecordLinkingFramework.Gender BusinessToOther(IEntityTranslatorService service, Sex value)
        {
            switch (value)
            {
                case Sex.Male:
                    return RecordLinkingFramework.Gender.Male;
                case Sex.Female:
                    return RecordLinkingFramework.Gender.Female;
                // Undetermined stands in for every other Sex value and comes back as Sex.Unknown,
                // so Unknown survives a round trip.
                default:
                    return RecordLinkingFramework.Gender.Undetermined;
            }
        }

        protected override Sex OtherToBusiness(IEntityTranslatorService service, RecordLinkingFramework.Gender value)
        {
            switch (value)
            {
                case RecordLinkingFramework.Gender.Male:
                    return Sex.Male;
                case RecordLinkingFramework.Gender.Female:
                    return Sex.Female;
                // Any other Gender value also becomes Sex.Unknown.
                default:
                    return Sex.Unknown;
            }
        }
    }
}
