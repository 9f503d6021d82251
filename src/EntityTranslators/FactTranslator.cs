/*
 * Converts facts between the desktop IFact and the service FactType, and passes date, place and
 * fact type to their own translators through the shared service. Incoming facts keep the service
 * ID. Evidence on the service fact is not read here; RecordTranslator links it after translation.
 */
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;
using TaldaTor.Shared.Data;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Fact objects.
    /// </summary>
    internal class FactTranslator : EntityMapperTranslator<IFact, FTM.Services.FactType>
    {
        /// <summary>
        /// Converts an instance of a BSN Fact to a SVC FactType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.FactType BusinessToOther(IEntityTranslatorService service, IFact value)
        {
            // The ID is sent in its string form, and a missing date is sent as null without
            // calling the date translator; the place and type are always passed to their
            // translators.
            return new FTM.Services.FactType()
                {
                    ID = value.ID.ToString(),
                    Date = value.Date == null ? null : service.Translate<FTM.Services.DateType>(value.Date),
                    Place = service.Translate<FTM.Services.PlaceType>(value.Place),
                    Text = value.Text,
                    Type = service.Translate<FTM.Services.FactTypeType>(value.Type),
                };
        }

        /// <summary>
        /// Converts an instance of a SVC FactType to the corresponding BSN FactType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override IFact OtherToBusiness(IEntityTranslatorService service, FTM.Services.FactType value)
        {
            var factData = new FactData();
            factData.ID = value.ID; // useful for creating an ID reference later
            // The fact type returned by SVC_FactTypeTranslator is wrapped in a new FactTypeData
            // for the fact's data.
            factData.Type = new FactTypeData(service.Translate<IFactType>(value.Type));
            // The service text is always wrapped in a Text object, whatever its value.
            factData.Text = new Text(value.Text);
            // Date and place stay null when the service leaves them out, so a fact can exist with
            // neither.
            factData.Date = (value.Date == null ? null : service.Translate<IDate>(value.Date));
            factData.Place = (value.Place == null ? null : service.Translate<IPlace>(value.Place));
            return new Fact(null, factData);
        }
    }
}
