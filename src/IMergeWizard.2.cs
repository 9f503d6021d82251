namespace FTM.Research
{
    using System.Windows.Forms;
    using BusinessEntities;

    public interface IMergeWizard
    {
        /// <summary>
        /// Sets up a <see cref="ListViewItem"/> based on information contained in <see cref="MatchScore"/>.
        /// </summary>
        ListViewItem SetupPersonListViewItem(MatchScore mScore);

        Form Form { get; }

        /// <summary>
        /// Marks whether the "Done" button has been clicked.  Check this before merging third file.
        /// </summary>
        bool UsedThirdFile { get; set; }

        /// <summary>
        /// Gets and sets the File Path of the file containing the Source File.  
        /// </summary>
        /// <remarks>
        /// Used to allow the user to remember where the file was located.  Only used by WebMergeWizard.  Will not be set in the MergeWizard.
        /// </remarks>
        string SourceFileName { get; set; }
    }
}
