/*
 * Converts place names between the desktop IPlaceName and the service's text form, encoding on the
 * way out and decoding on the way in. Incoming names that decode without a code are checked
 * against a PlaceAuthority, and a successful match replaces the decoded name.
 */
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for PlaceName objects.
    /// </summary>
    public class PlaceNameTranslator : EntityMapperTranslator<IPlaceName, FTM.Services.PlaceNameType>
    {
        /// <summary>
        /// One authority per translator instance, reused for every incoming name that needs
        /// matching.
        /// </summary>
        private PlaceAuthority _pauth = new PlaceAuthority();

        /// <summary>
        /// Converts an instance of a BSN PlaceName to a SVC PlaceNameType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.PlaceNameType BusinessToOther(IEntityTranslatorService service, IPlaceName value)
        {
            // Only the encoded text is sent; no other place name field is filled on the service
            // side.
            return new FTM.Services.PlaceNameType()
            {
                Text = value.EncodePlaceName(),
            };
        }

        /// <summary>
        /// Converts an instance of a SVC PlaceNameType to the corresponding BSN PlaceName.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override IPlaceName OtherToBusiness(IEntityTranslatorService service, FTM.Services.PlaceNameType value)
        {
            var place = value.Text.DecodePlaceName();

            // The lookup runs only when the decoded name has no Code. It parses the name's string
            // form, and on success the matched place's own name is returned; otherwise the decoded
            // name stands.
            if (!place.Code.HasValue && _pauth.TryParsePlace(place.ToString(), out IPlace matchedPlace))
                place = matchedPlace.Name; // use matched place
            return place;
        }

    }
}
