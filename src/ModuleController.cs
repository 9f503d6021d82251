/*
 * Wires the research area into the shell and hosts the handlers for hint viewing, duplicate
 * finding, file merging and individual merging. Run adds the toolbar and menu invokers and
 * registers the search, hint and thumbnail services; activation toggles the checked state and the
 * Research_All command. Hint and record handlers open the research view, await a provider refresh,
 * force a provider and then drive commands on the collection work item held in _wiActive, which
 * closing the database clears. The three file-merge paths share one flow: open or import the
 * source as a second data service, mark the file read-only, run the MergeWizard modally, close the
 * source and restore its attributes. Individual merges snapshot the removed person, perform the
 * merge and raise deletion, selection and home-person events in that order.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime;
using System.Text;
using System.Windows.Forms;
using FTM.Data;
using FTM.Data.DB;
using FTM.Data.Commands.CommandCreators;
using FTM.Data.Commands.Person;
using FTM.Data.NextDB;
using FTM.Data.NextDB.Managers;
using FTM.Research.Services;
using FTM.Shared;
using FTM.Shared.Services;
using FTM.UI.Common;
using FTM.UI.Common.Services;
using FTM.UI.ExDuplicates;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using Microsoft.Practices.SmartClient.Library.Commands;
using TaldaTor.Shared.Interfaces;
using FTM.Data.Commands.Merge;

namespace FTM.Research
{
    public partial class ModuleController : WorkItemController
    {
        /// <summary>
        /// Collection work item that ViewResearch last activated; hint and record handlers drive
        /// commands through it, and OnFtmDatabaseClosed resets it to null when the tree closes.
        /// </summary>
        private WorkItem _wiActive = null;

        private ToolStripButton _toolStripButton;
        private ToolStripMenuItem _viewMenuItem;
        private ModuleComponent moduleComponent;

        /// <summary>
        /// Key under which the find-duplicates form is stored in WorkItem.Items, so a second launch
        /// reactivates the existing form instead of creating another.
        /// </summary>
        private string findDuplicatePeople = "FindDuplicatePeople";

        /// <summary>
        /// Process-wide flag, read and written only under _sync through SuppressTemplate; ViewHint
        /// sets it for the span of one hint lookup and clears it afterwards.
        /// </summary>
        private static bool _suppressTemplate = false;
        private static readonly object _sync = new object();

        public static bool SuppressTemplate
        {
            get
            {
                lock (_sync)
                {
                    return _suppressTemplate;
                }
            }
            set
            {
                lock (_sync)
                {
                    _suppressTemplate = value;
                }
            }
        }
        // Fires if provider(s) updated
        [EventPublication("SearchProvidersUpdated", PublicationScope.Global)]
        public event EventHandler<EventArgs<BusinessEntities.SearchProvider[]>> SearchProvidersUpdated;

        // Fires when a person is selected
        [EventPublication("PersonSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;

        // Fires to reopen last ftm file
        [EventPublication("ReopenFtmFile", PublicationScope.Global)]
        public event EventHandler<EventArgs<string>> ReopenFtmFile;

        // Fires to sync/merge file from download
        [EventPublication("MergeFileFromTreeDownloadCompleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<string>> MergeFileFromTreeDownloadCompleted;

        /// <summary>
        /// Carries a provider ID cast to int; hint handlers raise it after refreshing providers so
        /// the research view switches to the provider that matches the hint source.
        /// </summary>
        [EventPublication("SearchProviderForceChanged", PublicationScope.Global)]
        public event EventHandler<EventArgs<int>> SearchProviderForceChanged;

        // Fires when sync updates have been stored in database.
        [EventPublication("DatabaseHasChanged", PublicationScope.Global)]
        public event EventHandler<EventArgs<DateTime>> DatabaseHasChanged;

        /// <summary>
        /// The component supplies the prebuilt research menu whose first item ExtendMenu binds to
        /// commands.
        /// </summary>
        public ModuleController()
        {
            this.moduleComponent = new ModuleComponent();
        }

        /// <summary>
        /// Menus are built before the activation handlers are attached, since both handlers write
        /// the Checked state of the button and menu item created here. The search, hint and
        /// thumbnail services go on the root work item so other modules can reach them, and the
        /// hint service is initialized right after registration.
        /// </summary>
        public override void Run()
        {
            this.ExtendToolStrip();
            this.ExtendMenu();

            WorkItem.Activated += WorkItem_Activated;
            WorkItem.Deactivated += WorkItem_Deactivated;

            WorkItem.RootWorkItem.Services.AddNew<SearchService, FTM.Shared.Controls.ResearchService.ISearchService>();
            WorkItem.RootWorkItem.Services.AddNew<Services.HintService, IHintService>().Initialize();
            WorkItem.RootWorkItem.Services.AddNew<ThumbnailsCache>();
        }

        /// <summary>
        /// Unchecks the view toggles and makes Research_All unavailable, so the research menu is
        /// inert while another workspace is active.
        /// </summary>
        private void WorkItem_Deactivated(object sender, EventArgs e)
        {
            _toolStripButton.Checked = false;
            _viewMenuItem.Checked = false;
            WorkItem.RootWorkItem.Commands["Research_All"].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Unavailable;
        }

        /// <summary>
        /// Records the research workspace as last used, both in application settings and, when a
        /// writable open tree exists, in the data service itself.
        /// </summary>
        private void WorkItem_Activated(object sender, EventArgs e)
        {
            Shared.Settings.Default.LastUsedWS = (int)EditTypes.Search;
            var dataService = WorkItem.Services.Get<IDataService>();
            // Writing LastVisitedWS is skipped for an absent, disposed or read-only data service.
            if (dataService != null && !dataService.IsDisposed && !dataService.IsReadOnly)
            {
                dataService.LastVisitedWS = (int)EditTypes.Search;
            }
            _toolStripButton.Checked = true;
            _viewMenuItem.Checked = true;
            WorkItem.RootWorkItem.Commands["Research_All"].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
        }

        #region Menu and ToolBar

        private void ExtendToolStrip()
        {
            _toolStripButton = new ToolStripButton(Properties.Resources.Research_ViewToolStripText, GlobalResources.ToolStripResearch);
            // The enabled state is copied once from Research_View when the button is created; the
            // AddInvoker binding routes later clicks to the command.
            _toolStripButton.Enabled = WorkItem.Commands["Research_View"].Status == CommandStatus.Enabled;
            _toolStripButton.ToolTipText = Properties.Resources.Research_ViewTooltip;
            WorkItem.Commands["Research_View"].AddInvoker(_toolStripButton, "Click");
            WorkItem.UIExtensionSites["MainToolbar"].Add(_toolStripButton);
        }

        private void ExtendMenu()
        {
            _viewMenuItem = new ToolStripMenuItem(Properties.Resources.Research_ViewMenuItemText);
            _viewMenuItem.Enabled = WorkItem.Commands["Research_View"].Status == CommandStatus.Enabled;
            // Ctrl+7 opens the research view; the display string is built from a localized prefix
            // so the menu shows the same shortcut.
            _viewMenuItem.ShortcutKeys = Keys.Control | Keys.D7;
            _viewMenuItem.ShortcutKeyDisplayString = GlobalStrings.CtrlPlus + "7";
            WorkItem.Commands["Research_View"].AddInvoker(_viewMenuItem, "Click");
            WorkItem.UIExtensionSites["ViewMenu"].Add(_viewMenuItem);
            // The first item of the component's main menu is the research menu; its dropdown items
            // are looked up by name, so renaming them in the component breaks these bindings.
            ToolStripMenuItem mItem = (ToolStripMenuItem)moduleComponent.mainMenu.Items[0];
            WorkItem.RootWorkItem.Commands["Research_All"].AddInvoker(mItem, "Click");
            WorkItem.RootWorkItem.Commands["ToggleIgnoreRecord"].AddInvoker((mItem.DropDownItems["menuIgnoreRecord"]), "Click");
            WorkItem.RootWorkItem.Commands["ViewIgnoredRecords"].AddInvoker((mItem.DropDownItems["menuViewIgnored"]), "Click");
            WorkItem.RootWorkItem.Commands["ToggleScreenScrape"].AddInvoker((mItem.DropDownItems["menuEnableClipping"]), "Click");
            WorkItem.RootWorkItem.Commands["ViewPageArchive"].AddInvoker((mItem.DropDownItems["menuCreateArchive"]), "Click");
            WorkItem.RootWorkItem.Commands["WebMerge"].AddInvoker((mItem.DropDownItems["menuMerge"]), "Click");
            WorkItem.RootWorkItem.Commands["IndexOfIndividuals"].AddInvoker((mItem.DropDownItems["menuPersonIndex"]), "Click");
            // Starts unavailable; WorkItem_Activated enables it and WorkItem_Deactivated disables
            // it again.
            WorkItem.RootWorkItem.Commands["Research_All"].Status = CommandStatus.Unavailable;
            WorkItem.UIExtensionSites["EndMenu"].Add(mItem);
        }

        #endregion

        #region Views

        /// <summary>
        /// Activates this work item, then creates CollectionWorkItem on the first call and reuses
        /// it afterwards, recording it in _wiActive so the hint handlers can target it.
        /// </summary>
        [NavigationHandler("Research_View", typeof(Properties.Resources))]
        public void ViewResearch(object sender, EventArgs e)
        {
            WorkItem.Activate();

            var wi = WorkItem.WorkItems.Get<WorkItem>("CollectionWorkItem");
            if (wi == null)
            {
                var ctrlWi = WorkItem.WorkItems.AddNew<ControlledWorkItem<CollectionController>>("CollectionWorkItem");
                ctrlWi.Run();
                wi = ctrlWi;
            }
            InstrumentationTracer.TraceEvent(TraceEventType.Information, (int)EditTypes.Search, "WebSearch.Nav", null);
            _wiActive = wi;
            wi.Activate();
        }

        #endregion

        #region Handling the login

        [CommandHandler("Login")]
        public void Login(object sender, EventArgs e)
        {
            // Forwards the Login command to the security proxy's login call with false as its
            // argument.
            WebServiceProxies.FTMSecurity.Login(false);
        }

        /// <summary>
        /// Hooks the settings manager's sync timestamp event when the open data service is a
        /// DataManager with a NextDB; otherwise nothing is hooked and _latestSyncUpdateDateTime
        /// stays null.
        /// </summary>
        [EventSubscription("FtmDatabaseOpened", ThreadOption.UserInterface)]
        public void HandleFtmDatabaseOpened(object sender, EventArgs args)
        {
            _dbSettingsManager = (WorkItem.Services.Get<IDataService>() as DataManager)?.NextDB?.DbSettingsManager;
            if (_dbSettingsManager != null)
            {
                _dbSettingsManager.LatestDateTimeLocalChanged += _dbSettingsManager_LatestDateTimeLocalChanged;
            }
        }

        private IDbSettingsManager _dbSettingsManager;
        /// <summary>
        /// Most recent local sync-update timestamp reported by the settings manager; FileMerge
        /// compares it before and after a merge to decide whether to raise DatabaseHasChanged.
        /// </summary>
        private DateTime? _latestSyncUpdateDateTime = null;

        private void _dbSettingsManager_LatestDateTimeLocalChanged(object sender, EventArgs<DateTime> e)
        {
            // A null event args object stores null, which FileMerge treats as no timestamp.
            _latestSyncUpdateDateTime = e?.Data;
        }

        /// <summary>
        /// Unhooks the timestamp handler and forgets the timestamp so the next tree does not
        /// inherit it, then terminates both research work items and closes any open
        /// exact-duplicates window.
        /// </summary>
        [EventSubscription("FtmDatabaseClosed", ThreadOption.UserInterface)]
        public void OnFtmDatabaseClosed(object sender, EventArgs eventArgs)
        {
            if (_dbSettingsManager != null)
            {
                _dbSettingsManager.LatestDateTimeLocalChanged -= _dbSettingsManager_LatestDateTimeLocalChanged;
                _dbSettingsManager = null;
            }
            _latestSyncUpdateDateTime = null;

            // Clearing _wiActive makes an in-flight ViewHint skip its display step when its await
            // completes.
            _wiActive = null;
            var wi = WorkItem.WorkItems.Get("CollectionWorkItem");
            wi?.Terminate();
            wi = WorkItem.WorkItems.Get("DetailsWorkItem");
            wi?.Terminate();

            var dlg = WorkItem.Items.Get("PeopleFindExactDuplicates");
            if (dlg != null)
            {
                (dlg as FTM.UI.ExDuplicates.ExactDuplicates).Close();
            }
        }


        #endregion

        #region Hint viewing

        /// <summary>
        /// The three hint subscriptions differ only in the provider they pass to ViewHint.
        /// </summary>
        [EventSubscription("HintSelected", ThreadOption.UserInterface)]
        public void OnViewHint(object sender, EventArgs<PersonID> e)
        {
            ViewHint(e.Data, HintProvider.VitalRecordsHint);
        }

        [EventSubscription("FamilySearchHintSelected", ThreadOption.UserInterface)]
        public void OnViewFamilySearchHint(object sender, EventArgs<PersonID> e)
        {
            ViewHint(e.Data, HintProvider.FamilySearchHint);
        }

        [EventSubscription("FindmypastHintSelected", ThreadOption.UserInterface)]
        public void OnViewFindmypastHint(object sender, EventArgs<PersonID> e)
        {
            ViewHint(e.Data, HintProvider.FindmypastHint);
        }
        /// <summary>
        /// Opens the research view, forces the provider that matches the hint source, fetches the
        /// hint and hands it to the active collection work item. The work item is captured before
        /// Research_View runs; if none existed yet, the one created meanwhile is adopted after the
        /// await. The hint is shown only if that work item is still _wiActive, so a tree closed
        /// during the fetch drops the result. A cancelled hint request is ignored.
        /// </summary>
        public async void ViewHint(PersonID personId, HintProvider hintProviderType)
        {
            var wi = _wiActive;

            WorkItem.Commands["ViewPrepareData"].Execute();
            WorkItem.Commands["Research_View"].Execute();
            WorkItem.Commands["ViewPrepareData"].Execute();

            var hintService = HintService;
            var person = DataService.People.Get(personId);

            // Held true across the provider refresh and the hint fetch, and reset at the end of
            // the method.
            SuppressTemplate = true;
            try
            {
            
            // ensure the correct provider gets chosen later on
            await UpdateSearchProviders();
            // Raised only after the awaited refresh, so the provider list already holds the
            // provider being forced; the hint provider is mapped through
            // GetSearchProviderIdByHintProvider and sent as its int value.
            SearchProviderForceChanged.Raise(this, new EventArgs<int>((int)GetSearchProviderIdByHintProvider(hintProviderType)));

            if (hintService != null)
            {
                try
                {
                    var hint = await hintService.GetHintAsync(
                        hintProviderType,
                        person,
                        HintPriority.Normal,
                        HintRequestSource.Tagging
                        );
                    // When no collection work item existed before, the one ViewResearch created
                    // during Research_View is taken here.
                    if (wi == null && _wiActive != null)
                    {
                        wi = _wiActive;
                    }
                    if (wi == _wiActive && wi != null)
                    {
                        // Example: for FamilySearchHint the person goes under SelectedPerson, the
                        // hint under CurrentFamilySearchHint, and ViewFamilySearchHint is then
                        // executed.
                        wi.State["SelectedPerson"] = person;
                        wi.State[GetHintStateName(hintProviderType)] = hint;
                        wi.Commands[GetDisplayHintCommandName(hintProviderType)].Execute();
                    }
                }
                catch (OperationCanceledException)
                {
                    // silent
                }
            }

            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            finally
            {
                SuppressTemplate = false;
            }
            InstrumentationTracer.TraceEvent(TraceEventType.Information, (int)EditTypes.Search, "WebSearch.ViewHints", null);
        }

        /// <summary>
        /// Same provider refresh and force as ViewHint, pinned to the FamilySearchHint provider;
        /// the person is then placed in SelectedPerson state and the historical-records command
        /// runs on the active collection work item.
        /// </summary>
        [EventSubscription("FamilySearchHistoricalRecordSelected", ThreadOption.UserInterface)]
        public async void OnViewFamilySearchHistoricalRecord(object sender, EventArgs<PersonID> e)
        {
            WorkItem.Commands["Research_View"].Execute();
            await UpdateSearchProviders();
            SearchProviderForceChanged.Raise(this, new EventArgs<int>((int)GetSearchProviderIdByHintProvider(HintProvider.FamilySearchHint)));

            _wiActive.State["SelectedPerson"] = DataService.People.Get(e.Data);
            _wiActive.Commands["ViewFamilySearchHistoricalRecords"].Execute();
        }

        /// <summary>
        /// Mirrors the historical-record handler but executes the ordinance-request command.
        /// </summary>
        [EventSubscription("ViewFamilySearchOrdinanceRequestSelected", ThreadOption.UserInterface)]
        public async void OnViewFamilySearchOrdinanceRequest(object sender, EventArgs<PersonID> e)
        {
            WorkItem.Commands["Research_View"].Execute();
            await UpdateSearchProviders();
            SearchProviderForceChanged.Raise(this, new EventArgs<int>((int)GetSearchProviderIdByHintProvider(HintProvider.FamilySearchHint)));

            _wiActive.State["SelectedPerson"] = DataService.People.Get(e.Data);
            _wiActive.Commands["ViewFamilySearchOrdinanceRequest"].Execute();
        }

        #region provider helper
        /// <summary>
        /// Maps each hint source to the search provider ID used when forcing the research view's
        /// provider; any other enum value throws NotImplementedException, as in the two lookups
        /// below.
        /// </summary>
        private WebServiceProxies.SearchService.ClientSearchServiceAPI3.SearchProviderID GetSearchProviderIdByHintProvider(HintProvider hintProvider)
        {
            switch (hintProvider)
            {
                case HintProvider.VitalRecordsHint:
                    return WebServiceProxies.SearchService.ClientSearchServiceAPI3.SearchProviderID.Ancestry;
                case HintProvider.FamilySearchHint:
                    return WebServiceProxies.SearchService.ClientSearchServiceAPI3.SearchProviderID.FamilySearch;
                case HintProvider.FindmypastHint:
                    return WebServiceProxies.SearchService.ClientSearchServiceAPI3.SearchProviderID.Findmypast;
                default:
                    throw new NotImplementedException("please implement logic for new provider");
            }
        }
        /// <summary>
        /// Work item state key under which ViewHint stores the fetched hint for each provider.
        /// </summary>
        private string GetHintStateName(HintProvider hintProvider)
        {
            switch (hintProvider)
            {
                case HintProvider.VitalRecordsHint:
                    return "CurrentHint";
                case HintProvider.FamilySearchHint:
                    return "CurrentFamilySearchHint";
                case HintProvider.FindmypastHint:
                    return "CurrentFindmypastHint";
                default:
                    throw new NotImplementedException("please implement logic for new provider");
            }
        }
        /// <summary>
        /// Command executed on the collection work item to display the stored hint for each
        /// provider.
        /// </summary>
        private string GetDisplayHintCommandName(HintProvider hintProvider)
        {
            switch (hintProvider)
            {
                case HintProvider.VitalRecordsHint:
                    return "ViewHint";
                case HintProvider.FamilySearchHint:
                    return "ViewFamilySearchHint";
                case HintProvider.FindmypastHint:
                    return "ViewFindmypastHint";
                default:
                    throw new NotImplementedException("please implement logic for new provider");
            }
        }
        /// <summary>
        /// Passing true makes the service lookup required, so an unregistered service surfaces as
        /// an exception rather than null; the null-conditional operators only cover an absent work
        /// item or service collection.
        /// </summary>
        private IHintService HintService => WorkItem?.Services?.Get<IHintService>(true);
        private IDataService DataService => WorkItem?.Services?.Get<IDataService>(true);
        #endregion

        #endregion

        #region GetSearchProviders
        /// <summary>
        /// Asks the search service for providers; on success it broadcasts them and registers the
        /// first as the work item's current SearchProvider service. An empty list is still
        /// broadcast but leaves the previous registration in place, and a failed request does
        /// nothing.
        /// </summary>
        [CommandHandler("GetSearchProviders")]
        public void OnGetSearchProviders(object sender, EventArgs e)
        {

            var svc = WorkItem.Services.Get<FTM.Shared.Controls.ResearchService.ISearchService>(true);
            svc.GetProviders((success, p) =>
            {
                if (success)
                {
                    // Each shared-control provider is cast to the business-entity type that the
                    // event carries.
                    var arr = (new System.Collections.Generic.List<FTM.Shared.Controls.ResearchService.SearchProvider>(p)).ConvertAll(prov => (BusinessEntities.SearchProvider)prov).ToArray();
                    SearchProvidersUpdated.Raise(this, new EventArgs<BusinessEntities.SearchProvider[]>(arr));
                    if (arr.Length > 0)
                    {
                        // The old registration is removed before adding, so the new first provider
                        // replaces it instead of colliding with it.
                        WorkItem.Services.Remove<BusinessEntities.SearchProvider>();
                        WorkItem.Services.Add<BusinessEntities.SearchProvider>(arr[0]);
                    }
                }
            });
        }

        /// <summary>
        /// Clears the search service's providers and drops the registered current provider.
        /// </summary>
        [CommandHandler("RemoveSearchProviders")]
        public void OnRemoveSearchProviders(object sender, EventArgs e)
        {
            var svc = WorkItem.Services.Get<FTM.Shared.Controls.ResearchService.ISearchService>(true);
            svc.RemoveProviders();
            WorkItem.Services.Remove<BusinessEntities.SearchProvider>();
        }

        #endregion
        #region Find Duplicate People

        [CommandHandler("FindDuplicatePeople")]
        public void LaunchFindDuplicatePeopleDialog(object sender, EventArgs e)
        {
            FindDuplicates(false);
            // After the launch, forces a full blocking collection with one-time large object heap
            // compaction; the second Collect reclaims objects whose finalizers ran in between, and
            // the compaction mode reverts to default after that collection.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }

        #region Conversion helper
        /// <summary>
        /// Transform device independent units to pixels
        /// </summary>
        public void TransformToPixels(double unitX, double unitY, out int pixelX, out int pixelY)
        {
            // Scales by the screen DPI over 96, the WPF unit density; DpiX is a float, so the
            // division keeps its fraction. At 144 DPI a 400-unit width becomes (int)(1.5 * 400) =
            // 600 pixels, with any remainder dropped by the cast.
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                pixelX = (int)(g.DpiX / 96 * unitX);
                pixelY = (int)(g.DpiY / 96 * unitY);
            }
        }
        /// <summary>
        /// Inverse of TransformToPixels using the same screen DPI: at 144 DPI, 250 pixels becomes
        /// 250 / 1.5 = 166.67 units.
        /// </summary>
        public void TransformToUnit(int pixelX, int pixelY, out double unitX, out double unitY)
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                unitX = (pixelX / (g.DpiX / 96));
                unitY = (pixelY / (g.DpiY / 96));
            }
        }

        #endregion



        /// <summary>
        /// Opens the exact-duplicates WPF window or brings an existing one forward. While it is
        /// open, a command publication service is registered on this work item and a thread-exit
        /// handler is hooked; FindExactDuplicate_WindowClosed undoes both.
        /// </summary>
        [CommandHandler("FindExactDuplicatePeople")]
        public void LaunchFindExactDuplicatePeopleDialog(object sender, EventArgs e)
        {
            InstrumentationTracer.TraceEvent(TraceEventType.Information, (int)EditTypes.PeopleList, "People.FindExactDuplicates", null);

            var obj = this.WorkItem.Items.Get("PeopleFindExactDuplicates") as ExactDuplicates;
            if (obj != null)
            {
                obj.Activate();
                return;
            }

            // Hooked so that application shutdown closes the window through the normal closing
            // path.
            System.Windows.Forms.Application.ThreadExit += FindExactDuplicate_Application_ThreadExit;

            var dbProvider = WorkItem.Services.Get<IFtmDatabaseNext>();
            var dataService = WorkItem.Services.Get<IDataService>();

            // Created per window; FindExactDuplicate_WindowClosed removes and disposes it, so only
            // one window at a time may own it.
            var cmdPublicationSvc = new FTM.Research.Services.FtmCommandPublicationService(dataService.Facts);
            WorkItem.Services.Add<FtmCommandPublicationService>(cmdPublicationSvc);

            var vm = new FTM.UI.ExDuplicates.ExactDuplicatesViewModel(
                dbProvider.Storage.IDatabaseManager(),
                dataService,
                new FtmObjectNavigator(WorkItem.RootWorkItem, cmdPublicationSvc),
                dbProvider,
                cmdPublicationSvc);

            var view = new FTM.UI.ExDuplicates.ExactDuplicates() { DataContext = vm };
            // OwnerWindow is set after construction because the view model has to exist first to
            // become the view's DataContext.
            vm.OwnerWindow = view;

            view.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            int pixelX;
            int pixelY;
            // Height and Width are passed with the outputs swapped to match, so pixelY receives
            // the height and pixelX the width in pixels.
            TransformToPixels(view.Height, view.Width, out pixelY, out pixelX);
            // Centers the window over the main form in pixels, then converts back to units for
            // WPF. Example at 144 DPI: form at (100, 50) sized 1200 x 800, window 600 x 400 units
            // = 900 x 600 pixels; X = 100 + (1200 - 900) / 2 = 250, Y = 50 + (800 - 600) / 2 =
            // 150, giving Left 166.67 and Top 100.
            System.Drawing.Point loc = new System.Drawing.Point(
            (FTMApplicationContext.Instance.MainForm.Location.X + (FTMApplicationContext.Instance.MainForm.Width - pixelX) / 2),
            (FTMApplicationContext.Instance.MainForm.Location.Y + (FTMApplicationContext.Instance.MainForm.Height - pixelY) / 2));
            double unitX;
            double unitY;
            TransformToUnit(loc.X, loc.Y, out unitX, out unitY);
            view.Left = unitX;
            view.Top = unitY;
            view.Show();
            // Cleanup is tied to Closing, so it runs before the window is gone, also when the
            // thread-exit handler or OnFtmDatabaseClosed calls Close.
            view.Closing += FindExactDuplicate_WindowClosed;

            try
            {
                // The key lets a later launch reactivate this window and lets OnFtmDatabaseClosed
                // and the thread-exit handler find it; an exception from the add is swallowed and
                // the window stays open.
                this.WorkItem.Items.Add(view, "PeopleFindExactDuplicates");
            }
            catch { }
        }

        /// <summary>
        /// Removes and disposes the publication service registered at launch, drops the window from
        /// Items and unhooks the thread-exit handler. GlobalRefresh is raised only for a user
        /// close, not during application shutdown.
        /// </summary>
        private void FindExactDuplicate_WindowClosed(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var cmdPublicationSvc = WorkItem.Services.Get<FtmCommandPublicationService>();
            WorkItem.Services.Remove<FtmCommandPublicationService>();
            cmdPublicationSvc.Dispose();

            WorkItem.Items.Remove(sender);

            System.Windows.Forms.Application.ThreadExit -= FindExactDuplicate_Application_ThreadExit;

            if (!_findExactDuplicateProcessingOnAppThreadExit)
            {
                this.GlobalRefresh.Raise(this, EventArgs.Empty);
            }
            
        }

        /// <summary>
        /// True only while FindExactDuplicate_Application_ThreadExit is closing the window, so the
        /// closing handler skips the refresh on shutdown.
        /// </summary>
        private bool _findExactDuplicateProcessingOnAppThreadExit = false;

        private void FindExactDuplicate_Application_ThreadExit(object sender, EventArgs e)
        {
            var obj = this.WorkItem.Items.Get("PeopleFindExactDuplicates") as ExactDuplicates;
            if (obj != null)
            {
                // Close raises Closing synchronously, so the closing handler sees the flag before
                // it is reset.
                _findExactDuplicateProcessingOnAppThreadExit = true;
                obj.Close();
                _findExactDuplicateProcessingOnAppThreadExit = false;
            }
        }

        [CommandHandler("QuickFindDuplicatePeople")]
        public void LaunchQuickFindDuplicatePeopleDialog(object sender, EventArgs e)
        {
            FindDuplicates(true);
        }

        /// <summary>
        /// Activates an existing form and returns if there is one. Otherwise hooks thread exit,
        /// offers a backup when the setting allows, then creates the form centered over the main
        /// window and stores it under findDuplicatePeople.
        /// </summary>
        private void FindDuplicates(bool useQuickSearch)
        {
            InstrumentationTracer.TraceEvent(TraceEventType.Information, (int)EditTypes.PeopleList, "People.FindDuplicates", null);

            var obj = this.WorkItem.Items.Get(findDuplicatePeople) as FindDuplicatePeople;
            if (obj != null)
            {
                obj.Activate();
                return;
            }

            System.Windows.Forms.Application.ThreadExit += new EventHandler(Application_ThreadExit);

            // The prompt appears only when the ShowBackupWarningDialog setting is on, and the
            // backup runs only when the dialog returns true.
            if (FTM.Shared.Settings.Default.ShowBackupWarningDialog && base.WorkItem.Services.Get<IFTMMessageBoxService>().ShowBackupWarningDialog())
            {
                base.WorkItem.Commands["BackupFtmDatabase"].Execute();
            }

            // The callback lets the form remove itself from Items under the same key.
            FindDuplicatePeople form = new FindDuplicatePeople(useQuickSearch, () => RemoveFromWorkItem<FindDuplicatePeople>(findDuplicatePeople));
            form.StartPosition = FormStartPosition.Manual;
            // WinForms coordinates are already pixels, so no DPI conversion is needed; a 600-wide
            // form over a 1200-wide main window at X 100 lands at 100 + (1200 - 600) / 2 = 400.
            form.Location = new Point(
                (FTMApplicationContext.Instance.MainForm.Location.X + (FTMApplicationContext.Instance.MainForm.Width - form.Width) / 2),
                (FTMApplicationContext.Instance.MainForm.Location.Y + (FTMApplicationContext.Instance.MainForm.Height - form.Height) / 2));
            form.FormClosed += new FormClosedEventHandler(FindDuplicate_FormClosed);

            try
            {
                this.WorkItem.Items.Add(form, findDuplicatePeople);
            }
            catch { }
        }

        /// <summary>
        /// On application thread exit, closes a still-open find-duplicates form and calls the
        /// closed handler directly with null event args.
        /// </summary>
        private void Application_ThreadExit(object sender, EventArgs e)
        {

            FindDuplicatePeople form = this.WorkItem.Items.Get(findDuplicatePeople) as FindDuplicatePeople;
            if (form != null)
            {
                form.Close();
                FindDuplicate_FormClosed(form, null);
            }
        }

        /// <summary>
        /// Removes the item stored under key when one of type T is present; a missing entry leaves
        /// Items unchanged.
        /// </summary>
        private void RemoveFromWorkItem<T>(string key)
        {
            T obj = this.WorkItem.Items.Get<T>(key);
            if (obj != null)
            {
                this.WorkItem.Items.Remove(obj);
            }
        }

        /// <summary>
        /// Drops the form from Items, disposes it and unhooks the thread-exit handler, then raises
        /// GlobalRefresh so other views reload data the form may have changed.
        /// </summary>
        private void FindDuplicate_FormClosed(object sender, FormClosedEventArgs e)
        {
            WorkItem.Items.Remove(sender);

            (sender as FindDuplicatePeople).Dispose();
            System.Windows.Forms.Application.ThreadExit -= Application_ThreadExit;
            this.GlobalRefresh.Raise(this, EventArgs.Empty);
        }

        #endregion

        #region File Merge

        /// <summary>
        /// Merges another genealogy file with quick duplicate search on in the wizard. Files other
        /// than .ftm are imported into a temporary database; .ftm files are opened directly unless
        /// they are the tree already open. The source file is marked read-only while the wizard
        /// runs, and its attributes are restored afterwards.
        /// </summary>
        [CommandHandler("QuickFileMerge")]
        public void FileQuickMerge(object sender, EventArgs e)
        {
            // Switches to the plan view before any dialog appears.
            WorkItem.Commands["Plan_View"].Execute();

            // This prompt is shown regardless of the ShowBackupWarningDialog setting.
            if (base.WorkItem.Services.Get<IFTMMessageBoxService>().ShowBackupWarningDialog())
            {
                base.WorkItem.Commands["BackupFtmDatabase"].Execute();
            }

            // ask user to browse to genealogy file
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter =
                    GlobalStrings.AllGenealogyFiles + " (*.ftm,*.ftw,*.fbk,*.paf,*.ged,*.gdz,*.leg,*.fdb)|*.ftm;*.ftw;*.fbk;*.paf;*.ged;*.gdz;*.leg;*.fdb|" +
                    "Family Tree Maker (*.ftm,*.ftw,*.fbk)|*.ftm;*.ftw;*.fbk|" +
                    "Personal Ancestral File (*.paf)|*.paf|" +
                    "Legacy (*.leg,*.fdb)|*.leg;*.fdb|" +
                    "GEDCOM (*.ged)|*.ged|" +
                    "GEDZIP (*.gdz)|*.gdz";

                // The wizard is created before the file dialog so it exists on every path; it is
                // removed and disposed at the end even when the user cancels.
                var merge = WorkItem.Items.AddNew<FTM.Research.Views.MergeWizard>();
                merge.UseQuickSearchDuplicates = true;

                StringBuilder sbError = new StringBuilder();
                using (new PublishBehavior(this, this.WorkItem))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        string tempDirectory = "";
                        IDataService dataService = null;

                        // The extension test ignores case, so .FTM also takes the direct path,
                        // while .ftw and .fbk go through import like GEDCOM files.
                        if (String.Compare(System.IO.Path.GetExtension(dlg.FileName), ".ftm", true) != 0)
                        {
                            // assume this is a gedcom,paf, or leg file and import it
                            ImportDialog impDlg = new ImportDialog(dlg.FileName);
                            // A failed import records the import's critical error; the temporary
                            // directory is kept for cleanup either way.
                            if (impDlg.RunImport())
                            {
                                dataService = new DataManager(impDlg.DbProvider);
                            }
                            else
                            {
                                sbError.AppendLine(impDlg.CriticalError);
                            }
                            tempDirectory = impDlg.TempDirectory;
                        }
                        else
                        {
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            IFtmFileDatabase ftmDatabase = null;
                            try
                            {
                                ftmDatabase = DbProviderFactory.Default.CreateStorageProvider(dlg.FileName);

                                // check to see if the file is already open in the application, if so just display the current state
                                if (WorkItem.Services.Get<IDataService>(true).FileName != ftmDatabase.FileName && ftmDatabase.Open())
                                {
                                    dataService = new DataManager(DbProviderFactory.Default.CreateDataProvider(ftmDatabase, true));
                                }
                                else
                                {
                                    sbError.AppendLine(GlobalStrings.FileAlreadyOpen1 + "\r\n\r\n");
                                    sbError.AppendLine(string.Format(GlobalStrings.FileAlreadyOpen2, dlg.FileName));
                                    ftmDatabase.Close();
                                }
                            }
                            catch (System.Data.SQLite.SQLiteException)
                            {
                                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                                sbError.AppendLine(
                                    string.Format(GlobalStrings.FailedToOpenFile, dlg.FileName) +
                                    "\r\n\r\n" +
                                    "Earlier file versions must be opened and converted to the new format before they can be merged.");
                                ftmDatabase?.Close();
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                                sbError.AppendLine(
                                    string.Format(GlobalStrings.FailedToOpenFile, dlg.FileName) +
                                    "\r\n\r\n" +
                                    ex.Message + "\r\n" +
                                    "Earlier file versions must be opened and converted to the new format before they can be merged.");
                                ftmDatabase?.Close();
                            }

                        }

                        if (dataService != null)
                        {
                            // SetAttributes with ReadOnly replaces every attribute with ReadOnly
                            // alone, so the original set is saved here and written back after the
                            // wizard; for example, an Archive file becomes ReadOnly only, then
                            // Archive again.
                            FileAttributes origFileAttributes = File.GetAttributes(dlg.FileName);
                            // Stays false when access is denied, so no restore is attempted for a
                            // file whose attributes never changed.
                            bool madeReadOnly = false;
                            try
                            {
                                // in addition to set the file access mode to ReadOnly, it was tested also by 
                                // switching the DataStorageMode to ReadOnly. In referencing an FTM file, these 
                                // two circumstances do not work properly. For further details, please refer to JIRA ticket DATA-1681.
                                File.SetAttributes(dlg.FileName, FileAttributes.ReadOnly);
                                madeReadOnly = true;
                            }
                            catch (System.UnauthorizedAccessException) { }

                            // The wizard gets the source tree through MergeFile; it is cleared
                            // once the modal dialog returns, so the wizard no longer holds the
                            // data service that is about to be closed.
                            merge.MergeFile = dataService;
                            merge.SourceFileName = dlg.FileName;


                            using (new PublishBehavior(this, this.WorkItem))
                            { merge.ShowDialog(); }

                            // Teardown order: detach the source from the wizard, reset its sort
                            // options, close its storage and database, then restore the file
                            // attributes.
                            merge.MergeFile = null;
                            // restore the initial sort options
                            (dataService as DataManager).Settings.ResetSortOptions();

                            (dataService as DataManager).NextDB.Storage.Close();
                            (dataService as DataManager).NextDB.Close();
                            dataService = null;
                            WorkItem.Services.Get<IDataService>(true);
                            if (madeReadOnly)
                            {
                                // restore read/write attributes
                                File.SetAttributes(dlg.FileName, origFileAttributes);
                            }
                        }
                        else if (!String.IsNullOrEmpty(sbError.ToString().Trim()))
                        {
                            // Errors are shown only when no source tree was opened and some
                            // message text was collected.
                            System.Windows.Forms.MessageBox.Show(sbError.ToString(), GlobalStrings.ErrorCaption);
                        }
                        // clean up any imported gedcom file in temp directory
                        if (System.IO.Directory.Exists(tempDirectory))
                        {
                            // Only the import path sets a temporary directory; it is deleted
                            // recursively and any failure to delete is ignored.
                            try
                            {
                                System.IO.Directory.Delete(tempDirectory, true);
                            }
                            catch { }
                        }
                    }
                }

                // Completed is read after the file dialog scope ends, so a cancelled dialog or a
                // failed open skips the refresh.
                if (merge.Completed)
                {
                    OnMergeComplete();
                }

                WorkItem.Items.Remove(merge);
                merge.Dispose();
            }
        }

        #endregion

        #region File Merge
        /// <summary>
        /// Merge two files.
        /// </summary>
        [CommandHandler("FileMerge")]
        public void FileMerge(object sender, EventArgs e)
        {
            // Same flow as FileQuickMerge, but with the before-merge backup prompt, a guarded
            // import, validation of the incoming tree and a DatabaseHasChanged notice when the
            // sync timestamp moves during the merge.
            WorkItem.Commands["Plan_View"].Execute();

            if (base.WorkItem.Services.Get<IFTMMessageBoxService>().ShowBackupBeforeMergeWarningDialog())
            {
                base.WorkItem.Commands["BackupFtmDatabase"].Execute();
            }

            InstrumentationTracer.TraceEvent(TraceEventType.Information, (int)EditTypes.PeopleList, "App.MergeLaunch", null);
            // Snapshot of the sync timestamp, compared after a completed merge to tell whether the
            // merge stored new sync updates.
            var prevDateTime = this._latestSyncUpdateDateTime;

            // ask user to browse to genealogy file
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Filter =
                    GlobalStrings.AllGenealogyFiles + " (*.ftm,*.ftw,*.fbk,*.paf,*.ged,*.gdz,*.leg,*.fdb)|*.ftm;*.ftw;*.fbk;*.paf;*.ged;*.gdz;*.leg;*.fdb|" +
                    "Family Tree Maker (*.ftm,*.ftw,*.fbk)|*.ftm;*.ftw;*.fbk|" +
                    "Personal Ancestral File (*.paf)|*.paf|" +
                    "Legacy (*.leg,*.fdb)|*.leg;*.fdb|" +
                    "GEDCOM (*.ged)|*.ged|" +
                    "GEDZIP (*.gdz)|*.gdz";

                var merge = WorkItem.Items.AddNew<FTM.Research.Views.MergeWizard>();

                StringBuilder sbError = new StringBuilder();
                using (new PublishBehavior(this, this.WorkItem))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        string tempDirectory = "";
                        IDataService dataService = null;

                        if (String.Compare(System.IO.Path.GetExtension(dlg.FileName), ".ftm", true) != 0)
                        {
                            // assume this is a gedcom,paf, or leg file and import it
                            ImportDialog impDlg = new ImportDialog(dlg.FileName);
                            // Import exceptions are caught here and reported with the file name
                            // instead of ending the command.
                            try
                            {
                                if (impDlg.RunImport())
                                {
                                    dataService = new DataManager(impDlg.DbProvider);
                                }
                                else
                                {
                                    sbError.AppendLine(impDlg.CriticalError);
                                }
                                tempDirectory = impDlg.TempDirectory;
                            }
                            catch (Exception ex)
                            {
                                sbError.AppendLine(GlobalStrings.ImportErrorWhileImportingFile + " " + dlg.FileName + "\r\n\r\n" + ex.Message);
                            }
                        }
                        else
                        {
                            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                            IFtmFileDatabase ftmDatabase = null;
                            try
                            {
                                ftmDatabase = DbProviderFactory.Default.CreateStorageProvider(dlg.FileName);

                                // check to see if the file is already open in the application, if so just display the current state
                                if (WorkItem.Services.Get<IDataService>(true).FileName != ftmDatabase.FileName && ftmDatabase.Open())
                                {
                                    dataService = new DataManager(DbProviderFactory.Default.CreateDataProvider(ftmDatabase, true));
                                }
                                else
                                {
                                    sbError.AppendLine(GlobalStrings.FileAlreadyOpen1 + "\r\n\r\n");
                                    sbError.AppendLine(string.Format(GlobalStrings.FileAlreadyOpen2, dlg.FileName));
                                    ftmDatabase.Close();
                                }
                            }
                            catch (System.Data.SQLite.SQLiteException)
                            {
                                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                                sbError.AppendLine(
                                    string.Format(GlobalStrings.FailedToOpenFile, dlg.FileName) +
                                    "\r\n\r\n" +
                                    "Earlier file versions must be opened and converted to the new format before they can be merged.");
                                ftmDatabase?.Close();
                            }
                            catch (Exception ex)
                            {
                                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                                sbError.AppendLine(
                                    string.Format(GlobalStrings.FailedToOpenFile, dlg.FileName) +
                                    "\r\n\r\n" +
                                    ex.Message + "\r\n" +
                                    "Earlier file versions must be opened and converted to the new format before they can be merged.");
                                ftmDatabase?.Close();
                            }
                        }

                        if (dataService != null)
                        {
                            FileAttributes origFileAttributes = File.GetAttributes(dlg.FileName);

                            bool madeReadOnly = false;
                            bool abort = false;
                            // ValidateTree runs before the file is marked read-only; a validation
                            // failure lands in the generic catch, which shows a file access error
                            // and sets abort so the wizard never opens. Access denied while
                            // setting attributes is ignored and the merge proceeds.
                            try
                            {
                                // before merging make sure the incoming file is a valid FTM tree
                                ValidateTree(dataService);

                                // in addition to set the file access mode to ReadOnly, it was tested also by 
                                // switching the DataStorageMode to ReadOnly. In referencing an FTM file, these 
                                // two circumstances do not work properly. For further details, please refer to JIRA ticket DATA-1681.
                                File.SetAttributes(dlg.FileName, FileAttributes.ReadOnly);
                                madeReadOnly = true;
                            }
                            catch (UnauthorizedAccessException) { }
                            catch (Exception exc)
                            {
                                System.Windows.Forms.MessageBox.Show(
                                    GlobalStrings.FileAccessError + ": " + dlg.FileName + "\r\n\r\n" + exc.Message, GlobalStrings.ErrorCaption,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                abort = true;
                            }

                            // On abort the wizard is skipped, but the temporary directory cleanup
                            // below still runs.
                            if (!abort)
                            {
                                merge.MergeFile = dataService;
                                merge.SourceFileName = dlg.FileName;
                                using (new PublishBehavior(this, this.WorkItem))
                                { merge.ShowDialog(); }
                                merge.MergeFile = null;
                                // restore the initial sort options
                                (dataService as DataManager).Settings.ResetSortOptions();
                                (dataService as DataManager).NextDB.Close();
                                dataService = null;
                                WorkItem.Services.Get<IDataService>(true);
                                // Restoring attributes is wrapped so a failure here does not stop
                                // the remaining cleanup.
                                if (madeReadOnly)
                                {
                                    // restore read/write attributes
                                    try { File.SetAttributes(dlg.FileName, origFileAttributes); } catch (Exception) { }
                                }
                            }
                            else
                            {
                                (dataService as DataManager).NextDB.Storage.Close();
                                (dataService as DataManager).NextDB.Close();
                                dataService = null;
                            }
                        }
                        else if (!String.IsNullOrEmpty(sbError.ToString().Trim()))
                        {
                            System.Windows.Forms.MessageBox.Show(sbError.ToString(), GlobalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        // clean up any imported gedcom file in temp directory
                        if (System.IO.Directory.Exists(tempDirectory))
                        {
                            try
                            {
                                System.IO.Directory.Delete(tempDirectory, true);
                            }
                            catch { }
                        }
                    }
                }

                // DatabaseHasChanged is raised only if a timestamp exists and differs from the
                // snapshot. Example: null before and a value after raises with that value; the
                // same value before and after raises nothing.
                if (merge.Completed)
                {
                    OnMergeComplete();
                    if (this._latestSyncUpdateDateTime != null)
                        if (this._latestSyncUpdateDateTime != prevDateTime)
                            this.DatabaseHasChanged?.Invoke(this, new EventArgs<DateTime>(this._latestSyncUpdateDateTime.Value));
                }

                WorkItem.Items.Remove(merge);
                merge.Dispose();
            }
        }

        /// <summary>
        /// Rejects a tree with no people or with fewer than two facts by throwing
        /// FileFormatException; a null service or collection counts as zero. Example: 3 people and
        /// 1 fact fails the fact check.
        /// </summary>
        private void ValidateTree(IDataService dataService)
        {
            if ((dataService?.People?.Count ?? 0) < 1)
            {
                throw new FileFormatException(GlobalStrings.IllegalPersonsCount);
            }
            if ((dataService?.Facts?.Count ?? 0) < 2)
            {
                throw new FileFormatException(GlobalStrings.IllegalFactsCount);
            }
        }

        /// <summary>
        /// Traces the merge and broadcasts GlobalRefresh; exceptions from subscribers are swallowed
        /// so a failing listener cannot end the merge command.
        /// </summary>
        void OnMergeComplete()
        {
            InstrumentationTracer.TraceEvent(TraceEventType.Information, 0, "App.Merge", null);
            try
            {
                this.GlobalRefresh.Raise(this, new EventArgs());
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Merges a downloaded tree whose path arrives in the event. There is no file dialog and no
        /// same-file check, and the wizard shows the file name without folder or extension. On
        /// completion the current project is reopened; MergeFileFromTreeDownloadCompleted is raised
        /// in every case, including failure and cancel.
        /// </summary>
        [EventSubscription("MergeFileFromTreeDownload", ThreadOption.UserInterface)]
        public void FileMergeForTreeDownload(Object sender, EventArgs<String> e)
        {
            if (base.WorkItem.Services.Get<IFTMMessageBoxService>().ShowBackupWarningDialog())
            {
                base.WorkItem.Commands["BackupFtmDatabase"].Execute();
            }

            var merge = WorkItem.Items.AddNew<FTM.Research.Views.MergeWizard>();
            StringBuilder sbError = new StringBuilder();

            IDataService dataService = null;

            IFtmFileDatabase ftmDatabase = null;
            try
            {
                ftmDatabase = DbProviderFactory.Default.CreateStorageProvider(e.Data);

                // A failed Open reports the already-open message, as in the file dialog paths.
                if (ftmDatabase.Open())
                {
                    dataService = new DataManager(DbProviderFactory.Default.CreateDataProvider(ftmDatabase, true));
                }
                else
                {
                    sbError.AppendLine(GlobalStrings.FileAlreadyOpen1 + "\r\n\r\n");
                    sbError.AppendLine(string.Format(GlobalStrings.FileAlreadyOpen2, e.Data));
                    ftmDatabase.Close();
                }
            }
            catch (System.Data.SQLite.SQLiteException)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                sbError.AppendLine(
                    string.Format(GlobalStrings.FailedToOpenFile, e.Data) +
                    "\r\n\r\n" +
                    "Earlier file versions must be opened and converted to the new format before they can be merged.");
                ftmDatabase?.Close();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Arrow;
                sbError.AppendLine(
                    string.Format(GlobalStrings.FailedToOpenFile, e.Data) +
                    "\r\n\r\n" +
                    ex.Message + "\r\n" +
                    "Earlier file versions must be opened and converted to the new format before they can be merged.");
                ftmDatabase?.Close();
            }

            if (dataService != null)
            {
                FileAttributes origFileAttributes = File.GetAttributes(e.Data);
                bool madeReadOnly = false;
                try
                {
                    File.SetAttributes(e.Data, FileAttributes.ReadOnly);
                    madeReadOnly = true;
                }
                catch (UnauthorizedAccessException) { }

                merge.MergeFile = dataService;
                // Example: a path ending in tree1.ftm is shown as tree1.
                merge.SourceFileName = Path.GetFileNameWithoutExtension(e.Data);
                using (new PublishBehavior(this, this.WorkItem)) { merge.ShowDialog(); }

                // Teardown closes both storage and database before the read-only attribute is
                // reverted.
                merge.MergeFile = null;
                (dataService as DataManager).NextDB.Storage.Close();
                (dataService as DataManager).NextDB.Close();
                dataService = null;
                WorkItem.Services.Get<IDataService>(true);
                if (madeReadOnly)
                {
                    // restore read/write attributes
                    File.SetAttributes(e.Data, origFileAttributes);
                }

            }
            else if (!String.IsNullOrEmpty(sbError.ToString().Trim()))
            {
                System.Windows.Forms.MessageBox.Show(sbError.ToString(), GlobalStrings.ErrorCaption);
            }

            // ReopenFtmFile asks for the project named in CurrentProject to be reopened;
            // exceptions from its handlers are ignored.
            if (merge.Completed)
            {
                try
                {
                    this.ReopenFtmFile.Raise(this, new EventArgs<string>(FTM.Shared.Settings.Default.CurrentProject));
                }
                catch (Exception) { }
            }

            // Raised whether or not the merge completed, so the requester always learns that the
            // download merge has finished.
            this.MergeFileFromTreeDownloadCompleted.Raise(this, new EventArgs<string>(e.Data));

            WorkItem.Items.Remove(merge);
            merge.Dispose();

        }
        #endregion

        #region Merge Individuals

        [EventPublication("PersonDeleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<PersonData>> PersonDeleted;

        [EventPublication("PreviewPersonDeleted", PublicationScope.Global)]
        public event EventHandler<EventArgs<PersonData>> PreviewPersonDeleted;

        [EventPublication("GlobalRefresh", PublicationScope.Global)]
        public event EventHandler<EventArgs> GlobalRefresh;

        [EventPublication("HomePersonChanged", PublicationScope.Global)]
        public event EventHandler<EventArgs<IPerson>> HomePersonChanged;

        /// <summary>
        /// Merges a person picked in a find-person dialog into the currently selected person. The
        /// selected person, part1, is kept; the picked person, part2, is merged into it and
        /// reported as deleted.
        /// </summary>
        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("MergeIndividuals")]
        public void IndividualMerge(object sender, EventArgs e)
        {
            if (FTM.Shared.Settings.Default.ShowBackupWarningDialog && base.WorkItem.Services.Get<IFTMMessageBoxService>().ShowBackupWarningDialog())
            {
                base.WorkItem.Commands["BackupFtmDatabase"].Execute();
            }

            // The find-person work item is added to whichever work item is active, run, read and
            // removed again.
            var smCtx = base.WorkItem.Services.Get<IWorkItemActivationService>(true) as WorkItemActivationService;
            var dataService = base.WorkItem.Services.Get<IDataService>();
            var ctrlWorkItem = smCtx.ActiveWorkItem.WorkItems.AddNew<ControlledWorkItem<FTM.UI.Common.FindPersonDialogController>>();
            var part1 = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
            ctrlWorkItem.Controller.Person = part1;
            ctrlWorkItem.Run();
            var part2 = ctrlWorkItem.Controller.Person;
            smCtx.ActiveWorkItem.WorkItems.Remove(ctrlWorkItem);

            // A null result ends the command with no change.
            if (part2 == null)
                return;

            // Validation runs in both directions; if either fails, the direct-relatives message is
            // shown.
            if (dataService.ValidateSelectedPerson(part2, part1) && dataService.ValidateSelectedPerson(part1, part2))
            {
                var mergeManager = new MergeManager(dataService);
                using (var mp = new IndividualMerge(part2, part1, mergeManager))
                {
                    if (mp.ShowDialog() == DialogResult.OK)
                    {
                        // Captured before the merge because SetHomePerson below changes
                        // HomePerson, after which the same test would be false and
                        // HomePersonChanged would never fire.
                        bool settingHomePerson = part2.ID == dataService.HomePerson;
                        using (var mc = FTM.Data.Commands.CommandCreators.MergeCommandCreator.Create<FTM.Data.Commands.Person.CommandMergePerson>())
                        {
                            // Snapshot of the removed person taken before PerformMerge, so the
                            // deletion events carry its data.
                            var personMergedFrom = new PersonData(part2);

                            // The command gets the kept person's ID and both display names before
                            // the merge; its title is updated again afterwards with part1's text,
                            // read after the merge.
                            mc.UpdateCommand(part1?.ID, part1?.ToString(), part2?.ToString());

                            using (new PublishBehavior(this, this.WorkItem))
                            {
                                mergeManager.PerformMerge(part2, part1);
                            }

                            // If part2 was the home person, the home person moves to part1.
                            if (part2.ID == dataService.HomePerson)
                            {
                                this.SetHomePerson(part1);
                            }

                            (mc as FTM.Data.Commands.Merge.IMergeCommandPostUpdateTitle)?.UpdateCommand(part1?.ToString());

                            // Order: preview deletion, deletion, selection of the kept person,
                            // then the home person change when one happened.
                            this.PreviewPersonDeleted.Raise(this, new EventArgs<PersonData>(personMergedFrom));
                            this.PersonDeleted.Raise(this, new EventArgs<PersonData>(personMergedFrom));
                            this.PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(part1, true)));
                            if (settingHomePerson)
                            {
                                this.HomePersonChanged.Raise(this, new EventArgs<IPerson>(part1));
                            }
                        }
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(GlobalStrings.TheTwoPeopleBeingMergedCannotBeDirectRelatives, GlobalStrings.CannotMergeDirectRelatives);
            }
        }
        /// <summary>
        /// Sets the home person while a CommandSetHomePerson created with the person's display text
        /// and ID is alive, disposing it right after.
        /// </summary>
        internal void SetHomePerson(IPerson person)
        {
            using (var mgr = FTM.Data.Commands.CommandCreators.PersonCommandCreator.Create<FTM.Data.Commands.Person.CommandSetHomePerson>(person.ToString(), person.ID))
                base.WorkItem.Services.Get<IDataService>().SetHomePerson(person.ID);
        }

        /// <summary>
        /// Merges the tuple's Item2 into Item1, so person1 here is the one removed and person2 the
        /// one kept. Unlike IndividualMerge, there is no backup prompt or relative check, the home
        /// person is reassigned before the merge, and no HomePersonChanged event is raised.
        /// </summary>
        [EventSubscription("MergeTwoPeople", ThreadOption.UserInterface)]
        public void HandleMergeTwoPeople(object sender, EventArgs<Tuple<IPerson, IPerson>> e)
        {
            var person1 = e.Data.Item2;
            var person2 = e.Data.Item1;
            var personMergedFrom = new PersonData(person1);
            var dataService = base.WorkItem.Services.Get<IDataService>();
            var mergeManager = new MergeManager(dataService);
            using (IndividualMerge mp = new IndividualMerge(person1, person2, mergeManager))
            {
                if (mp.ShowDialog() == DialogResult.OK)
                {
                    using (var mc = FTM.Data.Commands.CommandCreators.MergeCommandCreator.Create<FTM.Data.Commands.Person.CommandMergePerson>())
                    {
                        if (person1.ID == dataService.HomePerson)
                        {
                            this.SetHomePerson(person2);
                        }

                        mc.UpdateCommand(person2?.ID, person2?.ToString(), person1?.ToString());

                        using (new PublishBehavior(this, this.WorkItem))
                        {
                            mergeManager.PerformMerge(person1, person2);
                        }
                        this.PreviewPersonDeleted.Raise(this, new EventArgs<PersonData>(personMergedFrom));
                        this.PersonDeleted.Raise(this, new EventArgs<PersonData>(personMergedFrom));
                        this.PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(person2, true)));
                    }
                }
            }
        }


        #endregion
    }
}
