/*
 * Converts a family group member between the desktop ClanMember, which holds a one-letter role
 * code and a person reference, and the service ClanMemberType. The role goes through the
 * string-to-RoleType mapping in RoleTranslator, and the person travels as text.
 */
using TaldaTor.Shared.Translators;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for ClanMember objects.
    /// </summary>
    internal class ClanMemberTranslator : EntityMapperTranslator<ClanMember, FTM.Services.ClanMemberType>
    {
        /// <summary>
        /// Converts an instance of a BSN ClanMember to a SVC ClanMemberType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.ClanMemberType BusinessToOther(IEntityTranslatorService service, ClanMember value)
        {
            // The role letter becomes a RoleType, so "F" becomes Father, and the person reference
            // is sent in its string form.
            return new FTM.Services.ClanMemberType()
            {
                Role = service.Translate<FTM.Services.RoleType>(value.Role),
                Person = value.Person.ToString(),
            };
        }

        /// <summary>
        /// Converts an instance of a SVC ClanMemberType to the corresponding BSN ClanMember.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override ClanMember OtherToBusiness(IEntityTranslatorService service, FTM.Services.ClanMemberType value)
        {
            // The RoleType is turned back into its letter, so Father gives "F" and Unknown gives
            // an empty string, and the person text is passed straight to the new ClanMember.
            return new ClanMember(service.Translate<string>(value.Role), value.Person);
        }
    }
}
