/*
 * The research screen's button panel, which is told about settings changes and connection state
 * and can be asked to show print options.
 */
using System.Windows.Forms;

using static FTM.UI.Common.ProgramSettingsInfoChanged;
using FTM.Connectivity;
using FTM.Shared;
using FTM.Shared.Controls;

namespace FTM.Research
{
    public interface IResearchButtonPanel
    {
        void PreferencesChanged(SettingsChanged settingsChanged);
        void ShowPrintOptions();
        ConnectionState ConnectionState { set; }
    }
}
