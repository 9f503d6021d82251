/*
 * Builds a desktop Media object from a service media record by copying its fields into a MediaData
 * and wrapping that data in a Media. Most fields map by name; the service Location becomes the
 * file name, and the content type is taken from the nested Endpoint when one is present.
 */
using TaldaTor.Shared.Translators;
using TaldaTor.Shared.Data;

namespace FTM.Research.EntityTranslators
{
    using Media = TaldaTor.Shared.Data.Media;
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Media objects.
    /// </summary>
    internal class MediaTranslator : EntityMapperTranslator<Media, FTM.Services.MediaType>
    {
        /// <summary>
        /// Converts an instance of a BSN Media to a SVC MediaType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.MediaType BusinessToOther(IEntityTranslatorService service, Media value)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Converts an instance of a SVC MediaType to the corresponding BSN Media.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override Media OtherToBusiness(IEntityTranslatorService service, FTM.Services.MediaType value)
        {
            // The fields are gathered in a MediaData first because the Media is constructed from
            // that data in one step at the end.
            TaldaTor.Shared.Interfaces.MediaData mediaData = new TaldaTor.Shared.Interfaces.MediaData();
            // Translate the values from the service containter into the MediaData
            mediaData.ID = value.ID;
            mediaData.PID = value.PID;
            mediaData.Caption = value.Caption;
            mediaData.Date = value.Date;
            mediaData.Description = value.Description;
            // The service Location, not a field named for the file, is what ends up as the media
            // file name.
            mediaData.Filename = value.Location;
            // Endpoint is optional: when it is null, Type keeps whatever value a new MediaData
            // starts with and no content type is read.
            if (value.Endpoint != null)
                mediaData.Type = value.Endpoint.ContentType;
            return new Media(mediaData);
        }
    }
}
