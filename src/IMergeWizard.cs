/*
 * Exposes a merge wizard's form, a builder for the list-view row of a match score, and the file
 * state shared with the merge step.
 */
using System.Windows.Forms;

namespace FTM.Research
{
    using BusinessEntities.ContactMatch;

    /// <summary>
    /// An interface to hide the total implementation of the merge wizard.
    /// </summary>
    public interface IMergeWizard
    {
        /// <summary>
        /// MatchScore is passed by value, so an implementation that changes its Score does not
        /// change the caller's copy.
        /// </summary>
        ListViewItem SetupPersonListViewItem(MatchScore mScore);

        #region Properties

        /// <summary>
        /// The actual form.
        /// </summary>
        Form Form { get; }

        /// <summary>
        /// Was the third file needs for an image merge? If so, register questionable.
        /// </summary>
        bool UsedThirdFile { get; set; }

        /// <summary>
        /// The GedCom file sent to the remote merge service.
        /// The merge service calls the Research code to get a file name since it can't create it.
        /// </summary>
        string SourceFileName { get; set; }

        #endregion
    }
}
