/*
 * Lets callers tell a duplicate-people view that a person was deleted, close it, or enable it.
 */
namespace FTM.Research
{
    using TaldaTor.Shared.Interfaces;

    public interface IFindDuplicatePeople
    {
        void PersonDeleted(PersonID id);
        void CloseForm();
        void EnableView(bool enable);
    }
}
