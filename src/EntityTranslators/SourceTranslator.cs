/*
 * Builds a desktop Source from a service source record by putting its bibliographic fields into a
 * MasterSourceData that the Source wraps. The record's repository reference is not read here;
 * RecordTranslator resolves it after translation and sets the Source's Repository.
 */
using TaldaTor.Shared.Translators;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Source objects.
    /// </summary>
    internal class SourceTranslator : EntityMapperTranslator<Source, FTM.Services.SourceType>
    {
        /// <summary>
        /// Converts an instance of a BSN Source to a SVC SourceType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.SourceType BusinessToOther(IEntityTranslatorService service, Source value)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Converts an instance of a SVC SourceType to the corresponding BSN Source.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override Source OtherToBusiness(IEntityTranslatorService service, FTM.Services.SourceType value)
        {
            // Fields copy across by name except PublishPlace, which becomes PublisherLocation; ID
            // and PID are carried over unchanged.
            Source src = new Source(new MasterSourceData()
            {
                ID = value.ID,
                PID = value.PID,
                Author = value.Author,
                CallNumber = value.CallNumber,
                Comment = value.Comment,
                PublishDate = value.PublishDate,
                PublisherLocation = value.PublishPlace,
                PublisherName = value.PublisherName,
                Title = value.Title,
            });
            // Name is not part of the master data, so it is set on the Source after the Source is
            // built.
            src.Name = value.Name;
            return src;
        }
    }
}
