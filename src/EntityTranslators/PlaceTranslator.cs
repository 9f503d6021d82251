/*
 * Converts places between the desktop IPlace and the service PlaceType by handing the name to the
 * place name translator through the shared translator service. Only the name crosses over; no
 * place identifier is sent or read.
 */
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Place objects.
    /// </summary>
    public class PlaceTranslator : EntityMapperTranslator<IPlace, FTM.Services.PlaceType>
    {
        /// <summary>
        /// Converts an instance of a BSN Place to a SVC PlaceType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.PlaceType BusinessToOther(IEntityTranslatorService service, IPlace value)
        {
            // ID is sent empty because the whole place, as encoded text, travels in Name.
            return new FTM.Services.PlaceType()
            {
                ID = string.Empty, // the entire name is in the Name property
                Name = service.Translate<FTM.Services.PlaceNameType>(value.Name),
            };
        }

        /// <summary>
        /// Converts an instance of a SVC PlaceType to the corresponding BSN Place.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override IPlace OtherToBusiness(IEntityTranslatorService service, FTM.Services.PlaceType value)
        {
            // The translated name is cast to the concrete PlaceName that Place.Name takes, so the
            // place name translation must return that class or the cast throws
            // InvalidCastException.
            return new Place()
            {
                Name = (PlaceName) service.Translate<IPlaceName>(value.Name),
            };
        }

    }
}
