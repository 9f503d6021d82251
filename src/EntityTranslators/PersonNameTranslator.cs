/*
 * Converts personal names between the desktop IPersonName and the service PersonNameType, field by
 * field. The given name, family name and suffix cross in both directions, with the family name
 * under the service name LastName.
 */
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for PersonName objects.
    /// </summary>
    internal class PersonNameTranslator : EntityMapperTranslator<IPersonName, FTM.Services.PersonNameType>
    {
        /// <summary>
        /// Converts an instance of a BSN PersonName to a SVC PersonNameType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.PersonNameType BusinessToOther(IEntityTranslatorService service, IPersonName value)
        {
            // Text is filled from the name's ToString, alongside the separate parts.
            return new FTM.Services.PersonNameType()
            {
                GivenName = value.GivenName, 
                LastName = value.FamilyName, 
                Suffix = value.NameSuffix, 
                Text = value.ToString(),
            };
        }

        /// <summary>
        /// Converts an instance of a SVC PersonNameType to the corresponding BSN PersonName.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override IPersonName OtherToBusiness(IEntityTranslatorService service, FTM.Services.PersonNameType value)
        {
            // Incoming names are rebuilt from the three parts only and the service Text is
            // ignored, so anything in Text that is not in the parts is lost.
            return new PersonName(value.GivenName, value.LastName, value.Suffix);
        }
    }
}
