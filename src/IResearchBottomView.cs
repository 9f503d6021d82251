/*
 * Controls the research screen's bottom pane. It switches between the notes, media and facts views
 * and reports which one is active. It also passes on settings changes, connection state, loading
 * display, and whether the current record is matched, can be merged or can be matched.
 */
using System.Windows.Forms;

using static FTM.UI.Common.ProgramSettingsInfoChanged;
using FTM.Connectivity;
using FTM.Shared;
using FTM.Shared.Controls;

namespace FTM.Research
{
    internal interface IResearchBottomView
    {
        void DisplayNotesView();
        void DisplayMediaView();
        void DisplayFactsView();

        ActiveBottomView ActiveBottomView { get; }

        System.Threading.Tasks.Task UpdateTabsTitlesAsync();
        void ReceiveFocus();
        void PreferencesChanged(SettingsChanged info);
        void ShowMediaLoading(bool show);
        ConnectionState ConnectionState { set; }
        void SetCurrentRecordIsMatched(bool isMatched);
        void SetCurrentRecordCanMerged(bool canMerged);
        void SetCurrentRecordCanMatched(bool canMatched);
        void OnInit();
    }
}
