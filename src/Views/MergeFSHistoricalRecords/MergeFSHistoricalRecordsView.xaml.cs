/*
 * Code-behind for the WPF view of the FamilySearch link panel; its only work is loading the view's
 * XAML.
 */
using System.Windows.Controls;

namespace FTM.Research.Views.MergeFSHistoricalRecords
{
    /// <summary>
    /// Interaction logic for MergeFSHistoricalRecordsView.xaml
    /// </summary>
    public partial class MergeFSHistoricalRecordsView : UserControl
    {
        public MergeFSHistoricalRecordsView()
        {
            InitializeComponent();
        }
    }
}
