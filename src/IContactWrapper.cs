/*
 * Pairs a contact with the numeric Id used to build its comparison record.
 */
using FTM.Research.BusinessEntities.ContactMatch;

namespace FTM.Research
{
    using TaldaTor.Shared.Contacts;

    public interface IContactWrapper
    {
        long Id { get; }
        IContact Contact { get; }
    }

}
