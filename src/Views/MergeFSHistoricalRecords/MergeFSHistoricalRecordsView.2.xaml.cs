/*
 * Code-behind for the user control; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace FTM.Research.Views.MergeFSHistoricalRecords
{
    public partial class MergeFSHistoricalRecordsView : UserControl
    {
        public MergeFSHistoricalRecordsView()
        {
            InitializeComponent();
        }
    }
}
