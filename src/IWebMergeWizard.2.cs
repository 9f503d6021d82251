namespace FTM.Research
{
    using System.Windows.Forms;

    public interface IWebMergeWizard
    {
        /// <summary>
        /// Sets up a <see cref="ListViewItem"/> based on information given.
        /// </summary>
        ListViewItem SetupPersonListViewItem(string itemText, object uniqueID, WebMergeWizard.PeopleGroup group);
    }
}
