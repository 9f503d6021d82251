using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for clan member role objects.
    /// </summary>
    internal class RoleTranslator : EntityMapperTranslator<string, FTM.Services.RoleType>
    {
        /// <summary>
        /// Converts an instance of a BSN RoleType to a SVC RoleType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.RoleType BusinessToOther(IEntityTranslatorService service, string value)
        {
            // Only a non-null string of exactly one character is looked up; null, empty or longer
            // input such as "FM" falls through to Unknown.
            if (value != null && value.Length == 1)
            {
                // The match is case-sensitive, so "f" gives Unknown rather than Father.
                switch (value[0])
                {
                    case 'I': return FTM.Services.RoleType.Self;
                    case 'F': return FTM.Services.RoleType.Father;
                    case 'M': return FTM.Services.RoleType.Mother;
                    case 'P': return FTM.Services.RoleType.Parent;
                    case 'S': return FTM.Services.RoleType.Spouse;
                    case 'D': return FTM.Services.RoleType.Informant;
                    case 'C': return FTM.Services.RoleType.Child;
                    case 'H': return FTM.Services.RoleType.Husband;
                    case 'W': return FTM.Services.RoleType.Wife;
                    case 'E': return FTM.Services.RoleType.Twin;
                }
            }
            // fallback
            return FTM.Services.RoleType.Unknown;
        }

        /// <summary>
        /// Converts an instance of a SVC RoleType to the corresponding BSN RoleType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override string OtherToBusiness(IEntityTranslatorService service, FTM.Services.RoleType value)
        {
            switch (value)
            {
                case FTM.Services.RoleType.Child: return "C";
                case FTM.Services.RoleType.Informant: return "D";
                case FTM.Services.RoleType.Father: return "F";
                case FTM.Services.RoleType.Husband: return "H";
                case FTM.Services.RoleType.Mother: return "M";
                case FTM.Services.RoleType.Parent: return "P";
                case FTM.Services.RoleType.Self: return "I";
                case FTM.Services.RoleType.Spouse: return "S";
                case FTM.Services.RoleType.Twin: return "E";
                case FTM.Services.RoleType.Wife: return "W";
                // Unknown and any other value become an empty string, which the other direction
                // maps back to Unknown because its length is not one.
                default: return ""; // unknown
            }
        }
    }
}
