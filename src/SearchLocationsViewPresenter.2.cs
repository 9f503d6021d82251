/*
 * Connects the search-locations view to the global event broker. Provider and favorite choices
 * made through the view are stored here and published as global events. Broker events, such as
 * provider lists, settings changes, focus requests, hints, sync requests and page loads, are
 * passed to view methods on the UI thread. The presenter keeps the current provider, the last
 * selected favorite URL and the site of the latest completed page. Every provider change goes
 * through OnSearchProviderChanged, which also publishes ProductRegistered; this presenter
 * subscribes to that same event but ignores its own publications.
 */
using System;
using FTM.Research.BusinessEntities;
using FTM.Shared;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared.Interfaces;
using Microsoft.Practices.CompositeUI;
using System.Windows.Forms;
using FTM.UI.Common.CEF;

namespace FTM.Research
{
    public class SearchLocationsViewPresenter : Presenter<ISearchLocationsView>
    {
        [EventPublication("SearchProviderChanged", PublicationScope.Global)]
        public event EventHandler<EventArgs<SearchProvider>> SearchProviderChanged;

        [EventSubscription("SearchProvidersUpdated", ThreadOption.UserInterface)]
        public void OnSearchProvidersUpdated(object sender, EventArgs<SearchProvider[]> eventArgs)
        {
            View.UpdateProviders(eventArgs.Data);
        }

        /// <summary>
        /// Goes through OnSearchProviderChanged, so setting the provider that is already current
        /// raises no SearchProviderChanged but still raises ProductRegistered.
        /// </summary>
        internal void SetProvider(SearchProvider provider)
        {
            OnSearchProviderChanged(provider);
        }

        /// <summary>
        /// Returns the provider last stored by OnSearchProviderChanged, which stores it only when
        /// SearchProviderChanged has subscribers at that moment.
        /// </summary>
        internal SearchProvider GetProvider()
        {
            return _provider;
        }

        string _favoriteUrl;
        internal string FavoriteUrl { get { return _favoriteUrl; } }

        [EventPublication("FavoriteSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<string>> FavoriteSelected;

        [EventPublication("ProductRegistered", PublicationScope.Global)]
        public event EventHandler<EventArgs<bool>> ProductRegistered;

        [EventSubscription("ProductRegistered", ThreadOption.UserInterface)]
        public void OnProductRegistered(object sender, EventArgs<bool> e)
        {
            // Acts only on true registrations announced by another sender. Skipping this
            // presenter's own ProductRegistered, which OnSearchProviderChanged raises on every
            // call, keeps it from calling back into that method endlessly. Re-firing with the
            // stored provider raises no SearchProviderChanged, because the provider equals
            // _provider.
            if (!Equals(sender) && e.Data)
            {
                OnSearchProviderChanged(this._provider);
            }
        }

        SearchProvider _provider;

        /// <summary>
        /// fires the SearchProviderChanged event
        /// </summary>
        protected virtual void OnSearchProviderChanged(SearchProvider provider)
        {
            if (SearchProviderChanged != null)
            {
                // The static object.Equals accepts null on either side, so choosing the same
                // provider again is swallowed here.
                if (!Equals(provider, this._provider))
                {
                    this._provider = provider;
                    SearchProviderChanged(this, new EventArgs<SearchProvider>(provider));
                }
            }
            // Raised whether or not the provider changed and whether or not SearchProviderChanged
            // had subscribers.
            ProductRegistered(this, new EventArgs<bool>(true));
        }

        internal void SelectFavorite(string url)
        {
            // Stored before the event is raised so that handlers reading FavoriteUrl see the new
            // URL.
            _favoriteUrl = url;
            OnFavoriteSelected(url);
        }

        /// <summary>
        /// fires the FavoriteSelected event
        /// </summary>
        protected virtual void OnFavoriteSelected(string url)
        {
            if (FavoriteSelected != null)
            {
                FavoriteSelected(this, new EventArgs<string>(url));
            }
        }

        [EventSubscription("ProgramSettingsChanged", ThreadOption.UserInterface)]
        public void OnProgramSettingsChanged(object sender, FTM.Shared.EventArgs<UI.Common.ProgramSettingsInfoChanged.SettingsChanged> e)
        {
            View.PreferencesChanged(e.Data);
        }

        /// <summary>
        /// Focus the left view.  Coming back from Preferences.
        /// </summary>
        [EventSubscription("FocusResearchLeftView", ThreadOption.UserInterface)]
        public void OnFocusResearchLeftView(object sender, EventArgs eventArgs)
        {
            View.ReceiveFocus();
        }

        /// <summary>
        /// View the related DB hint
        /// </summary>
        [EventSubscription("HintSelected", ThreadOption.UserInterface)]
        public void OnViewHint(object sender, FTM.Shared.EventArgs<PersonID> e)
        {
            // Passes a fixed provider id to the view; OnViewFamilySearchHint does the same with a
            // different id.
            View.SelectProviderWithID(1);
        }

        [EventSubscription("FamilySearchHintSelected", ThreadOption.UserInterface)]
        public void OnViewFamilySearchHint(object sender, FTM.Shared.EventArgs<PersonID> e)
        {
            View.SelectProviderWithID(6);
        }


        [EventSubscription("UpdateFavoriteList", ThreadOption.UserInterface)]
        public void OnUpdateFavoriteList(object sender, EventArgs e)
        {
            View.UpdateFavorites();
        }

        [EventSubscription("SearchProviderSync", ThreadOption.UserInterface)]
        public void OnSearchProviderSync(object sender, EventArgs<int> e)
        {
            View.SelectProviderWithID(e.Data);
        }

        FavoriteSite _currentSite;
        public FavoriteSite CurrentSite { get { return _currentSite; } }

        [EventSubscription("DocumentCompleted", ThreadOption.UserInterface)]
        public void OnDocumentCompleted(object sender, EventArgs<WebBrowser> e)
        {
            if (e.Data != null)
            {
                _currentSite.URL = e.Data.Url.ToString();
                // Cleared first so that a page without a document does not keep the previous
                // page's title.
                _currentSite.Name = "";
                if (e.Data.Document != null)
                {
                    _currentSite.Name = e.Data.Document.Title;
                }
            }
            else
            {
                // A null browser replaces the site with a new FavoriteSite instead of keeping the
                // old URL and name.
                _currentSite = new FavoriteSite();
            }
        }

        [EventSubscription("CEFDocumentCompleted", ThreadOption.UserInterface)]
        public void OnDocumentCompleted(object sender, EventArgs<CEFWebBrowser> e)
        {
            if (e.Data != null)
            {
                _currentSite.URL = e.Data.Url.ToString();
                _currentSite.Name = "";
                // Works like the WebBrowser handler but reads the title from the CEF browser's
                // Document_Title.
                if (e.Data.Document_Title != null)
                {
                    _currentSite.Name = e.Data.Document_Title;
                }
            }
            else
            {
                _currentSite = new FavoriteSite();
            }
        }


        [EventSubscription("SearchProviderForceChanged", ThreadOption.UserInterface)]
        public void OnSearchProviderForceChanged(object sender, EventArgs<int> e)
        {
            // Null event args are ignored rather than failing on e.Data.
            if (e == null)
            {
                return;
            }
            View.SelectProviderWithID(e.Data);
        }
    }
}
