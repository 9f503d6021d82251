/*
 * Button panel contract: react to changed program settings and show print options.
 */
using FTM.UI.Common;

namespace FTM.Research
{
    public interface IResearchButtonPanel
    {
        void PreferencesChanged(ProgramSettingsInfoChanged.SettingsChanged settingsChanged);
        void ShowPrintOptions();
    }
}
