/*
 * Drives the research panel's bottom area, which shows the current search record in notes, media
 * and facts subviews and keeps the merge, page archive, web clipping and ignore commands in step
 * with that record. OnViewSet runs Initialize, which builds a blank record, creates the three
 * subviews on the same record and binds the right toolstrip buttons to commands. Event broker
 * topics then replace the record and match (provider change, record fetched, person selected),
 * publish and apply the match status, and track the page being browsed. Shared fields such as
 * _record, _match, _recordStatus, _mediaCountChanging and the provider flags all feed
 * UpdateCommandStatus, which each handler calls to recompute every command's state. Merging runs a
 * modal wizard and then marks the hint accepted, either through the Ancestry hint service or in
 * the local FamilySearch hint tables.
 */
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;
using Microsoft.Practices.SmartClient.Library;
using Sync.ATM3.Model;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Common.Utilities;
using FTM.Research.BusinessEntities;
using System.Threading;
using FTM.Connectivity;
using WebServiceProxies;
using WebServiceProxies.FamilySearch;
using FTM.Data;
using FTM.Data.NextDB;
using FTM.Data.NextDB.Objects;
using FTM.Media;
using FTM.Services.Research;
using FTM.Shared;
using FTM.Shared.Services;
using FTM.Shared.Utils;
using FTM.UI.Common;
using FTM.UI.Common.CEF;
using System.Windows.Forms;
using InLib;
using Match = FTM.Research.BusinessEntities.Match;

namespace FTM.Research
{
    class ResearchBottomViewPresenter : Presenter<IResearchBottomView>
    {
        #region Member Variables

        /// <summary>
        /// Provider id written into the person-external rows in the FamilySearch branch of
        /// MergeFacts. It is a different value from SearchProviders.FamilySearch, which is what
        /// detects the provider.
        /// </summary>
        private const int FamilySearchExternalProvider = 4;
        /// <summary>
        /// Middle segment of the Ancestry hint key built as ExternalID:1030:TreeId. For example,
        /// ExternalID 55 and TreeId 9 give "55:1030:9".
        /// </summary>
        private const string ReferenceNumberFieldId = "1030";

        /// <summary>
        /// Starts true, so until a SearchProviderChanged event arrives the panel acts as for
        /// Ancestry: page archive is disabled and the ignore commands depend on FTMSecurity login.
        /// </summary>
        private bool _isAncestryProvider = true;
        private bool _isFamilySearchProvider;
        /// <summary>
        /// Set only by HandleSearchProviderChanged. While it is null, hint lookups in
        /// HandlePersonSelected and OnGlobalRefresh are skipped and MergeFacts passes provider id 0
        /// to the wizard.
        /// </summary>
        private SearchProvider _searchProvider;
        private IDataService _dbManager;
        private IPerson _person;
        private INote _note;
        private IFact _fact;
        /// <summary>
        /// Record moniker passed to the hint lookup. It is cleared when a fetch starts or the
        /// provider changes, and set from the first citation's PID in HandleRecordFetched.
        /// </summary>
        private string _moniker;
        /// <summary>
        /// The one record shown by all three subviews. Whenever it is replaced by a blank record,
        /// each subview is handed the new instance so they keep showing the same data.
        /// </summary>
        private Record _record;
        /// <summary>
        /// Hint match for the current record. When it is null, the ignore command is disabled,
        /// OnToggleIgnoreRecord does nothing and MergeFacts skips the hint update.
        /// </summary>
        private Match _match;
        /// <summary>
        /// Last status published for the current match. OnToggleIgnoreRecord flips it between
        /// Ignore and New, and HandleRecordStatusFetched sets the ignore checkbox from it.
        /// </summary>
        private Match.MatchStatus _recordStatus = Match.MatchStatus.Unknown;
        /// <summary>
        /// IDs of people whose hints were already requested, so repeated PersonSelected events for
        /// the same person send no new request. An ID is dropped again when the last sync is newer
        /// than that person's database update date.
        /// </summary>
        private readonly List<int> _peopleHaveVeldaniaHints = new List<int>();
        private string _providerName;
        /// <summary>
        /// True while the browser shows a file: URL. Such pages keep ViewPageArchive disabled.
        /// </summary>
        private bool _currentPageIsLocal;
        /// <summary>
        /// Last enabled flag passed to UpdateCommandStatus. The document-completed handlers reuse
        /// it to recompute the commands without turning them on or off.
        /// </summary>
        private bool _commandsEnabled;

        private ResearchNotesView _notesView;
        private ResearchMediaView _mediaView;
        private ResearchFactsView _factsView;

        /// <summary>
        /// Captured in the constructor, so the presenter must be created on the UI thread for the
        /// posted hint-status updates to land there. When it is null, those posted updates are
        /// skipped entirely.
        /// </summary>
        private SynchronizationContext _uiThread;

        private ISearchService _searchService;

        #endregion

        #region Construction

        public ResearchBottomViewPresenter(
            [ServiceDependency]IDataService dataManager,
            [ServiceDependency]ISearchService searchService)
        {
            _dbManager = dataManager;
            _searchService = searchService;
            _uiThread = SynchronizationContext.Current;
        }

        #endregion

        #region Public Properties

        public IPerson Person { get { return _person; } }
        public INote Note { get { return _note; } }
        public IFact Fact { get { return _fact; } }

        public ResearchNotesView NotesView { get { return _notesView; } }
        public ResearchMediaView MediaView { get { return _mediaView; } }
        public ResearchFactsView FactsView { get { return _factsView; } }

        /// <summary>
        /// Most-recently-used people list kept in the root work item's state. The as cast yields
        /// null when the entry is missing or of another type.
        /// </summary>
        public List<IPerson> PersonMru
        {
            get { return WorkItem.RootWorkItem.State["PersonMru"] as List<IPerson>; }
        }

        #endregion

        #region View Management

        /// <summary>
        /// Needs View to be set, because it reads the right toolstrip's items by name. Each subview
        /// is created only once, even if this method runs again.
        /// </summary>
        private void Initialize()
        {
            _record = CreateBlankRecord();

            // Binds the buttons as Click invokers. Status changes made later by
            // UpdateCommandStatus then enable or disable the buttons, and clicks reach the
            // CommandHandler methods below.
            WorkItem.Commands["WebMerge"].AddInvoker((ToolStripItem)View.RightToolStrip.Items["toolStripBtnMerge"], "Click");
            WorkItem.Commands["ViewPageArchive"].AddInvoker((ToolStripItem)base.View.RightToolStrip.Items["toolStripBtnPageArchive"], "Click");
            WorkItem.Commands["ToggleScreenScrape"].AddInvoker((ToolStripItem)base.View.RightToolStrip.Items["toolStripBtnScreenScrape"], "Click");
            WorkItem.Commands["ToggleIgnoreRecord"].AddInvoker((ToolStripItem)base.View.RightToolStrip.Items["toolStripBtnIgnore"], "Click");

            WorkItem.Commands["ToggleScreenScrape"].Status = _dbManager.IsReadOnly ? Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled : Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            // The state entry must exist before OnToggleScreenScrape and
            // HandleProgramSettingsChanged unbox it as a bool. Clipping always starts off.
            WorkItem.State["ScreenScrapeEnabled"] = false;

            if (_notesView == null && WorkItem != null)
            {
                _notesView = WorkItem.Items.AddNew<ResearchNotesView>();
                // CreateControl builds the control before it is shown, so assigning Record and
                // later calls such as LoadRecord work on a created control.
                _notesView.CreateControl();
                _notesView.Record = _record;
            }

            if (_mediaView == null && WorkItem != null)
            {
                _mediaView = WorkItem.Items.AddNew<ResearchMediaView>();
                _mediaView.CreateControl();
                _mediaView.Record = _record;
            }

            if (_factsView == null && WorkItem != null)
            {
                _factsView = WorkItem.Items.AddNew<ResearchFactsView>();
                _factsView.CreateControl();
                _factsView.Record = _record;
            }

            // Get with true requires the connection manager to be registered. Commands start
            // enabled only when the connection is online.
            var connectionManager = WorkItem.Services.Get<IConnectionManager>(true);
            UpdateCommandStatus(connectionManager.ConnectionState == ConnectionState.Online);

            View.DisplayFactsView();
        }

        protected override void OnViewSet()
        {
            // The selected person is read from root state before Initialize, so _person reflects
            // the current selection from the start.
            _person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
            Initialize();
        }

        [EventSubscription(Topics.FetchingRecord, ThreadOption.UserInterface)]
        public void HandleFetchingRecord(object sender, EventArgs e)
        {
            // A new fetch unchecks ignore and clipping and disables every command.
            // HandleRecordFetched or HandleRecordStatusFetched turns them back on once the record
            // or its status arrives.
            ToggleIgnore(false);
            ToggleScrape(false);

            _recordStatus = Match.MatchStatus.Unknown;

            UpdateCommandStatus(enabled: false);
            _moniker = null;

            View.DisplayFactsView();
        }

        [EventSubscription(Topics.FavoriteSelected, ThreadOption.UserInterface)]
        public void HandleFavoriteSelected(object sender, EventArgs<string> e)
        {
            // Reloads the facts subview and empties its notes. The shared _record is not replaced
            // here.
            FactsView.LoadRecord();
            NotesView.ClearNotes();
        }

        [EventSubscription(Topics.SearchProviderChanged, ThreadOption.UserInterface)]
        public void HandleSearchProviderChanged(object sender, EventArgs<SearchProvider> e)
        {
            _searchProvider = e.Data;
            _moniker = null;
            // Only an AncestrySearchProvider instance counts as Ancestry. FamilySearch is
            // recognised by provider ID instead.
            if ((_searchProvider != null) && (_searchProvider is AncestrySearchProvider))
            {
                _isAncestryProvider = true;
            }
            else
            {
                _isAncestryProvider = false;
            }
            _isFamilySearchProvider = (_searchProvider != null) && (_searchProvider.ID == (int)SearchProviders.FamilySearch);
            
            // A provider change resets all subviews to one fresh blank record and unchecks ignore.
            // Clipping turns on only for providers other than Ancestry and FamilySearch; switching
            // to a generic web provider enables it unless the database is read-only.
            _record = CreateBlankRecord();
            FactsView.Record = _record;
            NotesView.Record = _record;
            MediaView.Record = _record;

            ToggleIgnore(false);
            
            UpdateCommandStatus(enabled: true);
            ToggleScrape(!_isAncestryProvider && !_isFamilySearchProvider);
            
            // Recomputes command status again after ToggleScrape may have swapped in another blank
            // record.
            OnMergeItemAddedRemoved(this, new EventArgs());
        }

        [EventPublication(Topics.GlobalRefresh, PublicationScope.Global)]
        public event EventHandler GlobalRefresh;

        [EventPublication(Topics.RecordStatusFetched, PublicationScope.WorkItem)]
        public event EventHandler<EventArgs<int>> RecordStatusFetched;

        #endregion

        #region Page Events

        [EventSubscription(Topics.MergeItemAdded, ThreadOption.UserInterface)]
        public void HandleMergeItemAdded(object sender, EventArgs e)
        {
            // While a media count change is pending, merge-item notifications are ignored. The
            // exception is one from ResearchMediaViewPresenter, which clears the flag and lets the
            // update through.
            if (_mediaCountChanging && sender is ResearchMediaViewPresenter)
            {
                _mediaCountChanging = false;
            }
            if (!_mediaCountChanging)
            {
                OnMergeItemAddedRemoved(sender, e);
            }
        }

        [EventSubscription(Topics.MergeItemRemoved, ThreadOption.UserInterface)]
        public void HandleMergeItemRemoved(object sender, EventArgs e)
        {
            // Unlike the added handler, a removal always recomputes command status. It clears the
            // pending media flag first when the media presenter is the sender.
            if (_mediaCountChanging && sender is ResearchMediaViewPresenter)
            {
                _mediaCountChanging = false;
            }
            OnMergeItemAddedRemoved(sender, e);
        }

        /// <summary>
        /// Set by MediaCountChanging and cleared only by merge-item events from
        /// ResearchMediaViewPresenter. While it is set, WebMerge stays disabled and the media
        /// loading indicator stays visible.
        /// </summary>
        bool _mediaCountChanging;
        [EventSubscription(Topics.MediaCountChanging, ThreadOption.UserInterface)]
        public void HandleMediaCountChanging(object sender, EventArgs e)
        {
            _mediaCountChanging = true;
            View.ShowMediaLoading(true);
            WorkItem.Commands["WebMerge"].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled;
        }
        
        /// <summary>
        /// Also handles the PrivatizeFile command. Either way it re-enables the commands, and each
        /// status is recomputed from the current state.
        /// </summary>
        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("PrivatizeFile")]
        public void OnMergeItemAddedRemoved(object sender, EventArgs e)
        {
            UpdateCommandStatus(enabled: true);
        }

        [EventSubscription(Topics.PageArchiveCompleted, ThreadOption.UserInterface)]
        public void HandlePageArchiveCompleted(object sender, EventArgs e)
        {
            UpdateCommandStatus(enabled: true);
        }

        /// <summary>
        /// True when the wizard would have something to merge. That means any focus-person fact
        /// that is not DescendantCircuit, not blank and not the unknown-name text; any non-blank
        /// clan fact; any media; or any focus-person note. Clan facts are checked only when a focus
        /// person exists.
        /// </summary>
        private bool HaveItemsToMerge
        {
            get
            {
                if (_record != null && _record.FocusPerson != null)
                {
                    // Facts
                    foreach (IFact fact in _record.FocusPerson.Facts.GetAll())
                    {
                        // For example, a focus person holding only a DescendantCircuit fact and a
                        // name equal to PersonNameUnknown yields nothing here, so the clan facts
                        // decide.
                        if (fact.Type.ID != FactTypeID.DescendantCircuit
                            && !String.IsNullOrEmpty(fact.ToString())
                            && fact.ToString() != GlobalStrings.PersonNameUnknown)
                            return true;
                    }

                    // If all facts are description circuit comment (48)
                    // check for parents
                    foreach (Clan currentClan in _record.Clans)
                    {
                        // Facts
                        foreach (IFact fact in currentClan.Facts.GetAll())
                        {
                            if (!String.IsNullOrEmpty(fact.ToString()))
                                return true;
                        }
                    }
                }

                // Media
                if (GetMedia().Count > 0)
                    return true;

                // Notes
                if (_record.FocusPerson != null && (_record.FocusPerson as INoteContainer).Notes.Count > 0)
                    return true;

                return false;
            }
        }

        [EventSubscription(Topics.DocumentCompleted, ThreadOption.UserInterface)]
        public void OnDocumentCompleted(object sender, EventArgs<WebBrowser> e)
        {
            // Reacts only when SearchViewPresenter publishes the event. It stores the provider
            // name for the URL and whether the page is local, then re-applies the commands with
            // the previous enabled flag so only page-dependent states change.
            SearchViewPresenter searchViewPresenter = sender as SearchViewPresenter;
            if (searchViewPresenter != null)
            {
                _providerName = searchViewPresenter.GetProviderNameByURIorNull(e.Data.Url.AbsoluteUri);
                _currentPageIsLocal = e.Data.Url.AbsoluteUri.StartsWith("file:");
                UpdateCommandStatus(enabled: _commandsEnabled);
            }
        }

        [EventSubscription(Topics.CEFDocumentCompleted, ThreadOption.UserInterface)]
        public void OnDocumentCompleted(object sender, EventArgs<CEFWebBrowser> e)
        {
            SearchViewPresenter searchViewPresenter = sender as SearchViewPresenter;
            if (searchViewPresenter != null)
            {
                _providerName = searchViewPresenter.GetProviderNameByURIorNull(e.Data.Url.AbsoluteUri);
                _currentPageIsLocal = e.Data.Url.AbsoluteUri.StartsWith("file:");
                UpdateCommandStatus(enabled: _commandsEnabled);
            }
        }

        /// <summary>
        /// Builds an empty SearchRecord keyed by a new blank person, with that person attached to
        /// its people. It is used wherever the panel is reset.
        /// </summary>
        private Record CreateBlankRecord()
        {
            IPerson person = new Person(new PersonData());
            new Clan().AddMember(new ClanMember("I", person.ID));
            SearchRecord r = new SearchRecord(person.ID);
            r.People.Attach(person);

            return r;
        }

        [EventPublication(Topics.PersonSelected, PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson,bool>>> PersonSelected;

        [EventSubscription(Topics.PersonSelected, ThreadOption.UserInterface)]
        public void HandlePersonSelected(object sender, EventArgs<Tuple<IPerson,bool>> e)
        {
            // The person is looked up again from the database by ID, so the held instance is the
            // stored one rather than the event's object.
            int personID = (int)e.Data.Item1.ID;

            IPerson person = _dbManager.People.Get(personID);

            if (person != null)
            {
                _dbManager.SetCurrentPerson(person.ID);
            }

            if (person != null)
            {
                // Hints are requested only when the person differs from the held one, or when
                // Item2 is true to force a refresh. The lookup also stops early when there is no
                // sync state or the person is not an FtmPerson.
                if (_person == null || !_person.Equals(person) || e.Data.Item2 == true)
                {
                    _person = person;


                    var syncService = WorkItem.Services.Get<ISyncService>();
                    var precursor = syncService?.GetCurrentState();
                    var dbPerson = (_person as FtmPerson)?.Record;
                    if (precursor == null || dbPerson == null) return;

                    // A sync newer than the person's last database update invalidates the "already
                    // requested" marker, so the hints are fetched again below.
                    if (precursor.LastSync > dbPerson.UpdateDate)
                    {
                        _peopleHaveVeldaniaHints.Remove((int)_person.ID);
                    }
                    if ((_searchProvider != null) && (!_peopleHaveVeldaniaHints.Contains((int)person.ID)))
                    {
                        _peopleHaveVeldaniaHints.Add((int)person.ID);

                        // The external ID must be set on the person before the lookup, which
                        // receives that person.
                        person.ExternalID = WorkItem.GetPersonAmtId(person);

                        // Publishes -1 as an interim status before the lookup answers.
                        // HandleRecordStatusFetched casts it to MatchStatus, sets the ignore check
                        // from it and re-enables the commands.
                        OnRecordStatusFetched(-1);
                        // The callback calls HandleRecordFetched directly rather than through the
                        // broker. It pairs whatever _record holds when it runs with the returned
                        // match; a result that is not a Match becomes null.
                        _searchService.AncestryHintService.GetHintsMatchForRecord(_moniker, person, (success, match) =>
                        {
                            var result = new EventArgs<Tuple<Record, Match>>(new Tuple<Record, Match>(_record, match as Match));
                            HandleRecordFetched(this, result);
                        });
                    }
                }
            }
        }

        #endregion

        #region Person notes

        [EventSubscription("PersonNoteSelected", ThreadOption.UserInterface)]
        public void HandlePersonNoteSelected(object sender, EventArgs<INote> e)
        {
            if (e.Data != null)
            {
                // Switches to the notes subview only for a non-null note that differs from the one
                // already held.
                if (_note == null || !_note.Equals(e.Data))
                {
                    _note = e.Data;
                    View.DisplayNotesView();
                }
            }
        }

        [EventPublication(Topics.PersonNotesAdded, PublicationScope.Global)]
        public event EventHandler<EventArgs<INote>> PersonNoteAdded;

        public void OnPersonNoteAdded(INote note)
        {
            // Publishes only for a non-null note and only when something is subscribed.
            if (note != null && PersonNoteAdded != null)
            {
                PersonNoteAdded(this, new EventArgs<INote>(note));
            }
        }

        [EventPublication(Topics.PersonNotesChanged, PublicationScope.Global)]
        public event EventHandler<EventArgs<INote>> PersonNoteChanged;

        public void OnPersonNoteChanged(INote note)
        {
            if (note != null && PersonNoteChanged != null)
            {
                PersonNoteChanged(this, new EventArgs<INote>(note));
            }
        }
        #endregion

        #region Scrape

        [EventPublication(Topics.ImageScrapeEnabled, PublicationScope.Global)]
        public event EventHandler<EventArgs<bool>> ImageScrapeEnabled;

        [EventPublication(Topics.TextScrapeEnabled, PublicationScope.Global)]
        public event EventHandler<EventArgs<bool>> TextScrapeEnabled;

        [EventPublication(Topics.PersonHintDirty, PublicationScope.Global)]
        public event EventHandler<EventArgs<PersonID>> HintDirty;

        [EventSubscription(Topics.GlobalRefresh, ThreadOption.UserInterface)]
        public void OnGlobalRefresh(object sender, EventArgs e)
        {
            // Expects SelectedPerson to be set in root state, because its ID is read without a
            // null check. Also handles the GlobalRefresh this presenter publishes after a merge.
            int personID = ((IPerson)WorkItem.RootWorkItem.State["SelectedPerson"]).ID;

            IPerson person = _dbManager.People.Get(personID);

            if (person != null)
            {
                // Unlike HandlePersonSelected, this path does not consult the requested-people
                // list or the sync state and does not change the current person. It re-requests
                // hints whenever the person changed and a provider is set.
                if (_person == null || !_person.Equals(person))
                {
                    _person = person;

                    if (_searchProvider != null)
                    {
                        person.ExternalID = WorkItem.GetPersonAmtId(person);

                        OnRecordStatusFetched(-1);
                        _searchService.AncestryHintService.GetHintsMatchForRecord(_moniker, _person, (success, match) =>
                        {
                            var result = new EventArgs<Tuple<Record, Match>>(new Tuple<Record, Match>(_record, match as Match));
                            HandleRecordFetched(this, result);
                        });
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        [EventSubscription(Topics.ProgramSettingsChanged, ThreadOption.UserInterface)]
        public void HandleProgramSettingsChanged(object sender, EventArgs<ProgramSettingsInfoChanged.SettingsChanged> e)
        {
            // WebSearchSettingsChanged is tested as a bit flag. When it is set, commands are
            // re-enabled and clipping is re-applied from the stored state, turned off on read-only
            // databases. The view receives every settings change.
            if ((e.Data & ProgramSettingsInfoChanged.SettingsChanged.WebSearchSettingsChanged) > 0)
            {
                UpdateCommandStatus(enabled: true);
                ToggleScrape((bool)WorkItem.State["ScreenScrapeEnabled"] && !_dbManager.IsReadOnly);
            }
            View.PreferencesChanged(e.Data);
        }

        [EventSubscription(Topics.RecordFetched, ThreadOption.UserInterface)]
        public void HandleRecordFetched(object sender, EventArgs<Tuple<Record, Match>> e)
        {
            _record = e.Data.Item1;
            _match = e.Data.Item2;

            // A record with media but no focus person opens the media subview so its content is
            // visible.
            if (_record.FocusPerson == null && _record.Media.Count > 0)
            {
                View.DisplayMediaView();
            }

            ICitation citation = _record.Citations.GetAll().FirstOrDefault();

            // Only the first citation is used. With a valid PID, its text becomes the moniker and
            // the match status is published (-1 without a match). The status handler then
            // re-enables the commands, so the direct update below is skipped.
            if (citation != null)
            {
                if (citation.PID.IsValid)
                {
                    _moniker = citation.PID.ToString();
                    OnRecordStatusFetched((_match != null) ? (int)_match.Status : -1);
                    return;
                }
            }

            UpdateCommandStatus(enabled: true);
        }

        protected void OnRecordStatusFetched(int status)
        {
            if (RecordStatusFetched != null)
            {
                // Published at work-item scope and handled by HandleRecordStatusFetched.
                RecordStatusFetched(this, new EventArgs<int>(status));
            }
        }

        [EventSubscription(Topics.RecordStatusFetched, ThreadOption.UserInterface)]
        public void HandleRecordStatusFetched(object sender, EventArgs<int> e)
        {
            // The published int is cast straight to MatchStatus, including -1 from the interim and
            // no-match cases.
            _recordStatus = (Match.MatchStatus)e.Data;
            ToggleIgnore(_recordStatus == Match.MatchStatus.Ignore);
            UpdateCommandStatus(enabled: true);
        }

        [EventSubscription(Topics.ConnectivityChanged, ThreadOption.UserInterface)]
        public void HandleConnectivityChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Commands are enabled only while online. Going offline disables them all, and
            // ToggleIgnoreRecord and ViewIgnoredRecords go off too because they require enabled.
            UpdateCommandStatus(e.CurrentState == ConnectionState.Online);
        }

        private void ToggleIgnore(bool on)
        {
            UpdateIgnoreUI(on);
        }

        private void UpdateIgnoreUI(bool on)
        {
            // Every menu item or button bound to the command gets the same check state, so toolbar
            // and menu stay in agreement.
            foreach (ToolStripItemCommandAdapter binder in WorkItem.Commands["ToggleIgnoreRecord"].FindAdapters<ToolStripItemCommandAdapter>())
            {
                foreach (object invoker in binder.Invokers.Keys)
                {
                    if (invoker is ToolStripMenuItem)
                        ((ToolStripMenuItem)invoker).Checked = on;

                    if (invoker is ToolStripButton)
                        ((ToolStripButton)invoker).Checked = on;
                }
            }
        }

        private void ToggleScrape(bool enabled)
        {
            // A read-only database forces clipping off, whatever the caller asked for.
            if (_dbManager.IsReadOnly)
                enabled = false;

            // The state is stored first, so the next OnToggleScreenScrape flips from this value.
            WorkItem.State["ScreenScrapeEnabled"] = enabled;
            // Only the active subview's mode is published. Media turns image clipping on and text
            // off; Notes and Facts turn text on and image off; any other value publishes nothing.
            switch (View.ActiveBottomView)
            {
                case ActiveBottomView.Media:
                    EnableMediaScrape(enabled);
                    break;
                case ActiveBottomView.Notes:
                case ActiveBottomView.Facts:
                    EnableTextScrape(enabled);
                    break;
            }
            UpdateScrapeUI(enabled);

            // Turning clipping on with no focus person gives all three subviews a fresh blank
            // record, reloads facts and recomputes commands.
            if (enabled && _record.FocusPerson == null)
            {
                _record = CreateBlankRecord();
                _notesView.Record = _record;
                _factsView.Record = _record;
                _factsView.LoadRecord();
                _mediaView.Record = _record;

                OnMergeItemAddedRemoved(this, EventArgs.Empty);
            }
        }

        internal void TabPressed()
        {
            // Published with null event arguments.
            ResearchDetailsBottomPanelTabPressed?.Invoke(this, null);
        }

        [EventPublication(Topics.ResearchDetailsBottomPanelTabPressed, PublicationScope.Global)]
        public event EventHandler<EventArgs> ResearchDetailsBottomPanelTabPressed;

        [EventPublication(Topics.HintMerged, PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> ResearchDetailsMerged;

        internal bool MergeFacts()
        {
            // The wizard is added to the work item and is always removed and disposed before
            // returning, whether or not the user confirms.
            WebMergeWizard mw = this.WorkItem.Items.AddNew<WebMergeWizard>();

            if (_record != null && _record.FocusPerson != null)
            {
                //if no facts, then set merge facts to false
                int testCount = 0;
                // Counts facts with the same filter as HaveItemsToMerge, and falls back to the
                // clan facts only when the focus person has none.
                foreach (IFact fact in _record.FocusPerson.Facts.GetAll())
                {
                    if (fact.Type.ID != FactTypeID.DescendantCircuit
                        && !String.IsNullOrEmpty(fact.ToString())
                        && fact.ToString() != GlobalStrings.PersonNameUnknown)
                        testCount += 1;
                }

                //Support for parents
                if (testCount <= 0)
                {
                    foreach (Clan currentClan in _record.Clans)
                    {
                        foreach (IFact fact in currentClan.Facts.GetAll())
                        {
                            if (!String.IsNullOrEmpty(fact.ToString()))
                                testCount += 1;
                        }
                    }

                }
                // MergeFacts is assigned true only when something counted. With a focus person but
                // no qualifying facts, it is not assigned here.
                if (testCount > 0)
                    mw.MergeFacts = true;
            }
            else
                mw.MergeFacts = false;

            mw.MergeRecordProviderID = (_searchProvider != null) ? _searchProvider.ID : 0;
            mw.MergeRecord = _record;
            mw.MergeMedia = GetMedia().Count > 0;
            // The notes flag requires a focus person whose notes collection is not empty.
            mw.MergeNotes = _record.FocusPerson != null && ((INoteContainer)_record.FocusPerson).Notes.Count > 0;

            DialogResult result = DialogResult.None;

            using (new PublishBehavior(this, this.WorkItem))
            {
                result = mw.ShowDialog();
            }

            bool mergeSuccess = false;
            // The hint follow-up runs only on OK and only when a match exists. mergeSuccess
            // becomes true on any OK, whatever that follow-up does.
            if (result == DialogResult.OK)
            {
                if (_match != null)
                {
                    var searchService = base.WorkItem.Services.Get<ISearchService>(true);

                    var adaptableResearchService = searchService;
                    var selectedPerson = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
                    // With no selection in root state, the database's current person is used.
                    selectedPerson = selectedPerson != null ?
                        _dbManager.People.Get(selectedPerson.ID) :
                        _dbManager.People.Get(_dbManager.CurrentPerson);

                    selectedPerson.ExternalID = WorkItem.GetPersonAmtId(selectedPerson);

                    if (_isAncestryProvider)
                    {
                        var syncService = WorkItem.Services.Get<ISyncService>(true);
                        var precursor = syncService.GetCurrentState();

                        if (precursor != null)
                        {
                            // Same key format as in ToggleIgnoreRecordAncestry, for example
                            // "55:1030:9".
                            string hintKey =
                                string.Format("{0}:{1}:{2}",
                                    selectedPerson.ExternalID.ToString(),
                                    ReferenceNumberFieldId,
                                    precursor.TreeId.ToString());

                            // Asynchronous. Only on success does each person the wizard changed
                            // get a hint reset and a HintDirty event, and then
                            // ResearchDetailsMerged is raised.
                            adaptableResearchService.AncestryHintService.UpdateHintStatus(_match.Hid, hintKey, HintStatus.Accepted,
                                (success, resultValue) =>
                                {
                                    if (success)
                                    {
                                        if (mw != null && mw.Presenter != null && mw.Presenter.WebMergeManager != null && mw.Presenter.WebMergeManager.ChangedPeople != null)
                                        {
                                            foreach (IPerson person in mw.Presenter.WebMergeManager.ChangedPeople.Keys)
                                            {
                                                this.OnAncestryHintDirty(person);
                                            }
                                        }
                                        ResearchDetailsMerged?.Invoke(this, EventArgs.Empty);
                                    }
                                });
                        }
                    }
                    else if (_isFamilySearchProvider)
                    {
                        // Runs only when the data service is a live DataManager. It accepts the
                        // match, removes the external row found for provider 4 and creates one
                        // holding the match moniker with Allocated status; a person linked to an
                        // older moniker ends up linked to the new one.
                        DataManager dataManager = _dbManager as DataManager;
                        if (dataManager != null && !dataManager.IsDisposed)
                        {
                            dataManager.NextDB.DbFamilySearchHintManager.AcceptMatchForPerson(_match.Moniker, selectedPerson.ID);

                            int id = dataManager.NextDB.DbPersonExternalManager.FindPersonExternal(FamilySearchExternalProvider, selectedPerson.ID);
                            IDbPersonExternal ext = dataManager.NextDB.DbPersonExternalManager.Get(id);
                            if (ext != null)
                            {
                                dataManager.NextDB.DbPersonExternalManager.RemoveObject(ext);
                            }
                            dataManager.NextDB.DbPersonExternalManager.CreatePersonExternal((int)SearchProvider.SearchIDStatus.Allocated, selectedPerson.ID, FamilySearchExternalProvider, _match.Moniker);
                        }

                        // Unlike the Ancestry path, these notifications fire immediately, and they
                        // fire even when the database step above was skipped.
                        // ResearchDetailsMerged is raised only when the changed-people map is
                        // available.
                        if (mw != null && mw.Presenter != null && mw.Presenter.WebMergeManager != null && mw.Presenter.WebMergeManager.ChangedPeople != null)
                        {
                            foreach (IPerson person in mw.Presenter.WebMergeManager.ChangedPeople.Keys)
                            {
                                this.OnHintDirty(person);
                            }
                            ResearchDetailsMerged?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
                mergeSuccess = true;
            }

            // The wizard's presenter is removed first, then the wizard is disposed and removed
            // from the work item.
            WorkItem.Items.Remove(mw.Presenter);
            mw.Dispose();
            WorkItem.Items.Remove(mw);
            return mergeSuccess;
        }

        internal void SelectOtherPerson()
        {
            // Save active work item info
            WorkItem previousActiveWorkItem = ((WorkItemActivationService) WorkItem.Services.Get<IWorkItemActivationService>()).ActiveWorkItem;

            // The find-person dialog runs through a controlled work item, seeded with the current
            // person. Run returns after the dialog, and the controller then holds the chosen
            // person.
            ControlledWorkItem<FindPersonDialogController> wi = WorkItem.WorkItems.AddNew<ControlledWorkItem<FindPersonDialogController>>();
            wi.Controller.Person = _person;
            wi.Run();

            // Restore active work item since it changed when we opened a work item without a main view
            previousActiveWorkItem.Activate();
            SelectOtherPerson(wi.Controller.Person);
        }

        internal void SelectOtherPerson(IPerson person)
        {
            // Compares references. Choosing the same instance, or none, does nothing.
            if (person != null && person != _person)
            {
                _dbManager.SetCurrentPerson((int)person.ID);
                // Item2 false means HandlePersonSelected treats this as a normal change, not a
                // forced hint refresh.
                PersonSelected?.Invoke(this, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(person, false)));
            }
        }

        internal void SelectPersonFromMru(IPerson person)
        {
            // Makes the person current even when it is the one already held, because
            // SelectOtherPerson skips that case.
            _dbManager.SetCurrentPerson((int)person.ID);

            SelectOtherPerson(person);
        }

        internal void EditPerson()
        {
            WorkItem.Commands["EditPerson"].Execute();
        }

        internal void EnableMediaScrape(bool enable)
        {
            // Only one clipping mode is on at a time, and a read-only database keeps both off.
            ImageScrapeEnabled(this, new EventArgs<bool>(enable && !_dbManager.IsReadOnly));
            TextScrapeEnabled(this, new EventArgs<bool>(false));
        }

        internal void EnableTextScrape(bool enable)
        {
            TextScrapeEnabled(this, new EventArgs<bool>(enable && !_dbManager.IsReadOnly));
            ImageScrapeEnabled(this, new EventArgs<bool>(false));
        }

        [EventSubscription(Topics.FocusResearchBottomView, ThreadOption.UserInterface)]
        public void HandleFocusResearchBottomView(object sender, EventArgs eventArgs)
        {
            View.ReceiveFocus();
        }
        #endregion

        #region Cache stuff

        void OnAncestryHintDirty(IPerson p)
        {
            try
            {
                // Resets the cached hint for the person through the concrete SearchService and
                // then publishes HintDirty with the person's ID. Any exception, including a failed
                // cast, is caught and ignored. The Ancestry paths call this one, passing 1.
                var svc = (SearchService)_searchService;
                svc.ResetHint(1, p);
                HintDirty?.Invoke(this, new EventArgs<PersonID>(p.ID));
            }
            catch { }
        }

        void OnHintDirty(IPerson p)
        {
            try
            {
                // Same as OnAncestryHintDirty but passes 2. The FamilySearch paths use it.
                var svc = (SearchService)_searchService;
                svc.ResetHint(2, p);
                if (HintDirty != null)
                    HintDirty(this, new EventArgs<PersonID>(p.ID));
            }
            catch { }
        }
        #endregion

        #region Escape Commands
        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ViewPageArchive")]
        public void OnViewPageArchive(object sender, EventArgs e)
        {
            InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)TracerEvents.MenuClicks, "WebSearch.CreatePageArchive");
            try
            {
                // Archive and merge stay disabled while the page is captured. The finally block
                // re-enables both through UpdateCommandStatus even after a failure, which shows a
                // message box.
                WorkItem.Commands["ViewPageArchive"].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled;
                WorkItem.Commands["WebMerge"].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled;

                MediaView.GetPageArchive();
                View.DisplayMediaView();
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show(GlobalStrings.UnableToCreatePageArchiveMakeSureThisIsAValidHtmlPage,
                    GlobalStrings.ProductName);
            }
            finally
            {
                UpdateCommandStatus(enabled: true);
            }
        }

        private List<IMedia> GetMedia()
        {
            // Returns a new list, so callers only count it and never modify the record's media.
            if (_record.Media != null)
            {
                return new List<IMedia>(_record.Media.GetAll());
            }

            return new List<IMedia>();
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("WebMerge")]
        public void OnMerge(object sender, EventArgs e)
        {
            // Runs only after a confirmed merge. It publishes GlobalRefresh, which OnGlobalRefresh
            // here also handles, and for providers other than Ancestry and FamilySearch it resets
            // the panel to a blank record.
            if (MergeFacts())
            {
                InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)TracerEvents.MenuClicks, "WebSearch.Merge");
                GlobalRefresh?.Invoke(this, EventArgs.Empty);

                if ((!_isAncestryProvider) && (!_isFamilySearchProvider))
                {
                    _record = CreateBlankRecord();
                    _notesView.Record = _record;
                    _factsView.Record = _record;
                    _factsView.LoadRecord();
                    _mediaView.Record = _record;

                    OnMergeItemAddedRemoved(this, EventArgs.Empty);
                }
            }

        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ToggleIgnoreRecord")]
        public void OnToggleIgnoreRecord(object sender, EventArgs e)
        {
            if (_match == null) return;

            var person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
            // Uses the selected person reloaded from the database, or the database's current
            // person when nothing is selected.
            person = person != null ? _dbManager.People.Get(person.ID) : _dbManager.People.Get(_dbManager.CurrentPerson);

            person.ExternalID = WorkItem.GetPersonAmtId(person);

            var refNo = person.PID;

            // Flips the target status: Ignore becomes New, and any other status becomes Ignore.
            // The trace is written only when going from Ignore back to New.
            Match.MatchStatus status = _recordStatus == Match.MatchStatus.Ignore ? Match.MatchStatus.New : Match.MatchStatus.Ignore;
            if (_recordStatus == Match.MatchStatus.Ignore) 
                InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)TracerEvents.MenuClicks, "WebSearch.IgnoreResult");

            // Ancestry takes precedence. For a provider that is neither Ancestry nor FamilySearch,
            // nothing changes.
            if (_isAncestryProvider)
            {
                ToggleIgnoreRecordAncestry(person, status);
                return;
            }

            if (_isFamilySearchProvider)
            {
                ToggleIgnoreRecordFamilySearch(person, status);
            }

        }


        private void ToggleIgnoreRecordAncestry(IPerson person, Match.MatchStatus status)
        {
            // Maps the target status to a hint status: Merged gives Accepted, Ignore gives
            // Rejected, and anything else gives Pending, so New becomes Pending.
            var hintStatus = HintStatus.Pending;
            if (status == Match.MatchStatus.Merged)
            {
                hintStatus = HintStatus.Accepted;
            }
            else if (status == Match.MatchStatus.Ignore)
            {
                hintStatus = HintStatus.Rejected;
            }

            var syncService = WorkItem.Services.Get<ISyncService>(true);
            var precursor = syncService.GetCurrentState();
            // Nothing happens without sync state or while the online tree has unsynced changes.
            if (precursor == null) return;

            if (syncService.OnlineVersionHasChanges) return;
            {
                string hintKey =
                    string.Format("{0}:{1}:{2}",
                        person.ExternalID.ToString(),
                        ReferenceNumberFieldId,
                        precursor.TreeId.ToString());

                // The button check flips before the service call so the click shows at once. The
                // confirmed state is set in the callback.
                ToggleIgnore(_recordStatus != Match.MatchStatus.Ignore);
                _searchService.AncestryHintService.UpdateHintStatus(_match.Hid, hintKey, hintStatus,
                    (success, resultValue) =>
                    {
                        // On success the new status is stored, and the match update, hint reset
                        // and final check state are posted to the UI thread. The posted status
                        // picks the check state, and the update is skipped if the match was
                        // cleared meanwhile.
                        if (success)
                        {
                            _recordStatus = status;
                            _uiThread?.Post(new SendOrPostCallback(obj =>
                            {
                                if (_match == null) return;
                                try
                                {
                                    _match.Status = status;
                                    OnAncestryHintDirty(_person);
                                    ToggleIgnore((Match.MatchStatus)obj == Match.MatchStatus.Ignore);
                                }
                                catch (Exception)
                                {
                                }

                            }), status);
                        }
                    });
            }
        }
        /// <summary>
        /// Works only against the local database with no network call. Ignore records the match as
        /// ignored; New removes the stored match. The status and the posted UI update happen even
        /// when the data service is not a live DataManager.
        /// </summary>
        private void ToggleIgnoreRecordFamilySearch(IPerson person, Match.MatchStatus status)
        {
            DataManager dataManager = _dbManager as DataManager;
            if (dataManager != null && !dataManager.IsDisposed)
            {
                if (status == Match.MatchStatus.Ignore)
                {
                    dataManager.NextDB.DbFamilySearchHintManager.IgnoreMatchForPerson(_match.Moniker, person.ID);
                }
                else
                {
                    dataManager.NextDB.DbFamilySearchHintManager.RemoveMatchForPerson(_match.Moniker, person.ID);
                }
            }

            string hintKey = person.ExternalID.ToString();

            _recordStatus = status;
            _uiThread?.Post(new SendOrPostCallback(obj =>
            {
                if (_match == null) return;
                try
                {
                    _match.Status = status;
                    OnHintDirty(_person);
                    ToggleIgnore((Match.MatchStatus)obj == Match.MatchStatus.Ignore);
                }
                catch (Exception)
                {
                }

            }), status);
        }

        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("ToggleScreenScrape")]
        public void OnToggleScreenScrape(object sender, EventArgs e)
        {
            InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, (int)TracerEvents.MenuClicks, "WebSearch.EnableWebClipping");
            // Flips the stored state. ToggleScrape then forces it off on read-only databases.
            ToggleScrape(!(bool)WorkItem.State["ScreenScrapeEnabled"]);
        }

        #endregion

        #region Command status management

        private void UpdateScrapeUI(bool on)
        {
            foreach (ToolStripItemCommandAdapter binder in WorkItem.Commands["ToggleScreenScrape"].FindAdapters<ToolStripItemCommandAdapter>())
            {
                foreach (object invoker in binder.Invokers.Keys)
                {
                    if (invoker is ToolStripMenuItem)
                        ((ToolStripMenuItem)invoker).Checked = on;

                    if (invoker is ToolStripButton)
                        ((ToolStripButton)invoker).Checked = on;
                }
            }
        }

        private void UpdateCommandStatus(bool enabled)
        {
            _commandsEnabled = enabled;
            // WebMerge needs the enabled flag, a writable database, something to merge and no
            // pending media count change.
            WorkItem.Commands["WebMerge"].Status = enabled && !_dbManager.IsReadOnly && HaveItemsToMerge && !_mediaCountChanging ? Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled : Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled;
            // The loading indicator is hidden unless a media count change is still pending.
            if (WorkItem.Commands["WebMerge"].Status == Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled || !_mediaCountChanging)
            {
                View.ShowMediaLoading(false);
            }
            WorkItem.Commands["ToggleScreenScrape"].Status = enabled && !_dbManager.IsReadOnly ? Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled : Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled;
            // Page archive also requires a provider other than Ancestry and a page that is not
            // local.
            WorkItem.Commands["ViewPageArchive"].Status = enabled && !_isAncestryProvider && !_currentPageIsLocal && !_dbManager.IsReadOnly ? Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled : Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled;

            // The ignore command needs a match and a login to the active provider's service. For
            // example, FamilySearch with a match but FamilySearchSecurity.IsLoggedIn false leaves
            // it disabled.
            bool ignoreStatus = false;
            if (enabled)
            {
                if ((_isAncestryProvider) && (_match != null))
                {
                    ignoreStatus = FTMSecurity.IsLoggedIn;
                }
                else
                    if ((_isFamilySearchProvider) && (_match != null))
                    {
                        ignoreStatus = FamilySearchSecurity.IsLoggedIn;
                    }
            }
            WorkItem.Commands["ToggleIgnoreRecord"].Status = ignoreStatus ? Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled : Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled;

            // Viewing ignored records needs only the provider login, not a match.
            bool hintStatus = false;
            if (enabled)
            {
                if (_isAncestryProvider)
                {
                    hintStatus = FTMSecurity.IsLoggedIn;
                }
                else
                    if (_isFamilySearchProvider)
                    {
                        hintStatus = FamilySearchSecurity.IsLoggedIn;
                    }
            }
            WorkItem.Commands["ViewIgnoredRecords"].Status = hintStatus ? Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled : Microsoft.Practices.CompositeUI.Commands.CommandStatus.Disabled;
        }
        #endregion

        #region Overrides

        public override void OnBuiltUp(string id)
        {
            // Subscribes at build-up and unsubscribes at teardown, so the work item's event no
            // longer holds this presenter afterwards.
            WorkItem.Activated += WorkItem_Activated;
        }

        public override void OnTearingDown()
        {
            WorkItem.Activated -= WorkItem_Activated;
        }

        private void WorkItem_Activated(object sender, EventArgs e)
        {
            if (View != null)
            {
                // On each activation, the selected person is refreshed from root state and handed
                // to the facts subview. The facts subview is shown when no subview is active.
                _person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
                FactsView.UpdateFocusPerson(Person);

                if ((View as ResearchBottomView).ActiveBottomView == ActiveBottomView.None)
                {
                    View.DisplayFactsView();
                }
            }
        }
        #endregion
    }
}
