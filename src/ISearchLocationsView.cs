/*
 * Contract for a view that lists search providers. Providers arrive as an array, a provider can be
 * selected by array index or by provider ID, and connection state is pushed in write-only.
 */
using FTM.Connectivity;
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
		ConnectionState ConnectionState { set; }
	}
}
