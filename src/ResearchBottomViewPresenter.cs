/*
 * Drives the lower research panel by holding the record currently shown and handing that same
 * record to the facts, notes and media child views. The record can be blank, fetched from a search
 * provider, or built by clipping web content. Event subscriptions for the selected person,
 * provider, loaded page, fetched record and match status update shared fields such as _record,
 * _match, _moniker and _recordStatus, then call UpdateCommandStatus to recompute every panel
 * command from them. Merging runs the web merge wizard with autosave, database updates and sync
 * suspended, then reports changed people and hint status through published events. Ignoring and
 * matching go to the hint service or the local hint store depending on the active provider, and
 * the media count shown in the tab titles is cached per person and recomputed on a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;



using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.Services;
using Microsoft.Practices.CompositeUI.WinForms;
using Microsoft.Practices.SmartClient.Library;
using Microsoft.Practices.SmartClient.Library.Commands;

using FTM.Connectivity;
using FTM.Data;
using FTM.Data.DB;
using FTM.Data.DB.FamilySearch;
using FTM.Data.Commands.Merge;
using FTM.Data.Commands.RecordLink;
using FTM.Data.Commands.Research;
using FTM.Data.Commands.RecordClipper;
using FTM.Research.BusinessEntities;
using FTM.Shared;
using FTM.Shared.Controls.ResearchService;
using FTM.Shared.Extensions;
using FTM.Shared.Helpers;
using FTM.Shared.ManagedLogger;
using FTM.Shared.Services;
using FTM.UI.Commands.Commands.HintsFamilySearch;
using FTM.UI.Common;
using FTM.UI.CustomMessageBoxes;
using System.Threading.Tasks;

using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Helpers;
using TaldaTor.Shared.Interfaces;
using WebServiceProxies;
using WebServiceProxies.FamilySearch;
using Sync.SMK;

using WebMergeWizard = FTM.Research.WebMergeWizard;
using Match = FTM.Research.BusinessEntities.Match;
using SearchProvider = FTM.Research.BusinessEntities.SearchProvider;
using RecordServiceProvider = FTM.Data.DataServiceExtensions.RecordServiceProvider;
using FTM.UI.Common.Services;

namespace FTM.Research
{
  class ResearchBottomViewPresenter : Presenter<IResearchBottomView>
  {
    /// <summary>
    /// A search provider whose ID equals this value is treated as the FamilySearch provider;
    /// HandleSearchProviderChanged and OnMatch both compare against it.
    /// </summary>
    private const int FamilySearchProviderId = 6;

    /// <summary>
    /// IDs of people whose hint match has already been requested in HandlePersonSelected, so
    /// selecting them again doesn't start another lookup. An entry is removed when the last sync is
    /// newer than the person's update date, which forces a fresh lookup.
    /// </summary>
    private readonly List<int> _peopleHaveAcomHints = new List<int>();
    /// <summary>
    /// Starts true, so until the first SearchProviderChanged event the panel behaves as it does for
    /// the Ancestry provider.
    /// </summary>
    private bool _isAncestryProvider = true;
    private bool _isFamilySearchProvider;
    private SearchProvider _searchProvider = null;
    private IDataService _dbManager;
    private IPerson _person = null;
    private INote _note = null;
    private IFact _fact = null;
    /// <summary>
    /// Moniker of the shown record, taken from the first valid citation PID in HandleRecordFetched.
    /// It is cleared when a fetch starts or the provider changes, and UpdateRecord passes it to the
    /// hint lookup.
    /// </summary>
    private string _moniker = null;
    /// <summary>
    /// Shared by reference with the three child views. Whenever it is replaced, the views must be
    /// given the new instance or they keep showing the old one.
    /// </summary>
    private Record _record = null;
    private Match _match = null;
    private string _providerName = null;
    private bool _currentPageIsLocal;
    /// <summary>
    /// The last value passed to UpdateCommandStatus, so page-load handlers can recompute commands
    /// without changing whether they are enabled.
    /// </summary>
    private bool _commandsEnabled = false;
    private ResearchNotesView _notesView = null;
    private ResearchMediaView _mediaView = null;
    private ResearchFactsView _factsView = null;
    /// <summary>
    /// Captured when the presenter is constructed, so async continuations can post ignore-state
    /// updates back to this context in UpdateToggleIgnoreUi.
    /// </summary>
    private SynchronizationContext _uiThread = SynchronizationContext.Current;
    private ISearchService _searchService;
    private IHintService _hintService;
    /// <summary>
    /// While true, WebMerge, WebMatch and ToggleIgnoreRecord stay disabled. It is set only when
    /// historical records are shown while clipping is off, and ToggleScrape clears it once clipping
    /// starts.
    /// </summary>
    private bool _isShow = false;
    /// <summary>
    /// Lets a newer media count, or teardown, cancel a count that is still running.
    /// </summary>
    private CancellationTokenSource _countCts;
    /// <summary>
    /// Cached media count for one person. Setting the ID to PersonID.None makes the next lookup
    /// miss the cache.
    /// </summary>
    private (PersonID ID, long Count) _lastMediaCount;
    /// <summary>
    /// Set when counts or match state change while the work item is inactive. WorkItem_Activated
    /// then refreshes the titles, and GetCachedMediaFilesCountTask bypasses the cache while it is
    /// set.
    /// </summary>
    private bool _isDirtyCount = false;
    /// <summary>
    /// True from MediaCountChanging until the media presenter reports an add or remove; while it is
    /// set, WebMerge stays disabled and the media loading indicator stays shown.
    /// </summary>
    private bool _mediaCountChanging;

    [EventPublication("ResearchDetailsBottomPanelTabPressed", PublicationScope.Global)]
    public event EventHandler<EventArgs> ResearchDetailsBottomPanelTabPressed;

    [EventPublication("HintMerged", PublicationScope.WorkItem)]
    public event EventHandler<EventArgs> ResearchDetailsMerged;

    [EventPublication("HintStatusChanged", PublicationScope.Global)]
    public event EventHandler<EventArgs<(HintProvider HintProvider, IPerson person)>> HintStatusChanged;

    [EventPublication("PersonsChangedOutsideModel", PublicationScope.Global)]
    public event EventHandler<EventArgs<IEnumerable<(IPerson person, HintProvideFlag flag)>>> PersonsChangedOutsideModel;

    [EventPublication("GlobalRefresh", PublicationScope.Global)]
    public event System.EventHandler GlobalRefresh;

    [EventPublication("RecordStatusFetched", PublicationScope.WorkItem)]
    public event EventHandler<EventArgs<int>> RecordStatusFetched;

    [EventPublication("PersonMatchChanged", PublicationScope.Global)]
    public event System.EventHandler<EventArgs<Tuple<PersonID, string>>> PesonMatchChanged;

    [EventPublication("ResearchViewRefreshView", PublicationScope.WorkItem)]
    public event System.EventHandler ResearchViewRefreshView;

    public ResearchBottomViewPresenter(
      [ServiceDependency] IDataService dataManager,
      [ServiceDependency] ISearchService searchService,
      [ServiceDependency] IHintService hintService)
    {
      _dbManager = dataManager;
      _searchService = searchService;
      _hintService = hintService;
    }

    public IPerson Person
    {
      get { return _person; }
    }

    /// <summary>
    /// Null when the data service isn't a live DataManager. Otherwise Person must be set, because
    /// its integral ID is read.
    /// </summary>
    private IDbPerson DbPerson
    {
      get
      {
        return (_dbManager as DataManager) is DataManager { IsDisposed: false } dm ?
          dm.NextDB.DbPersonManager.Get(Person.IDIntegral) : null;
      }
    }

    public INote Note
    {
      get { return _note; }
    }

    public IFact Fact
    {
      get { return _fact; }
    }

    public ResearchNotesView NotesView
    {
      get { return _notesView; }
    }

    public ResearchMediaView MediaView
    {
      get { return _mediaView; }
    }

    public ResearchFactsView FactsView
    {
      get { return _factsView; }
    }

    public List<IPerson> PersonMru
    {
      get
      {
        // Yields null when the root state holds nothing under this key or holds something other
        // than a person list.
        var isMru = WorkItem.RootWorkItem.State["PersonMru"];

        return isMru as List<IPerson>;
      }
    }

    [EventPublication("CurrentPageSearchProviderChanged", PublicationScope.WorkItem)]
    public event EventHandler<EventArgs<(string r, bool l)>> CurrentPageSearchProviderChanged;

    [EventPublication("PersonSelected", PublicationScope.Global)]
    public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;

    /// <summary>
    /// Runs from OnViewSet. The blank record is created before the child views so each view starts
    /// bound to it, and each view is created only while its field is still null. Clipping starts
    /// off, and commands start enabled only when the connection is online.
    /// </summary>
    private void Initialize()
    {
      _record = CreateBlankRecord();

      View.OnInit();

      // The clipping toggle is disabled for read-only data, and the stored clipping state always
      // starts as off.
      WorkItem.Commands["ToggleScreenScrape"].Status = _dbManager.IsReadOnly ? CommandStatus.Disabled : CommandStatus.Enabled;
      WorkItem.State["ScreenScrapeEnabled"] = false;

      if (_notesView == null && WorkItem != null)
      {
        _notesView = WorkItem.Items.AddNew<ResearchNotesView>();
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

      IConnectionManager connectivity = this.WorkItem.Services.Get<IConnectionManager>(true);
      this.UpdateCommandStatus(connectivity.ConnectionState == ConnectionState.Online);

      this.View.DisplayFactsView();
    }

    /// <summary>
    /// The selected person is read before Initialize because UpdateCommandStatus reads _person.
    /// </summary>
    protected override void OnViewSet()
    {
      _person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];

      this.Initialize();

      View.ConnectionState = WorkItem.Services.Get<IConnectionManager>(true).ConnectionState;
    }

    /// <summary>
    /// Re-reads the selected person on every activation, because the selection may have changed
    /// while this work item was inactive.
    /// </summary>
    private void WorkItem_Activated(object sender, EventArgs e)
    {
      if (View != null)
      {
        _person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];

        // Make sure that the head preview shows the selected person,
        // but only if no tab is selected (and the preview is hidden).
        FactsView.UpdateFocusPerson(Person);
        if ((View as ResearchBottomView).ActiveBottomView == ActiveBottomView.None)
          View.DisplayFactsView();
        // Catches up on title and match-button updates that UpdateTabTitles or
        // OnPersonMatchChanged deferred while the work item was inactive.
        if (_isDirtyCount)
        {
          _ = View.UpdateTabsTitlesAsync();
          UpdateMatchButtonText();
        }
      }
    }

    /// <summary>
    /// Resets the status to the same -1 value that is published when no match exists, unchecks the
    /// ignore buttons, and disables commands while the fetch runs. HandleRecordFetched or
    /// HandleRecordStatusFetched turns them back on.
    /// </summary>
    [EventSubscription("FetchingRecord", ThreadOption.UserInterface)]
    public void HandleFetchingRecord(object sender, EventArgs e)
    {
      _recordStatus = (MatchStatus)(-1);
      _moniker = null;

      UpdateIgnoreUI(false);
      UpdateCommandStatus(false);

      this.View.DisplayFactsView();
    }

    [EventSubscription("FavoriteSelected", ThreadOption.UserInterface)]
    public void HandleFavoriteSelected(object sender, EventArgs<string> e)
    {
      FactsView.LoadRecord();
      NotesView.ClearNotes();
    }

    [EventSubscription("MergeItemAdded", ThreadOption.UserInterface)]
    public void HandleMergeItemAdded(object sender, System.EventArgs e)
    {
      // An add from the media presenter ends the pending count change. Adds from other senders are
      // not used to refresh commands while a count change is still pending.
      if (_mediaCountChanging && sender is ResearchMediaViewPresenter)
        _mediaCountChanging = false;

      if (!_mediaCountChanging)
        OnMergeItemAddedRemoved(sender, e);
    }

    [EventSubscription("MergeItemRemoved", ThreadOption.UserInterface)]
    public void HandleMergeItemRemoved(object sender, System.EventArgs e)
    {
      if (_mediaCountChanging && sender is ResearchMediaViewPresenter)
        _mediaCountChanging = false;

      // Unlike the add handler, a removal always refreshes the commands.
      OnMergeItemAddedRemoved(sender, e);
    }

    [EventSubscription("MediaCountChanging", ThreadOption.UserInterface)]
    public void HandleMediaCountChanging(object sender, System.EventArgs e)
    {
      // Merge and match are blocked until the media count settles, so the wizard isn't opened on a
      // half-loaded media list.
      _mediaCountChanging = true;
      View.ShowMediaLoading(true);
      WorkItem.Commands["WebMerge"].Status = CommandStatus.Disabled;
      WorkItem.Commands["WebMatch"].Status = CommandStatus.Disabled;
    }

    /// <summary>
    /// Also handles the PrivatizeFile command. In every case it treats the panel as enabled and
    /// recomputes all command states.
    /// </summary>
    [CommandHandler("PrivatizeFile")]
    public void OnMergeItemAddedRemoved(object sender, System.EventArgs e)
    {
      UpdateCommandStatus(true);
    }

    [EventSubscription("PageArchiveCompleted", ThreadOption.UserInterface)]
    public void HandlePageArchiveCompleted(object sender, System.EventArgs e)
    {
      UpdateCommandStatus(true);
    }

    [EventSubscription("OnShowMergeFSHistoricalRecords", ThreadOption.UserInterface)]
    public void OnShowMergeFSHistoricalRecords(object sender, EventArgs<(PersonID, bool)> e)
    {
      // Showing happens only when the event asks for it and clipping is off; when shown, the panel
      // starts over from a blank record.
      _isShow = e.Data.Item2 && !(bool)WorkItem.State["ScreenScrapeEnabled"];
      if (_isShow)
      {
        _record = CreateBlankRecord();

        if (_notesView != null)
          _notesView.Record = _record;

        if (_factsView != null)
        {
          _factsView.Record = _record;
          _factsView.LoadRecord();
        }

        if (_mediaView != null)
          _mediaView.Record = _record;
      }
    }

    /// <summary>
    /// True when the merge wizard has something to take. That means a focus-person fact other than
    /// a private-individual fact whose text is neither empty nor the unknown-name text, any
    /// non-empty clan fact, any media, or any note on the focus person. Clan facts are checked only
    /// when a focus person exists.
    /// </summary>
    private bool HaveItemsToMerge
    {
      get
      {
        var hasFocusPerson = _record?.FocusPerson != null;
        if (hasFocusPerson)
        {
          foreach (var fact in _record.FocusPerson.Facts.GetAll())
          {
            if (fact.Type.ID != FactTypeID.PrivateIndividual &&
                fact.ToString() != null &&
                !string.IsNullOrEmpty(fact.ToString()) &&
                fact.ToString().ToString() != GlobalStrings.PersonNameUnknown)
            {
              return true;
            }
          }

          foreach (Clan clan in _record.Clans)
          {
            foreach (var fact in clan.Facts.GetAll())
            {
              if (!string.IsNullOrEmpty(fact.ToString()))
                return true;
            }
          }
        }

        // Media and notes count even without facts, so a page archive added to a blank record is
        // enough to enable merging.
        if (GetMedia().Count > 0)
          return true;

        if (_record.FocusPerson is INoteContainer notesContainer && notesContainer.Notes.Count > 0)
          return true;

        return false;
      }
    }

    /// <summary>
    /// Every provider change drops the current record, match and moniker, and rebinds the child
    /// views to a new blank record. Clipping is turned on only for providers that are neither
    /// Ancestry nor FamilySearch, and read-only data keeps it off.
    /// </summary>
    [EventSubscription("SearchProviderChanged", Thread = ThreadOption.UserInterface)]
    public void HandleSearchProviderChanged(object sender, EventArgs<SearchProvider> e)
    {
      _searchProvider = e.Data;
      _moniker = null;
      _match = null;
      if (_searchProvider != null && _searchProvider is AncestrySearchProvider)
        _isAncestryProvider = true;
      else
        _isAncestryProvider = false;

      // A null provider counts as neither Ancestry nor FamilySearch.
      _isFamilySearchProvider = _searchProvider != null && _searchProvider.ID == FamilySearchProviderId;

      _record = CreateBlankRecord();

      FactsView.Record = _record;
      NotesView.Record = _record;
      MediaView.Record = _record;

      ToggleIgnore(false);
      UpdateCommandStatus(true);
      ToggleScrape(!(_isAncestryProvider || _isFamilySearchProvider));
      UpdateCommandStatus(true);
    }

    /// <summary>
    /// Stores the provider name for the loaded page and whether it is a local file; ViewPageArchive
    /// is disabled for local pages. The last enabled value is reapplied, so only these inputs
    /// change the result.
    /// </summary>
    [EventSubscription("DocumentCompleted", Thread = ThreadOption.UserInterface)]
    public void OnDocumentCompleted(object sender, EventArgs<WebBrowser> e)
    {
      var presenter = sender as SearchViewPresenter;

      if (presenter != null)
      {
        _providerName = presenter.GetProviderNameByURIorNull(e.Data.Url.AbsoluteUri);
        // It could data from temp directory. For example, if user access by UNC path - browser copy file to temp folder and open it
        _currentPageIsLocal = e.Data.Url.AbsoluteUri.StartsWith("file:");
        UpdateCommandStatus(_commandsEnabled);
      }
    }

    /// <summary>
    /// Same as the WebBrowser handler, but for the WebView2 browser. It also publishes the provider
    /// name and local flag so other parts of the work item can follow the current page.
    /// </summary>
    [EventSubscription("WV2DocumentCompleted", Thread = ThreadOption.UserInterface)]
    public void OnDocumentCompleted(object sender, EventArgs<UI.Common.IWebView2Browser> e)
    {
      var presenter = sender as SearchViewPresenter;

      if (presenter != null)
      {
        _providerName = presenter.GetProviderNameByURIorNull(((IMyWebBrowser)e.Data).Url.AbsoluteUri);
        // It could data from temp directory. For example, if user access by UNC path - browser copy file to temp folder and open it
        _currentPageIsLocal = ((IMyWebBrowser)e.Data).Url.AbsoluteUri.StartsWith("file:");

        CurrentPageSearchProviderChanged?.Invoke(this,
          new EventArgs<(string r, bool l)>((_providerName, _currentPageIsLocal)));
        UpdateCommandStatus(_commandsEnabled);
      }
    }

    /// <summary>
    /// The focus person is a new empty person attached to the record's people, so clipped facts
    /// have a person to land on.
    /// </summary>
    private Record CreateBlankRecord()
    {
      IPerson person = new Person(new PersonData());
      new Clan().AddMember(new ClanMember("I", person.ID));
      SearchRecord record = new SearchRecord(person.ID);
      record.People.Attach(person);
      return record;
    }

    /// <summary>
    /// Makes the chosen person current in the data service. It stops early when the person isn't in
    /// the database, or when it is the person already shown and the event doesn't force a refresh.
    /// A hint lookup starts only when sync state, a database record and the hint service exist and
    /// the person isn't already in _peopleHaveAcomHints.
    /// </summary>
    [EventSubscription("PersonSelected", Thread = ThreadOption.UserInterface)]
    public void HandlePersonSelected(object sender, EventArgs<Tuple<IPerson, bool>> e)
    {
      int selectedPersonId = (int)e.Data.Item1.ID;
      var personInDB = _dbManager.People.Get(selectedPersonId);
      if (personInDB != null)
      {
        _dbManager.SetCurrentPerson(personInDB.ID);
      }

      // Item2 being true forces the update even when the same person is selected again.
      if (null == personInDB || (_person?.Equals(personInDB) == true && !e.Data.Item2))
        return;

      _person = personInDB;
      UpdateMatchButtonText();
      this.UpdateCommandStatus(true);

      var syncService = WorkItem.Services.Get<ISyncService>();
      var currentState = syncService?.GetCurrentState();
      var dbPerson = (_person as FtmPerson)?.Record;

      if (currentState == null || dbPerson == null) { return; }

      // A sync newer than the person's last change may have brought new hints, so the person's
      // entry is dropped and the lookup runs again.
      if (currentState.LastSync > dbPerson.UpdateDate)
      {
        _peopleHaveAcomHints.Remove((int)_person.ID);
      }

      if (_hintService == null || _peopleHaveAcomHints.Contains((int)personInDB.ID))
      {
        return;
      }

      _peopleHaveAcomHints.Add((int)personInDB.ID);

      // The lookup needs the person's external ID. Publishing -1 clears the ignore state until the
      // lookup completes.
      personInDB.ExternalID = WorkItem.GetPersonAmtId(personInDB);

      OnRecordStatusFetched(-1);
      UpdateRecord(personInDB);
    }

    /// <summary>
    /// After a global refresh, a different selected person gets a hint lookup like
    /// HandlePersonSelected, but without the per-person cache. Commands and the match button are
    /// refreshed at the end, unless the hint service is missing when a new person was found, which
    /// returns early.
    /// </summary>
    [EventSubscription("GlobalRefresh", Thread = ThreadOption.UserInterface)]
    public void OnGlobalRefresh(object sender, System.EventArgs e)
    {
      IPerson person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
      IPerson personInDB = _dbManager.People.Get(person.ID);

      if (null != personInDB)
      {
        if (null == _person || !_person.Equals(personInDB))
        {
          _person = personInDB;

          if (_hintService == null)
          {
            return;
          }

          personInDB.ExternalID = WorkItem.GetPersonAmtId(personInDB);

          OnRecordStatusFetched(-1);

          UpdateRecord(_person);
        }
      }

      this.UpdateCommandStatus(true);
      UpdateMatchButtonText();
    }

    /// <summary>
    /// Exceptions from this async void method don't reach callers. With no hint service or no
    /// Ancestry provider, it awaits a completed null task, so HandleRecordFetched still runs with
    /// the current record and a null match. The result is cast with as, so a value that isn't a
    /// research Match is passed on as null.
    /// </summary>
    private async void UpdateRecord(IPerson person)
    {
      var match = await (_hintService?.GetHintResearchProvider(HintProvider.Ancestry)?.GetHintsMatchForRecordAsync(_moniker, person)
        ?? Task.FromResult<FTM.Shared.Services.Match>(null));
      HandleRecordFetched(this, new EventArgs<Tuple<Record, Match>>(
        Tuple.Create(_record, match as Match)));
    }

    [EventSubscription("ConnectivityChanged", Thread = ThreadOption.UserInterface)]
    public void OnConnectivityChanged(object sender, FTM.Connectivity.ConnectionStateChangedEventArgs e)
    {
      View.ConnectionState = e.CurrentState;
    }

    #region notes

    [EventSubscription("PersonNoteSelected", Thread = ThreadOption.UserInterface)]
    public void HandlePersonNoteSelected(object sender, EventArgs<INote> e)
    {
      // Switches to the notes tab only for a non-null note that differs from the one already
      // shown.
      if (null != e.Data)
      {
        if (null == _note || !_note.Equals(e.Data))
        {
          _note = e.Data;

          View.DisplayNotesView();
        }
      }
    }

    [EventPublication("PersonNotesAdded", PublicationScope.Global)]
    public event EventHandler<EventArgs<INote>> PersonNoteAdded;

    public void OnPersonNoteAdded(INote note)
    {
      // Null notes are never published.
      if (note != null)
      {
        if (PersonNoteAdded != null)
          PersonNoteAdded(this, new EventArgs<INote>(note));
      }
    }

    [EventPublication("PersonNotesChanged", PublicationScope.Global)]
    public event EventHandler<EventArgs<INote>> PersonNoteChanged;

    public void OnPersonNoteChanged(INote note)
    {
      if (note != null)
      {
        if (PersonNoteChanged != null)
          PersonNoteChanged(this, new EventArgs<INote>(note));
      }
    }
    #endregion notes

    [EventPublication("ImageScrapeEnabled", PublicationScope.Global)]
    public event EventHandler<EventArgs<bool>> ImageScrapeEnabled;

    [EventPublication("TextScrapeEnabled", PublicationScope.Global)]
    public event EventHandler<EventArgs<bool>> TextScrapeEnabled;

    internal void TabPressed()
    {
      ResearchDetailsBottomPanelTabPressed.Raise(this, null);
    }

    /// <summary>
    /// Sets up the merge wizard from the current record and shows it modally: facts when the focus
    /// person has countable facts, media when any exist, and notes when the focus person has notes.
    /// On OK, the person is reloaded from the data service and, if a match exists, the hint is
    /// marked for the active provider. The wizard, its presenter and both work-item entries are
    /// always removed and disposed. Returns true only when the dialog returns OK.
    /// </summary>
    internal bool MergeFacts(IMergeCommandPostUpdate cmd)
    {
      bool didMerge = false;

      var wizard = WorkItem.Items.AddNew<WebMergeWizard>();

      // With a focus person but no countable facts, MergeFacts is not set here.
      if (_record?.FocusPerson != null)
      {
        if (GetFactsCount() > 0)
          wizard.MergeFacts = true;
      }
      else
        wizard.MergeFacts = false;

      // 0 when no provider is selected.
      wizard.MergeRecordProviderID = _searchProvider?.ID ?? 0;
      wizard.MergeRecord = _record;
      wizard.MergeMedia = GetMedia().Count > 0;
      wizard.MergeNotes = _record?.FocusPerson is INoteContainer notes && notes.Notes.Count > 0;

      DialogResult dr;
      using (new PublishBehavior(this, this.WorkItem))
      {
        dr = wizard.ShowDialog();
      }

      if (dr == DialogResult.OK)
      {
        IPerson person = WorkItem.RootWorkItem.State["SelectedPerson"] as IPerson;

        // Falls back to the data service's current person when root state has no selected person.
        person = (person != null) ? this._dbManager.People.Get(person.ID) : this._dbManager.People.Get(this._dbManager.CurrentPerson);

        if (_match != null)
        {
          // The external ID must be set before the hint status update, because the hint key is
          // built from it.
          person.ExternalID = WorkItem.GetPersonAmtId(person);

          if (_isAncestryProvider)
          {
            var currentState = WorkItem.Services.Get<ISyncService>(true).GetCurrentState();
            if (currentState != null)
            {
              var persons = wizard.Presenter?.WebMergeManager?.ChangedPeople?.Keys;
              if (persons != null)
              {
                // Not awaited: MergeFacts returns before the remote update finishes, and the
                // events in ChangeStatusAsync fire later.
                ChangeStatusAsync(person,
              currentState,
              persons);
              }
            }
          }
          else if (_isFamilySearchProvider)
          {
            // The FamilySearch match is accepted in the local hint store, so no remote call is
            // made on this path.
            if ((_dbManager as DataManager) is DataManager { IsDisposed: false } dm)
              dm.NextDB.DbFamilySearchHintManager.AcceptMatchForPerson(_match.Moniker, person.ID);

            if (wizard?.Presenter?.WebMergeManager?.ChangedPeople != null)
            {
              // Each person changed by the wizard is flagged for hint, match, count and changed
              // refreshes.
              PersonsChangedOutsideModel?.Invoke(
                this,
                new EventArgs<IEnumerable<(IPerson person, HintProvideFlag flag)>>(
                  wizard.Presenter.WebMergeManager.ChangedPeople.Keys
                    .Select(x => (x, (HintProvideFlag)(HintProvideFlag.Hint | HintProvideFlag.Match | HintProvideFlag.Count | HintProvideFlag.Changed)))
                )
              );
              ResearchDetailsMerged.Raise(this, EventArgs.Empty);
            }
          }

          if (cmd != null)
          {
            cmd.UpdateCommand(person.ID, person.ToString(), null);
          }
        }

        didMerge = true;

        // Records the merge target on the command when the match path didn't already, for example
        // when there is no match.
        if (!cmd.IsUpdated && person != null)
        {
          cmd.UpdateCommand(person.ID, person.ToString(), null);
        }
      }

      WorkItem.Items.Remove(wizard.Presenter);
      wizard.Dispose();
      WorkItem.Items.Remove(wizard);

      return didMerge;
    }

    /// <summary>
    /// Marks the current Ancestry hint as already in the tree. The key joins the person's external
    /// ID, a fixed number and the tree ID with colons. Nothing is published when there is no
    /// provider or the update returns false; on success, hint status, changed people and the merged
    /// event are published in that order.
    /// </summary>
    private async void ChangeStatusAsync(IPerson person,
          FtmSyncState currentState,
          IEnumerable<IPerson> persons)
    {
      var provider = _hintService?.GetHintResearchProvider(HintProvider.Ancestry);
      var isSucces = provider != null;
      if (isSucces)
      {
        isSucces = await provider.UpdateHintStatusAsync(
          _match.Hid,
          $"{person.ExternalID}:1030:{currentState.TreeId}",
          MatchStatus.AlreadyInTree,
          System.Threading.CancellationToken.None);
      }

      if (!isSucces) { return; }

      HintStatusChanged?.Invoke(
        this,
        new EventArgs<(HintProvider HintProvider, IPerson person)>((HintProvider.Ancestry, person)));

      PersonsChangedOutsideModel?.Invoke(
        this,
        new EventArgs<IEnumerable<(IPerson person, HintProvideFlag flag)>>(
          persons.Select(x => (x, (HintProvideFlag)(HintProvideFlag.Hint | HintProvideFlag.Match | HintProvideFlag.Count | HintProvideFlag.Changed)))
        )
      );

      ResearchDetailsMerged.Raise(this, EventArgs.Empty);
    }

    /// <summary>
    /// Uses the same fact filter as HaveItemsToMerge, and counts clan facts only when the focus
    /// person has none. For example, no person facts and two clan facts gives 2, while one person
    /// fact and five clan facts gives 1. FocusPerson must not be null.
    /// </summary>
    private int GetFactsCount()
    {
      int count = _record.FocusPerson.Facts.GetAll().Count(
        f => f.Type.ID != FactTypeID.PrivateIndividual &&
             !string.IsNullOrEmpty(f.ToString()) && f.ToString() != GlobalStrings.PersonNameUnknown);

      if (count == 0)
      {
        count += _record.Clans.
          SelectMany(c => c.Facts.GetAll()).
          Count(f => !string.IsNullOrEmpty(f.ToString()));
      }

      return count;
    }

    [EventSubscription("PersonSelected", ThreadOption.UserInterface)]
    [EventSubscription("GlobalRefresh", ThreadOption.UserInterface)]
    [EventSubscription("MediaLinkAdded", ThreadOption.UserInterface)]
    [EventSubscription("MediaLinkDeleted", ThreadOption.UserInterface)]
    [EventSubscription("MediaRemove", ThreadOption.UserInterface)]
    [EventSubscription("MediaDeleted", ThreadOption.UserInterface)]
    public void UpdateTabTitles(object sender, System.EventArgs e)
    {
      // If WorkItem is not in running mode- it's too early for updating the counts, and will be done later.
      if (WorkItem.Status == WorkItemStatus.Inactive)
      {
        _isDirtyCount = true;
        return;
      }

      // Don't cache the count 
      _lastMediaCount.ID = PersonID.None;

      _ = View.UpdateTabsTitlesAsync();
    }

    [EventSubscription("PersonMatchChanged", Thread = ThreadOption.UserInterface)]
    public void OnPersonMatchChanged(object sender, EventArgs<Tuple<PersonID, string>> e)
    {
      // If WorkItem is not in running mode- it's too early for updating the counts, and will be done later.
      if (WorkItem.Status == WorkItemStatus.Inactive)
      {
        _isDirtyCount = true;
        return;
      }

      UpdateMatchButtonText();
    }

    /// <summary>
    /// Returns the number of media linked to the current person. The cached value is used when the
    /// person ID matches and no change is pending; otherwise any running count is canceled and a
    /// new one runs on a worker thread and is cached. Returns 0 when there is no database person or
    /// no live DataManager, and null when a newer call cancels this one.
    /// </summary>
    public async Task<long?> GetCachedMediaFilesCountTask()
    {
      var c = 0L;
      if (DbPerson is { } dbPerson &&
          _dbManager is DataManager { IsDisposed: false } dm)
      {
        // For most cases we need the same count, so cache it for a while.
        // Only if the ID mached, and if we didn't notify it's changed - use cached value.

        if (_lastMediaCount.ID != (PersonID)dbPerson.ID || _isDirtyCount)
        {
          // If we have count running- cancel it
          _countCts?.Cancel();
          _countCts?.Dispose();
          _countCts = new CancellationTokenSource();
          var token = _countCts.Token;
          try
          {
            c = await Task.Run(() => dm.NextDB.DbMediaFileManager.GetCountOfAllMediaLinkedToObject(dbPerson, token));
            _lastMediaCount.ID = (PersonID)dbPerson.ID;
            _lastMediaCount.Count = c;
            _isDirtyCount = false;
          }
          catch (OperationCanceledException)
          {
            // The newer call that canceled this one fills the cache, so nothing is stored here.
            return null; // cancel, without changes.
          }
        }
        else
          c = _lastMediaCount.Count;
      }

      return c;
    }

    /// <summary>
    /// Runs the find-person dialog in a child work item, reactivates the work item that was active
    /// before, then selects whatever person the dialog's controller holds. If the controller still
    /// holds the same person object, SelectOtherPerson does nothing.
    /// </summary>
    internal void SelectOtherPerson()
    {
      // The current work item is the main one, where the screen scrapping is intialized.
      var current = ((this.WorkItem.Services.Get<IWorkItemActivationService>() as WorkItemActivationService).ActiveWorkItem);

      // Create a simple work item that we can run;
      var workItem = this.WorkItem.WorkItems.
          AddNew<ControlledWorkItem<FindPersonDialogController>>();
      workItem.Controller.Person = _person;
      workItem.Run();

      // After the dialog is shown- switch back to the main work item
      current.Activate();

      this.SelectOtherPerson(workItem.Controller.Person);
    }

    /// <summary>
    /// This is a reference comparison: only a different object becomes current and is published as
    /// PersonSelected with the refresh flag false.
    /// </summary>
    internal void SelectOtherPerson(IPerson person)
    {
      if (null != person)
      {
        if (person != _person)
        {
          _dbManager.SetCurrentPerson(person.ID);

          EventExtensions.Raise(PersonSelected, this,
              new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person, false)));
        }
      }
    }

    internal void SelectPersonFromMru(IPerson person)
    {
      // Makes the person current even when it is the one already shown, which SelectOtherPerson
      // alone would skip.
      _dbManager.SetCurrentPerson(person.ID);
      SelectOtherPerson(person);
    }

    internal void EditPerson()
    {
      WorkItem.Commands["EditPerson"].Execute();
    }

    internal void EnableMediaScrape(bool enable)
    {
      // Image and text clipping are exclusive: enabling either one always publishes false for the
      // other, and read-only data keeps both off.
      var canEnable = enable && !_dbManager.IsReadOnly;
      ImageScrapeEnabled(this, new EventArgs<bool>(canEnable));
      TextScrapeEnabled(this, new EventArgs<bool>(false));
    }

    internal void EnableTextScrape(bool enable)
    {
      var canEnable = enable && !_dbManager.IsReadOnly;
      TextScrapeEnabled(this, new EventArgs<bool>(canEnable));
      ImageScrapeEnabled(this, new EventArgs<bool>(false));
    }

    [EventSubscription("FocusResearchBottomView", Thread = ThreadOption.UserInterface)]
    public void HandleFocusResearchBottomView(object sender, EventArgs eventArgs)
    {
      this.View.ReceiveFocus();
    }

    [EventSubscription("ProgramSettingsChanged", Thread = ThreadOption.UserInterface)]
    public void HandleProgramSettingsChanged(object sender, EventArgs<FTM.UI.Common.ProgramSettingsInfoChanged.SettingsChanged> e)
    {
      // Only for this kind of change
      if ((e.Data & UI.Common.ProgramSettingsInfoChanged.SettingsChanged.IncludeInRecordCard) > 0)
      {
        UpdateCommandStatus(true);
        ToggleScrape((bool)WorkItem.State["ScreenScrapeEnabled"] && !_dbManager.IsReadOnly);
      }

      this.View.PreferencesChanged(e.Data);
    }

    /// <summary>
    /// Clipping is turned off before the fetched record and match replace the current ones. A
    /// record with media but no focus person opens the media tab. When the first citation has a
    /// valid PID, it becomes the moniker and the match status, or -1 without a match, is published;
    /// that reaches HandleRecordStatusFetched and the command update. Otherwise commands are
    /// updated directly.
    /// </summary>
    [EventSubscription("RecordFetched", Thread = ThreadOption.UserInterface)]
    public void HandleRecordFetched(object sender, EventArgs<Tuple<Record, Match>> e)
    {
      ToggleScrape(false);

      _record = e.Data.Item1;
      _match = e.Data.Item2;

      if (_record.FocusPerson == null && _record.Media.Count > 0)
      {
        View.DisplayMediaView();
      }

      ICitation cit = _record.Citations.GetAll().FirstOrDefault();
      if (cit != null && cit.PID.IsValid)
      {
        _moniker = cit.PID.ToString();
        OnRecordStatusFetched(_match != null? (int)_match.Status : -1);
      }
      else
      {
        UpdateCommandStatus(true);
      }

      UpdateMatchButtonText();
    }

    /// <summary>
    /// The record counts as matched only under the FamilySearch provider, and only when the
    /// person's preferred FamilySearch identifier fact has the record ID as its text.
    /// </summary>
    private void UpdateMatchButtonText()
    {
      if (_record == null || View == null)
        return;

      var familySearchIdFact = _person?.Facts?.GetPreferred(FactTypeID.FamilySearchIdentifier);
      View.SetCurrentRecordIsMatched(familySearchIdFact != null && _isFamilySearchProvider && _record.ID == familySearchIdFact.Text);
    }

    protected void OnRecordStatusFetched(int status)
    {
      if (RecordStatusFetched != null)
        RecordStatusFetched(this, new EventArgs<int>(status));
    }

    /// <summary>
    /// Status of the shown record's hint. The -1 cast means no status is known yet.
    /// </summary>
    private MatchStatus _recordStatus = (MatchStatus)(-1);

    [EventSubscription("RecordStatusFetched", Thread = ThreadOption.UserInterface)]
    public void HandleRecordStatusFetched(object sender, EventArgs<int> e)
    {
      // Only the Ignored status matters here: it blocks merge and match and checks the ignore
      // buttons.
      _recordStatus = (MatchStatus)e.Data;

      ToggleIgnore((_recordStatus == MatchStatus.Ignored));

      UpdateCommandStatus(true);
    }


    [EventSubscription("ConnectivityChanged", Thread = ThreadOption.UserInterface)]
    public void HandleConnectivityChanged(object sender, FTM.Connectivity.ConnectionStateChangedEventArgs e)
    {
      UpdateCommandStatus(e.CurrentState == FTM.Connectivity.ConnectionState.Online);
    }

    /// <summary>
    /// Also sets the checked state of every menu item and toolbar button bound to
    /// ToggleIgnoreRecord.
    /// </summary>
    private void ToggleIgnore(bool ignore)
    {
      this.View.SetCurrentRecordCanMerged(!ignore);
      this.View.SetCurrentRecordCanMatched(!ignore);

      UpdateIgnoreUI(ignore);
    }

    private void UpdateIgnoreUI(bool on)
    {
      IEnumerable<ToolStripItemCommandAdapter> adaptors = WorkItem.Commands["ToggleIgnoreRecord"].FindAdapters<ToolStripItemCommandAdapter>();

      foreach (ToolStripItemCommandAdapter adaptor in adaptors)
      {
        foreach (ToolStripItem toolStripItem in adaptor.Invokers.Keys)
        {
          if (toolStripItem is ToolStripMenuItem)
            ((ToolStripMenuItem)toolStripItem).Checked = on;
          if (toolStripItem is ToolStripButton)
            ((ToolStripButton)toolStripItem).Checked = on;
        }
      }
    }

    /// <summary>
    /// Stores the effective state in work-item state, where OnToggleScreenScrape and settings
    /// changes read it back, and enables image or text clipping for the active tab. When clipping
    /// turns on, a record without a focus person is replaced by a blank one, the child views are
    /// rebound, and the commands are recomputed. Returns early if the view or state isn't ready
    /// yet.
    /// </summary>
    private void ToggleScrape(bool enabled)
    {
      if (_dbManager == null || View == null || WorkItem?.State == null)
        return;

      enabled = enabled && !_dbManager.IsReadOnly;

      WorkItem.State["ScreenScrapeEnabled"] = enabled;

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

      // Only if the scrappig is enabled we want to reset the screen if
      // no new person was selected
      if (enabled && _record.FocusPerson == null)
        _record = CreateBlankRecord();

      // Clear the "Show" message when we start to scrap
      if (enabled)
      {
        _isShow = false;

        if (_notesView != null)
          _notesView.Record = _record;

        if (_factsView != null)
        {
          _factsView.Record = _record;
          _factsView.LoadRecord();
        }

        if (_mediaView != null)
          _mediaView.Record = _record;

        OnMergeItemAddedRemoved(this, System.EventArgs.Empty);
      }
    }

    /// <summary>
    /// Mirrors the clipping state onto every menu item and toolbar button bound to
    /// ToggleScreenScrape.
    /// </summary>
    private void UpdateScrapeUI(bool on)
    {
      IEnumerable<ToolStripItemCommandAdapter> adaptors = WorkItem.Commands["ToggleScreenScrape"].FindAdapters<ToolStripItemCommandAdapter>();

      foreach (ToolStripItemCommandAdapter adaptor in adaptors)
      {
        foreach (ToolStripItem toolStripItem in adaptor.Invokers.Keys)
        {
          if (toolStripItem is ToolStripMenuItem)
            ((ToolStripMenuItem)toolStripItem).Checked = on;
          if (toolStripItem is ToolStripButton)
            ((ToolStripButton)toolStripItem).Checked = on;
        }
      }
    }

    /// <summary>
    /// Archive, merge and match are disabled while the archive is built. Any exception shows a
    /// message box, and the finally block recomputes the commands in both cases.
    /// </summary>
    [CommandHandler("ViewPageArchive")]
    public void OnViewPageArchive(object sender, System.EventArgs e)
    {
      FTM.Shared.Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, 6, "WebSearch.CreatePageArchive", null);
      try
      {
        WorkItem.Commands["ViewPageArchive"].Status = CommandStatus.Disabled;
        WorkItem.Commands["WebMerge"].Status = CommandStatus.Disabled;
        WorkItem.Commands["WebMatch"].Status = CommandStatus.Disabled;
        MediaView.GetPageArchive();
        View.DisplayMediaView();
      }
      catch
      {
        MessageBox.Show(
          GlobalStrings.UnableToCreatePageArchiveMakeSureThisIsAValidHtmlPage,
          GlobalStrings.ProductName);
      }
      finally
      {
        UpdateCommandStatus(true);
      }
    }

    private List<IMedia> GetMedia()
    {
      // Always returns a new list, which is empty when Media is null; _record itself must not be
      // null.
      return _record.Media != null ? new List<IMedia>(_record.Media.GetAll()) : new List<IMedia>();
    }

    /// <summary>
    /// Autosave, database updates and cloud sync are suspended around the wizard and resumed in
    /// finally, even if it throws. A merged command is disposed, and an unmerged one is canceled
    /// before database updates resume. After a merge, a global refresh is published; under a
    /// clipping provider the panel starts over with a blank record, and under FamilySearch the
    /// research view is asked to refresh.
    /// </summary>
    [CommandHandler("WebMerge")]
    public void OnMerge(object sender, System.EventArgs e)
    {
      bool merged = false;
      var mergeCmd = FTM.Data.Commands.CommandCreators.MergeCommandCreator.Create<CommandWebMerge>();
      _dbManager?.SuspendAutoSaveAllChanges();
      (_dbManager as DataManager)?.NextDB.SuspendUpdateOperations();

      var syncService = WorkItem.Services.Get<IFileSyncSmkCloudService>();
      syncService?.SuspendSync();
      try
      {
        merged = MergeFacts(mergeCmd);
        if (merged)
          mergeCmd.Dispose();
      }
      finally
      {
        _dbManager?.ResumeAutoSaveAllChanges();
        syncService?.ResumeSync();
        if (!merged)
        {
          mergeCmd.CancelCommand();
        }
        (_dbManager as DataManager)?.NextDB.ResumeUpdateOperations();
      }

      if (merged)
      {
        FTM.Shared.Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, 6, "WebSearch.Merge", null);

        GlobalRefresh?.Invoke(this, EventArgs.Empty);

        if (!_isAncestryProvider && !_isFamilySearchProvider)
        {
          _record = CreateBlankRecord();

          _notesView.Record = _record;
          _factsView.Record = _record;
          _factsView.LoadRecord();
          _mediaView.Record = _record;

          OnMergeItemAddedRemoved(this, System.EventArgs.Empty);
        }
        if (_isFamilySearchProvider)
        {
          ResearchViewRefreshView?.Invoke(this, null);
        }
      }
    }

    [CommandHandler("WebMatch")]
    public void OnMatch(object sender, System.EventArgs e)
    {
      // Uses the match moniker, or the focus person's ID text when there is no match.
      string moniker = _match?.Moniker ?? _record.FocusPerson?.ID.ToString();
      var familySearchIdFact = _person?.Facts?.GetPreferred(FactTypeID.FamilySearchIdentifier);
      // Recomputed from the provider so the match check below uses the current provider.
      _isFamilySearchProvider = _searchProvider != null && _searchProvider.ID == FamilySearchProviderId;
      // Acts as a toggle: a person already matched to this moniker is unmatched, and no
      // PersonMatchChanged is published in that case.
      if (familySearchIdFact != null && familySearchIdFact.Text == moniker)
      {
        WorkItem.Commands["UnMatchPerson"].Execute();
        return;
      }
      else if (familySearchIdFact == null ||
               familySearchIdFact.Text != moniker)
      {
        if (Settings.Default.ShowPersonFamilySearchMatchDialog)
        {
          var cancelButtonInfo = MessageBoxPredefinedButtonInfoFactory.CreateCancel(null);
          var okButtonInfo = MessageBoxButtonFactory.CreateClosingButton(GlobalStrings.MatchToFamilySearch, null);
          var buttons = new List<MessageBoxService.ButtonInfo>()
                    {
                        okButtonInfo,
                        cancelButtonInfo
                    };

          // The dialog returns the index of the pressed button, so OK is recognized by its
          // position; any other result returns without matching.
          int okIndex = buttons.FindIndex(x => x == okButtonInfo);
          var vm = new DoNotShowAgainViewModel();
          var dr = CustomMessageBoxHelper.CreateMessageBoxBoldHeader(
                  this.WorkItem.Services.Get<IFTMMessageBoxService>(),
                  GlobalStrings.WindowTitleBlank,
                  Properties.Resources.MatchWithPersonOnFamilySearch,
                  Properties.Resources.MatchingWillConnectTheSelectedIndividualInYourTreeWithTheSelectedPersonOnFamilySearch,
                  MessageBoxService.Image.Warning,
                  buttons,
                  okButtonInfo,
                  vm)
                  .ShowDialog();
          if (dr != okIndex)
          {
            return;
          }

          // Ticking do-not-show-again turns the confirmation off for later matches.
          if (vm.IsDoNotShowAgain)
          {
            Settings.Default.ShowPersonFamilySearchMatchDialog = false;
          }
        }
        (WorkItem.Commands["MatchPerson"] as MyCommand)?.Execute(new EventArgs<string>(moniker));
      }
      PesonMatchChanged?.Invoke(this, new EventArgs<Tuple<PersonID, string>>(Tuple.Create(_person.ID, moniker)));
      UpdateMatchButtonText();
      ResearchViewRefreshView?.Invoke(this, null);

    }

    /// <summary>
    /// Flips between Ignored and Unknown, and does nothing without a match. The Ancestry path
    /// updates the remote hint asynchronously, while the FamilySearch path writes the local hint
    /// store synchronously. Merge and match availability follow the requested status at once,
    /// before the Ancestry update completes.
    /// </summary>
    [CommandHandler("ToggleIgnoreRecord")]
    public void OnToggleIgnoreRecord(object sender, System.EventArgs e)
    {
      if (_match == null)
        return;

      IPerson person = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
      person = (person != null) ? this._dbManager.People.Get(person.ID) : this._dbManager.People.Get(this._dbManager.CurrentPerson);
      person.ExternalID = WorkItem.GetPersonAmtId(person);

      var status = _recordStatus == MatchStatus.Ignored ? MatchStatus.Unknown : MatchStatus.Ignored;

      if (_recordStatus == MatchStatus.Ignored)
      {
        // Traced only when the record was ignored, that is, when it is being un-ignored.
        FTM.Shared.Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, 6, "WebSearch.IgnoreResult", null);
      }

      if (_isAncestryProvider)
      {
        ToggleIgnoreRecordAncestry(person, status);
      }
      else if (_isFamilySearchProvider)
      {
        ToggleIgnoreRecordFamilySearch(person, status);
      }

      this.View.SetCurrentRecordCanMerged(status != MatchStatus.Ignored);
      this.View.SetCurrentRecordCanMatched(status != MatchStatus.Ignored);
    }

    /// <summary>
    /// The UI is flipped before the remote call so it responds quickly. If the provider is missing
    /// or the update returns false, _recordStatus and the match keep their old status. On success,
    /// both take the new status, HintStatusChanged is published, and the final ignore state is
    /// posted to the UI context.
    /// </summary>
    private async void ToggleIgnoreRecordAncestry(IPerson person,
      MatchStatus status)
    {
      var currentState = WorkItem.Services.Get<ISyncService>(true).GetCurrentState();
      if (currentState == null)
      {
        return;
      }

      // fast UI response
      ToggleIgnore(!(_recordStatus == MatchStatus.Ignored));

      var provider = _hintService?.GetHintResearchProvider(HintProvider.Ancestry);
      var isSucces = provider != null;
      if (isSucces)
      {
        isSucces = await provider.UpdateHintStatusAsync(_match.Hid,
          $"{person.ExternalID}:1030:{currentState.TreeId}",
          status,
          System.Threading.CancellationToken.None);
      }

      if (!isSucces) { return; }

      _recordStatus = status;
      if (_match != null)
      {
        _match.Status = status;
      }

      HintStatusChanged?.Invoke(
        this,
        new EventArgs<(HintProvider HintProvider, IPerson person)>((HintProvider.Ancestry, person)));

      UpdateToggleIgnoreUi(status);
    }

    /// <summary>
    /// Ignoring records an ignore entry in the local hint store, and un-ignoring removes the match
    /// entry. When the DataManager is disposed the store is skipped, but the status, event and UI
    /// are still updated.
    /// </summary>
    private void ToggleIgnoreRecordFamilySearch(IPerson person,
      MatchStatus status)
    {
      if ((_dbManager as DataManager) is DataManager { IsDisposed: false } dm)
      {
        if (status == MatchStatus.Ignored)
        {
          dm.NextDB.DbFamilySearchHintManager.IgnoreMatchForPerson(_match.Moniker, person.ID);
        }
        else
        {
          dm.NextDB.DbFamilySearchHintManager.RemoveMatchForPerson(_match.Moniker, person.ID);
        }
      }

      _recordStatus = status;
      if (_match != null)
      {
        _match.Status = status;
      }

      HintStatusChanged?.Invoke(
        this,
        new EventArgs<(HintProvider HintProvider, IPerson person)>((HintProvider.FamilySearch, person)));

      UpdateToggleIgnoreUi(status);
    }

    /// <summary>
    /// Posts to the context captured at construction; any exception thrown there is swallowed.
    /// Nothing runs if no context was captured.
    /// </summary>
    private void UpdateToggleIgnoreUi(MatchStatus status)
    {
      _uiThread?.Post(obj =>
      {
        try
        {
          ToggleIgnore(((MatchStatus)obj) == MatchStatus.Ignored);
        }
        catch (Exception)
        {
        }
      }, status);
    }

    /// <summary>
    /// Flips the stored clipping state, and ToggleScrape still keeps it off for read-only data.
    /// </summary>
    [CommandHandler("ToggleScreenScrape")]
    public void OnToggleScreenScrape(object sender, System.EventArgs e)
    {
      FTM.Shared.Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, 6, "WebSearch.EnableWebClipping", null);

      ToggleScrape(!((bool)WorkItem.State["ScreenScrapeEnabled"]));
    }



    /// <summary>
    /// Recomputes every panel command from enabled and the presenter's fields. For example, with
    /// enabled true, writable data, one named fact, no pending media count, nothing shown and no
    /// ignore, WebMerge is enabled; WebMatch is then enabled under FamilySearch and Unavailable
    /// under any other provider.
    /// </summary>
    private void UpdateCommandStatus(bool enabled)
    {
      // save variable of last call UpdateCommandStatus for answer Command Status
      _commandsEnabled = enabled;
      // Collapses the status to Ignored or Unknown, since only Ignored affects the commands.
      MatchStatus recordStatus = _recordStatus != MatchStatus.Ignored ? MatchStatus.Unknown : MatchStatus.Ignored;

      bool merge = enabled && !_dbManager.IsReadOnly && HaveItemsToMerge && !_mediaCountChanging && _isShow == false
        && recordStatus != MatchStatus.Ignored;

      WorkItem.Commands["WebMerge"].Status = merge ? CommandStatus.Enabled : CommandStatus.Disabled;
      WorkItem.Commands["WebMatch"].Status = !_isFamilySearchProvider
        ? CommandStatus.Unavailable : merge && recordStatus != MatchStatus.Ignored ? CommandStatus.Enabled : CommandStatus.Disabled;
      // Merge can be enabled only with no media count pending, so the indicator is hidden exactly
      // when no count change is pending.
      if (WorkItem.Commands["WebMerge"].Status == CommandStatus.Enabled || !_mediaCountChanging)
        View.ShowMediaLoading(false);
      WorkItem.Commands["ToggleScreenScrape"].Status = enabled && !_dbManager.IsReadOnly ? CommandStatus.Enabled : CommandStatus.Disabled;

      // The archive needs a non-Ancestry provider and a page that wasn't loaded from a file.
      WorkItem.Commands["ViewPageArchive"].Status = enabled && !_isAncestryProvider && !_currentPageIsLocal && !_dbManager.IsReadOnly ? CommandStatus.Enabled : CommandStatus.Disabled;

      bool enableToggleIgnoreRecord = false;

      if (enabled)
      {
        if (_isAncestryProvider && _match != null)
        {
          enableToggleIgnoreRecord = FTMSecurity.IsLoggedIn;
        }
        else if (_isFamilySearchProvider && _match != null)
        {
          // Under FamilySearch, ignoring is unavailable when the person's FamilySearch ID already
          // equals the match moniker.
          var isAlreadyPreferredId = _person is IFamilySearchPerson fsPersonRelation &&
                                     !string.IsNullOrEmpty(fsPersonRelation.Id) &&
                                     fsPersonRelation.Id == _match.Moniker;
          enableToggleIgnoreRecord = FamilySearchSecurity.IsLoggedIn && !isAlreadyPreferredId;
        }
      }

      WorkItem.Commands["ToggleIgnoreRecord"].Status = enableToggleIgnoreRecord && _isShow == false ? CommandStatus.Enabled : CommandStatus.Disabled;


      bool enableViewIgnoredRecords = false;

      if (enabled)
      {
        if (_isAncestryProvider)
        {
          var currentState = WorkItem.Services.Get<ISyncService>(true)?.GetCurrentState();
          // Ancestry also needs a sync state with a tree ID above zero.
          enableViewIgnoredRecords = FTMSecurity.IsLoggedIn && currentState?.TreeId > 0;
        }
        else if (_isFamilySearchProvider)
        {
          enableViewIgnoredRecords = FamilySearchSecurity.IsLoggedIn;
        }
      }
      WorkItem.Commands["ViewIgnoredRecords"].Status = enableViewIgnoredRecords ? CommandStatus.Enabled : CommandStatus.Disabled;
    }

    public override void OnBuiltUp(string id)
    {
      // Activation is subscribed only after build-up; WorkItem_Activated uses View and the child
      // views, which exist by then.
      this.WorkItem.Activated += new EventHandler(WorkItem_Activated);
    }

    public override void OnTearingDown()
    {
      // A new delegate for the same method and target removes the one added in OnBuiltUp. Any
      // running media count is canceled and its source disposed.
      this.WorkItem.Activated -= new EventHandler(WorkItem_Activated);

      _countCts?.Cancel();
      _countCts?.Dispose();
      _countCts = null;
    }


  }
}
