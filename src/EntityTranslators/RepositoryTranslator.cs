/*
 * Builds a desktop Repository from a service repository record by copying its contact details.
 * RecordTranslator calls this for each repository in a search record before it reads the sources,
 * which then link to these repositories by number.
 */
using TaldaTor.Shared.Translators;
using TaldaTor.Shared.Data;

namespace FTM.Research.EntityTranslators
{
    /// <summary>
    /// Translator that maps between the SVC and BSN namespaces for Repository objects.
    /// </summary>
    internal class RepositoryTranslator : EntityMapperTranslator<Repository, FTM.Services.RepositoryType>
    {
        /// <summary>
        /// Converts an instance of a BSN Repository to a SVC RepositoryType.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The BSN object to be converted</param>
        /// <returns>The resulting SVC data type object</returns>
        protected override FTM.Services.RepositoryType BusinessToOther(IEntityTranslatorService service, Repository value)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Converts an instance of a SVC RepositoryType to the corresponding BSN Repository.
        /// </summary>
        /// <param name="service">An IEntityTranslatorService instance that contains references to the other entity translators that can be used in composing this result</param>
        /// <param name="value">The SVC object to be converted</param>
        /// <returns>The resulting BSN object</returns>
        protected override Repository OtherToBusiness(IEntityTranslatorService service, FTM.Services.RepositoryType value)
        {
            // Only name, address, email and phone are copied and no identifier is taken from the
            // service record, so any link from a source is made by RecordTranslator after the
            // repository is attached to the record.
            return new Repository()
            {
                Address = value.Address, 
                Email = value.Email, 
                Name = value.Name, 
                Phone = value.Phone, 
            };
        }
    }
}
