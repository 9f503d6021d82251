/*
 * Defines the bottom research pane, which displays one of notes, media or facts. It exposes its
 * left and right tool strips and reacts to focus, preference and media-loading changes.
 */
using System.Windows.Forms;
using FTM.UI.Common;

namespace FTM.Research
{
    internal enum ActiveBottomView
    {
        Notes,
        Media,
        Facts,
        None
    }

    internal interface IResearchBottomView
    {
        void DisplayNotesView();
        void DisplayMediaView();
        void DisplayFactsView();
        ActiveBottomView ActiveBottomView { get; }
        void ReceiveFocus();
        void PreferencesChanged(ProgramSettingsInfoChanged.SettingsChanged info);
        ToolStrip RightToolStrip { get; }
        ToolStrip LeftToolStrip { get; }
        void ShowMediaLoading(bool show);

    }
}
