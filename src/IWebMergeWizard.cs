/*
 * Contract through which list-building code asks the web merge wizard for a ListViewItem that
 * stands for one person. The WebMergeWizard.PeopleGroup argument tells the wizard whether that
 * person belongs to the host tree or the import tree.
 */
using System.Windows.Forms;

namespace FTM.Research
{
    public interface IWebMergeWizard
    {
        /// <summary>
        /// Create a ListView item for the host or import tree
        /// Intended to be called when FTM's person list tree is empty
        /// and another "tree" is driving display purposes.
        /// For example, the Merge Family screen in Scratchpad and the
        /// Web Merge Wizard add a "drivingListView".
        /// </summary>
        /// <param name="itemText">Text to display in the item.</param>
        /// <param name="uniqueID">PID to check to see if it should be hilighted</param>
        /// <param name="group">Host or Import</param>
        /// <returns>A ListViewItem for the pip</returns>
        ListViewItem SetupPersonListViewItem(string itemText, object uniqueID, WebMergeWizard.PeopleGroup group);
    }
}
