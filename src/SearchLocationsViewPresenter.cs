/*
 * Connects the research pane's search view to the rest of the work item through event broker
 * topics. Incoming topics for provider lists, hints, settings, connectivity, focus and favorites
 * are passed to the view on the UI thread. The view calls SetProvider and SelectFavorite, which
 * publish provider and favorite changes. The presenter stores the current provider, the last
 * chosen favorite address and the address and title of the last page a browser finished loading,
 * and exposes them through GetProvider, FavoriteUrl and CurrentSite.
 */
using System;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient;
using Microsoft.Practices.SmartClient.Library;
using FTM.Shared;
using FTM.Shared.Interfaces;
using TaldaTor.Shared.Interfaces;
using FTM.Research.BusinessEntities;
using FTM.Research.Constants;
using System.Windows.Forms;
using FTM.UI.Common;
using FTM.Connectivity;


namespace FTM.Research
{
    public class SearchLocationsViewPresenter : Presenter<ISearchLocationsView>
    {
        /// <summary>
        /// Raised only when a provider passed to OnSearchProviderChanged differs from the stored
        /// one; the event data is the new provider.
        /// </summary>
        [EventPublication(EventTopicNames.SearchProviderChanged, PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<SearchProvider>> SearchProviderChanged;

        /// <summary>
        /// This presenter publishes this topic after every provider change request and also
        /// subscribes to it in OnProductRegistered.
        /// </summary>
        [EventPublication(EventTopicNames.ProductRegistered, PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<bool>> ProductRegistered;

        [EventSubscription(EventTopicNames.SearchProvidersUpdated, ThreadOption.UserInterface)]
        public void OnSearchProvidersUpdated(Object sender, EventArgs<SearchProvider[]> eventArgs)
        {
            View.UpdateProviders(eventArgs.Data);
        }

        internal void SetProvider( SearchProvider provider)
        {
            OnSearchProviderChanged(provider);
        }       

        internal SearchProvider GetProvider()
        {
            return _provider;
        }       

        /// <summary>
        /// Holds the address last passed to SelectFavorite; it is null until a favorite is chosen.
        /// </summary>
        string _favoriteUrl;       

        internal string FavoriteUrl { get { return _favoriteUrl; } }
               

        [EventSubscription(EventTopicNames.ProductRegistered, ThreadOption.UserInterface)]
        public void OnProductRegistered(object sender, EventArgs<bool> e)
        {
            // The presenter's own ProductRegistered publication arrives with this presenter as
            // sender and is ignored here, so OnSearchProviderChanged does not re-enter itself.
            // Only a true value from another publisher resends the stored provider.
            if ( !this.Equals(sender) && e.Data )
            {
                // The stored provider equals itself, so no SearchProviderChanged is raised here;
                // only ProductRegistered is published again.
                OnSearchProviderChanged(_provider);
            }
        }

        protected virtual void OnSearchProviderChanged(SearchProvider provider)
        {
            if (SearchProviderChanged != null)
            {
                // Object.Equals treats two nulls as equal, so clearing an already empty provider
                // raises nothing. The stored provider changes only here, and only while
                // SearchProviderChanged has subscribers.
                if (!Object.Equals(provider, this._provider))
                {
                    this._provider = provider;
                    SearchProviderChanged(this, new EventArgs<SearchProvider>(provider));
                }
            }
            // Published with true whether or not the provider changed.
            ProductRegistered(this, new EventArgs<bool>(true));

        }

        [EventPublication(EventTopicNames.FavoriteSelected, PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<string>> FavoriteSelected;

        internal void SelectFavorite(string url)
        {
            // Stored before publishing so FavoriteSelected handlers that read FavoriteUrl see the
            // new address.
            _favoriteUrl = url;
            OnFavoriteSelected(url);
        }

        protected virtual void OnFavoriteSelected(string url)
        {
            if (FavoriteSelected != null)
            {
                FavoriteSelected(this, new EventArgs<string>(url));
            }
        }

        [EventSubscription(EventTopicNames.ProgramSettingsChanged, ThreadOption.UserInterface)]
        public void OnProgramSettingsChanged(object sender, EventArgs<FTM.UI.Common.ProgramSettingsInfoChanged.SettingsChanged> e)
        {
            View.PreferencesChanged(e.Data);
        }


        [EventSubscription(ConnectivityEvents.ConnectivityChanged, ThreadOption.UserInterface)]
        public void OnConnectivityChanged(Object sender, ConnectionStateChangedEventArgs e)
        {
            View.ConnectionState = e.CurrentState;
        }

        [EventSubscription(EventTopicNames.FocusResearchLeftView, ThreadOption.UserInterface)]
        public void OnFocusResearchLeftView(object sender, EventArgs eventArgs)
        {
            View.ReceiveFocus();
        }
        [EventSubscription(EventTopicNames.HintSelected, ThreadOption.UserInterface)]
        public void OnViewHint(object sender, EventArgs<PersonID> e)
        {
            // Selects provider ID 1 whatever person the hint carries.
            View.SelectProviderWithID(1);
        }

        [EventSubscription(EventTopicNames.FamilySearchHintSelected, ThreadOption.UserInterface)]
        public void OnViewFamilySearchHint(object sender, EventArgs<PersonID> e)
        {
            // Works like OnViewHint but selects provider ID 6.
            View.SelectProviderWithID(6);
        }

        [EventSubscription(EventTopicNames.FindmypastHintSelected, ThreadOption.UserInterface)]
        public void OnViewFindmypastHint(object sender, EventArgs<PersonID> e)
        {
        }

        [EventSubscription(EventTopicNames.UpdateFavoriteList, ThreadOption.UserInterface)]
        public void OnUpdateFavoriteList(object sender, EventArgs e)
        {
            View.UpdateFavorites();
        }

        [EventSubscription(EventTopicNames.SearchProviderSync, ThreadOption.UserInterface)]
        public void OnSearchProviderSync(object sender, EventArgs<int> e)
        {
            
           View.SelectProviderWithID(e.Data);
        }

        /// <summary>
        /// Both OnDocumentCompleted overloads update this field, so it holds the address and title
        /// of the last page either browser loaded.
        /// </summary>
        FavoriteSite _currentSite;

        public FavoriteSite CurrentSite
        {
            get
            {
                return _currentSite;
            }
        }

        [EventSubscription(EventTopicNames.DocumentCompleted, ThreadOption.UserInterface)]
        public void OnDocumentCompleted(object sender, EventArgs<WebBrowser> e)
        {
            if (e.Data != null)
            {
                _currentSite.URL = e.Data.Url.ToString();
                // The name is cleared first so a page without a document does not keep the
                // previous page's title.
                _currentSite.Name = "";
                if (e.Data.Document != null)
                {
                    _currentSite.Name = e.Data.Document.Title;
                }
            }
            else
            {
                // A null browser resets the stored site to a new, empty FavoriteSite.
                _currentSite = new FavoriteSite();
            }
        }


        [EventSubscription(EventTopicNames.WV2DocumentCompleted, ThreadOption.UserInterface)]
        public void OnDocumentCompleted(object sender, EventArgs<IWebView2Browser> e)
        {
            if (e.Data != null)
            {
                // Follows the same steps as the WebBrowser overload, but the title comes from
                // GetDocumentTitle, and a null title leaves the name empty.
                _currentSite.URL = e.Data.Url.ToString();
                _currentSite.Name = "";
                var docTitle = e.Data?.GetDocumentTitle(); 
                if (docTitle!=null)
                {
                    _currentSite.Name = docTitle;
                }
            }
            else
            {
                _currentSite = new FavoriteSite();
            }
        }

        [EventSubscription(EventTopicNames.SearchProviderForceChanged, ThreadOption.UserInterface)]
        public void OnSearchProviderForceChanged(object sender, EventArgs<int> e)
        {
            // A null argument returns early instead of reaching e.Data.
            if (e == null) return;
            View.SelectProviderWithID(e.Data);
        }

        /// <summary>
        /// Details of the SearchProvider
        /// </summary>
        private SearchProvider _provider;
    }
}
