/*
 * Two translators map the business Sex enum, one to the service SexType and one to the
 * record-linking library's Gender. Both map Male and Female directly. In either direction, every
 * other input becomes Unknown, so a value that has no counterpart never causes an exception.
 */
using FTM.Services;
using FTM.Shared.Translator;
using FTM.Shared.Entities;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;
using SexType = FTM.Services.SexType;

namespace FTM.Research.EntityTranslators
{
	/// <summary>	
	/// This class is used to translate SVC_SexType to ENT_Sex.	
	/// </summary>	
	internal class SVC_SexTranslator : EntityMapperTranslator<Sex, SexType>
	{
		protected override SexType BusinessToOther(IEntityTranslatorService service, Sex value)
		{
			switch (value)
			{
				case Sex.Male:
					return SexType.Male;
				case Sex.Female:
					return SexType.Female;
				// Any Sex other than Male or Female, including Unknown itself, becomes
				// SexType.Unknown.
				default:
					return SexType.Unknown;
			}
		}

		protected override Sex OtherToBusiness(IEntityTranslatorService service, SexType value)
		{
			switch (value)
			{
				case SexType.Male:
					return Sex.Male;
				case SexType.Female:
					return Sex.Female;
				// Any SexType value other than Male or Female maps to Sex.Unknown.
				default:
					return Sex.Unknown;
			}
		}
	}

	/// <summary>	
	/// This class is used to translate RecordLinkingFramework.Gender to ENT_Sex.	
	/// </summary>	
	internal class RLF_SexTranslator : EntityMapperTranslator<Sex, global::RecordLinkingFramework.Gender>
	{
		protected override global::RecordLinkingFramework.Gender BusinessToOther(IEntityTranslatorService service, Sex value)
		{
			switch (value)
			{
				case Sex.Male:
					return global::RecordLinkingFramework.Gender.Male;
				case Sex.Female:
					return global::RecordLinkingFramework.Gender.Female;
				// The same rule applies for the library enum: every value other than Male or
				// Female becomes Gender.Unknown.
				default:
					return global::RecordLinkingFramework.Gender.Unknown;
			}
		}

		protected override Sex OtherToBusiness(IEntityTranslatorService service, global::RecordLinkingFramework.Gender value)
		{
			switch (value)
			{
				case global::RecordLinkingFramework.Gender.Male:
					return Sex.Male;
				case global::RecordLinkingFramework.Gender.Female:
					return Sex.Female;
				// Any Gender other than Male or Female becomes Sex.Unknown.
				default:
					return Sex.Unknown;
			}
		}
	}
}
