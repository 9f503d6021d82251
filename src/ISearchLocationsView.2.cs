/*
 * Contract for the list of search providers: refresh it, select by list index or by provider ID,
 * update favorites and react to preference changes.
 */
using FTM.Research.BusinessEntities;
using FTM.UI.Common;

namespace FTM.Research
{
    public interface ISearchLocationsView
    {
        void UpdateProviders(SearchProvider[] providers);
        void PreferencesChanged(ProgramSettingsInfoChanged.SettingsChanged info);
        void ReceiveFocus();
        void SelectProvider(int index);
        void SelectProviderWithID(int providerID);
        void UpdateFavorites();
    }
}
