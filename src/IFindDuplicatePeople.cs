/*
 * Lets an owning form tell a duplicate-people finder that a person was deleted, close that
 * finder's form, and enable or disable its view.
 */
namespace FTM.Research
{
    using TaldaTor.Shared.Interfaces;

    /// <summary>
    /// Used by ResearchForm to manage FindDups instance.
    /// </summary>
    public interface IFindDuplicatePeople
    {
        /// <summary>
        /// ResearchForm informs FindDups when a record has been deleted.
        /// </summary>
        /// <param name="id">Id of deleted record.</param>
        void PersonDeleted(PersonID id);

        /// <summary>
        /// For BusinessContact in Find Dups
        /// </summary>
        void CloseForm();

        void EnableView(bool enable);
    }
}
