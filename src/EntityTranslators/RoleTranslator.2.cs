/*
 * Maps between one-letter role codes and RoleType values in both directions. Codes that have no
 * case, and RoleType values that have no case, fall to RoleType.None or to the empty string.
 */
using System;
using FTM.Services;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
	internal class RoleTranslator : EntityMapperTranslator<String, RoleType>
	{
		protected override RoleType BusinessToOther(IEntityTranslatorService service, string value)
		{
			switch (value)
			{
				case "I":
					return RoleType.Witness;
				case "F":
					return RoleType.Functionary;
				case "M":
					return RoleType.Minister;
				case "P":
					return RoleType.Principal;
				case "S":
					return RoleType.Informant;
				case "D":
					return RoleType.Defendant;
				case "C":
					return RoleType.Achiever;
				case "H":
					return RoleType.House;
				case "W":
					return RoleType.Testator;
				case "E":
					return RoleType.Executor;
				// B, Z, G and the empty string are listed, but they land on the same None as any
				// unknown code.
				case "B":
				case "Z":
				case "G":
				case "":
				default:
					return RoleType.None;
			}
		}

		/// <summary>
		/// This direction is the inverse of the mapping above for the ten named roles. None and any
		/// unlisted value give "". So "B", "Z" and "G" come back as "" after a round trip, and "P"
		/// comes back as "P".
		/// </summary>
		protected override String OtherToBusiness(IEntityTranslatorService service, RoleType value)
		{
			switch (value)
			{
				case RoleType.Achiever:
					return "C";
				case RoleType.Defendant:
					return "D";
				case RoleType.Functionary:
					return "F";
				case RoleType.House:
					return "H";
				case RoleType.Minister:
					return "M";
				case RoleType.Principal:
					return "P";
				case RoleType.Witness:
					return "I";
				case RoleType.Informant:
					return "S";
				case RoleType.Executor:
					return "E";
				case RoleType.Testator:
					return "W";
				default:
					return "";
			}
		}
	}
}
