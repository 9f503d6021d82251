/*
 * Adds the research module to the shell's toolbar, view menu and end menu, keeps its commands in
 * step with the work item's activation, and starts the search service in the background. Person,
 * fact and name change events are turned into search hint resets and republished as
 * PersonHintDirty. Hint selections refresh the providers, fetch the hint and hand it to the active
 * collection work item. The class also hosts the duplicate-finder dialog, three file-merge flows
 * and two individual-merge flows. The file merges mostly follow one sequence: backup prompt, open
 * a second data manager, mark the source file read-only, run the merge wizard, close the second
 * database, restore the attributes and, if the wizard completed, ask for the current project to be
 * reopened.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.SmartClient.Library;
using Microsoft.Practices.SmartClient.Library.Commands;
using FTM.Data.Commands.Person;
using FTM.Research.BusinessEntities;
using FTM.Research.Views;
using FTM.Services.Research;
using FTM.Shared;
using FTM.Shared.Utils;
using FTM.UI.Common;
using TaldaTor.Shared.Interfaces;
using WebServiceProxies;
using SearchProvider = FTM.Services.Research.SearchProvider;
using System.Data.SQLite;
using FTM.Data;
using FTM.Data.DB;
using FTM.Data.NextDB;
using System.Runtime;

namespace FTM.Research
{
	/// <summary>
	/// Run must be called before the work item is activated, because the Activated and Deactivated
	/// handlers set the Checked state of the button and menu item that Run creates.
	/// </summary>
	public class ModuleController : WorkItemController
	{
		/// <summary>
		/// Work item last shown by ViewResearch. The hint callbacks write SelectedPerson and the
		/// hint into its State and execute its commands. It is set to null when the database
		/// closes.
		/// </summary>
		private WorkItem _wiActive;
		private ToolStripButton _toolStripButton;
		private ToolStripMenuItem _viewMenuItem;

		/// <summary>
		/// Supplies the menu that ExtendMenu adds to the end menu. It is created in the constructor
		/// so it already exists when ExtendMenu reads its first item.
		/// </summary>
		private ModuleComponent moduleComponent;

		/// <summary>
		/// The flag is static, so every instance and thread shares it, and both accessors lock on
		/// _sync. The hint handlers set it to true before they start a search.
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

		/// <summary>
		/// The event broker delivers these by topic name. This class also subscribes to
		/// PersonSelected, so raising it with true feeds back into OnPersonDirty.
		/// </summary>
		[EventPublication("SearchProvidersUpdated")]
		public event EventHandler<EventArgs<BusinessEntities.SearchProvider[]>> SearchProvidersUpdated;

		[EventPublication("PersonHintDirty")]
		public event EventHandler<EventArgs<PersonID>> HintDirty;

		[EventPublication("PersonSelected")]
		public event EventHandler<EventArgs<Tuple<IPerson, bool>>> PersonSelected;

		[EventPublication("ReopenFtmFile")]
		public event EventHandler<EventArgs<string>> ReopenFtmFile;

		[EventPublication("MergeFileFromTreeDownloadCompleted")]
		public event EventHandler<EventArgs<string>> MergeFileFromTreeDownloadCompleted;

		[EventPublication("SearchProviderForceChanged")]
		public event EventHandler<EventArgs<int>> SearchProviderForceChanged;


		public ModuleController()
		{
			moduleComponent = new ModuleComponent();
		}

		/// <summary>
		/// The toolbar and menu are built before the activation handlers are attached, because both
		/// handlers touch them. The search service is registered on the root work item so the Get
		/// calls in this class can resolve it. It is then initialized through MyThreadPool, with
		/// the service passed as state.
		/// </summary>
		public override void Run()
		{
			ExtendToolStrip();
			ExtendMenu();

			WorkItem.Activated += WorkItem_Activated;
			WorkItem.Deactivated += WorkItem_Deactivated;

			var service = WorkItem.RootWorkItem.Services.AddNew<SearchService, ISearchService>();

			MyThreadPool.QueueUserWorkItem(Initialize, service);
		}

		/// <summary>
		/// Unchecks the button and menu item and makes Research_All unavailable. WorkItem_Activated
		/// reverses all three.
		/// </summary>
		private void WorkItem_Deactivated(object sender, EventArgs e)
		{
			_toolStripButton.Checked = false;
			_viewMenuItem.Checked = false;
			WorkItem.RootWorkItem.Commands["Research_All"].Status = CommandStatus.Unavailable;
		}

		private void WorkItem_Activated(object sender, EventArgs e)
		{
			_toolStripButton.Checked = true;
			_viewMenuItem.Checked = true;
			WorkItem.RootWorkItem.Commands["Research_All"].Status = CommandStatus.Enabled;
		}

		/// <summary>
		/// The button starts enabled only if Research_View is already enabled. After AddInvoker, a
		/// click executes that command.
		/// </summary>
		private void ExtendToolStrip()
		{
			_toolStripButton = new ToolStripButton(Properties.Resources.Research_ViewToolStripText, GlobalResources.ToolStripResearch);
			_toolStripButton.Enabled = WorkItem.Commands["Research_View"].Status == CommandStatus.Enabled;
			_toolStripButton.ToolTipText = Properties.Resources.Research_ViewTooltip;

			WorkItem.Commands["Research_View"].AddInvoker(_toolStripButton, "Click");
			WorkItem.UIExtensionSites["MainToolbar"].Add(_toolStripButton);
		}

		private void ExtendMenu()
		{
			_viewMenuItem = new ToolStripMenuItem(Properties.Resources.Research_ViewMenuItemText);
			_viewMenuItem.Enabled = WorkItem.Commands["Research_View"].Status == CommandStatus.Enabled;
			// The shortcut text the user sees comes from ShortcutKeyDisplayString on the next
			// line, not from these flags.
			_viewMenuItem.ShortcutKeys = Keys.LButton | Keys.RButton | Keys.MButton | Keys.ShiftKey |
										 Keys.Space | Keys.Control;
			_viewMenuItem.ShortcutKeyDisplayString = GlobalStrings.CtrlPlus + "7";
			WorkItem.Commands["Research_View"].AddInvoker(_viewMenuItem, "Click");
			WorkItem.UIExtensionSites["ViewMenu"].Add(_viewMenuItem);

			// Takes the first item of the component's main menu and binds each named drop-down
			// entry to a command on the root work item. This assumes those entries exist under
			// these names.
			var item = (ToolStripMenuItem) moduleComponent.mainMenu.Items[0];

			WorkItem.RootWorkItem.Commands["Research_All"].AddInvoker(item, "Click");
			WorkItem.RootWorkItem.Commands["ToggleIgnoreRecord"].AddInvoker(item.DropDownItems["menuIgnoreRecord"], "Click");
			WorkItem.RootWorkItem.Commands["ViewIgnoredRecords"].AddInvoker(item.DropDownItems["menuViewIgnored"], "Click");
			WorkItem.RootWorkItem.Commands["ToggleScreenScrape"].AddInvoker(item.DropDownItems["menuEnableClipping"], "Click");
			WorkItem.RootWorkItem.Commands["ViewPageArchive"].AddInvoker(item.DropDownItems["menuCreateArchive"], "Click");
			WorkItem.RootWorkItem.Commands["WebMerge"].AddInvoker(item.DropDownItems["menuMerge"], "Click");
			WorkItem.RootWorkItem.Commands["IndexOfIndividuals"].AddInvoker(item.DropDownItems["menuPersonIndex"], "Click");

			// Starts unavailable. Only WorkItem_Activated makes it available, so the menu works
			// only while this work item is active.
			WorkItem.RootWorkItem.Commands["Research_All"].Status = CommandStatus.Unavailable;

			WorkItem.UIExtensionSites["EndMenu"].Add(item);
		}

		/// <summary>
		/// Runs as the background call queued by Run, and state is the SearchService registered
		/// there. Any exception from initialization is discarded.
		/// </summary>
		private void Initialize(object state)
		{
			try
			{
				((SearchService) state).Initialize();
			}
			catch (Exception) { }
		}


		/// <summary>
		/// Handles Research_View navigation. The collection work item is created and run only when
		/// none is registered under CollectionWorkItem. Later calls find it by that id and just
		/// reactivate it. It becomes _wiActive, which the hint callbacks rely on.
		/// </summary>
		[NavigationHandler("Research_View", typeof(Properties.Resources))]
		public void ViewResearch(object sender, EventArgs e)
		{
			WorkItem.Activate();

			WorkItem wi = WorkItem.WorkItems.Get("CollectionWorkItem");

			if (wi == null)
			{
				ControlledWorkItem<CollectionController> controlledWorkItem = WorkItem.WorkItems.AddNew<ControlledWorkItem<CollectionController>>("CollectionWorkItem");
				controlledWorkItem.Run();
				wi = controlledWorkItem;
			}

			InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 6, "WebSearch.Nav");
			_wiActive = wi;
			wi.Activate();

		}

		[CommandHandler("Login")]
		public void Login(object sender, EventArgs e)
		{
			FTMSecurity.Login(false);
		}


		/// <summary>
		/// Drops the active view reference and terminates the collection and details work items if
		/// they exist. It then clears the pending queue of the search service.
		/// </summary>
		[EventSubscription("FtmDatabaseClosed", ThreadOption.UserInterface)]
		public void OnFtmDatabaseClosed(object sender, EventArgs eventArgs)
		{
			_wiActive = null;

			WorkItem wi = WorkItem.WorkItems.Get("CollectionWorkItem");

			if (wi != null)
			{
				wi.Terminate();
			}

			wi = WorkItem.WorkItems.Get("DetailsWorkItem");

			if (wi != null)
			{
				wi.Terminate();
			}

			((SearchService)WorkItem.Services.Get<ISearchService>(true)).ClearQueue();
		}

		/// <summary>
		/// Only events whose flag is true and whose person is set trigger a hint reset. Both merge
		/// flows raise PersonSelected with true, so the surviving person's hint is reset after a
		/// merge.
		/// </summary>
		[EventSubscription("PersonSelected", ThreadOption.UserInterface)]
		    public void OnPersonDirty(Object sender, EventArgs<Tuple<IPerson, bool>> e)
		    {
			if (e.Data.Item2 && e.Data.Item1!= null)
            {
				OnHintDirty(e.Data.Item1);
            }
		}

		[EventSubscription("PersonFactAdded", ThreadOption.UserInterface)]
		public void OnFactAdded(object sender, EventArgs<IFact> e)
		{
			OnFactDirty(e.Data);
		}

		[EventSubscription("PersonNameChanged", ThreadOption.UserInterface)]
		public void OnPersonNameChanged(Object sender, EventArgs<IPerson> e)
		{
			OnHintDirty(e.Data);
		}
		[EventSubscription("ResetHint", ThreadOption.UserInterface)]
		public void OnResetHint(Object sender, EventArgs<IPerson> e)
		{
			OnHintDirty(e.Data);
		}

		/// <summary>
		/// Looks up the person's preferred fact of the given type and reuses the FactChanged path.
		/// Nothing happens when the person is null or has no preferred fact of that type.
		/// </summary>
		[EventSubscription("PreferredPersonFactChanged", ThreadOption.UserInterface)]
		public void OnPreferredFactChanged(Object sender, EventArgs<Tuple<IPerson, FactTypeID>> e)
		{
			if (e.Data.Item1 != null)
			{
				IFact fact = e.Data.Item1.Facts.GetPreferred(e.Data.Item2);
				if (fact != null)
				{
					OnFactChanged(sender, new EventArgs<IFact>(fact));
				}
			}
		}

		[EventSubscription("FactChanged", ThreadOption.UserInterface)]
		public void OnFactChanged(Object sender, EventArgs<IFact> e)
		{
			OnFactDirty(e.Data);
		}

		/// <summary>
		/// Works out which people a changed fact affects by reading its owner through IOwned. A
		/// person-owned fact resets that person. A relationship-owned fact resets each partner that
		/// is set, and any other owner does nothing. Example: a fact on a relationship with both
		/// Primary and Secondary set causes two OnHintDirty calls.
		/// </summary>
		public void OnFactDirty(IFact f)
		{
			if (f != null)
			{
				IOwned ownedFact = f as IOwned;

				if (ownedFact.Owner is IPerson)
				{
					IPerson p = ownedFact.Owner as IPerson;
					OnHintDirty(p);
				}
				else if (ownedFact.Owner is IRelationship)
				{
					IRelationship r = ownedFact.Owner as IRelationship;

					if (r.Primary != null)
						OnHintDirty(r.Primary);

					if (r.Secondary != null)
						OnHintDirty(r.Secondary);
				}
			}
		}

		/// <summary>
		/// Resets the person's hint in the search service, then publishes PersonHintDirty with the
		/// person's ID. Both steps share one try, so if the reset throws, the event is not raised,
		/// and any exception is discarded.
		/// </summary>
		private void OnHintDirty(IPerson p)
		{
			try
			{
				var searchSvc = (SearchService)WorkItem.Services.Get<ISearchService>(true);
				searchSvc.ResetHint(2, p);

				// this is to notify any controllers that are interested
				HintDirty.Raise(this, new EventArgs<PersonID>(p.ID));
			}
			catch { }
		}

		/// <summary>
		/// Executes Research_View first so that ViewResearch has set _wiActive before the hint
		/// arrives. The continuation runs once the provider refresh task ends, whether or not it
		/// succeeded. It forces provider 1, refreshes the person's ExternalID and calls GetHint
		/// with 1.
		/// </summary>
		[EventSubscription("HintSelected", ThreadOption.UserInterface)]
		public void OnViewHint(Object sender, EventArgs<PersonID> e)
		{
			WorkItem.Commands["Research_View"].Execute();

			var svc = WorkItem.Services.Get<ISearchService>(true);
			var dataSvc = WorkItem.Services.Get<IDataService>(true);
			var person = dataSvc.People.Get(e.Data);
			SuppressTemplate = true; //don't look twice.

			// The third GetHint argument is true unless the AutoSearchExcludeMemberTrees setting
			// is on.
			UpdateSearchProviders().ContinueWith(t =>
			{
				SearchProviderForceChanged.Raise(this, new EventArgs<int>(1));
				// ExternalID is set from the work item before the lookup, so GetHint sees the
				// current value.
				person.ExternalID = WorkItem.GetPersonAmtId(person);
				svc.GetHint(1, person, (!Settings.Default.AutoSearchExcludeMemberTrees), (success, hint) =>
				{
					// The person and hint are stored in the active work item's state before
					// ViewHint is executed on that work item.
					_wiActive.State["SelectedPerson"] = person;
					_wiActive.State["CurrentHint"] = hint;
					_wiActive.Commands["ViewHint"].Execute();
				});
				InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 6, "WebSearch.ViewHints");
			});
		}

		/// <summary>
		/// Follows the same flow as OnViewHint, but forces provider 6, calls GetHint with 2 and
		/// stores the result as CurrentFamilySearchHint before executing ViewFamilySearchHint. The
		/// trace event here is written right after the continuation is scheduled, not inside it, so
		/// it is logged before the hint is fetched.
		/// </summary>
		[EventSubscription("FamilySearchHintSelected", ThreadOption.UserInterface)]
		public void OnViewFamilySearchHint(Object sender, EventArgs<PersonID> e)
		{
			WorkItem.Commands["Research_View"].Execute();
			var svc = WorkItem.Services.Get<ISearchService>(true);
			var dataSvc = WorkItem.Services.Get<IDataService>(true);
			IPerson person = dataSvc.People.Get(e.Data);
			SuppressTemplate = true; //don't look twice.

			UpdateSearchProviders().ContinueWith(t =>
			{
		    SearchProviderForceChanged.Raise(this, new EventArgs<int>(6));

				person.ExternalID = WorkItem.GetPersonAmtId(person);
				svc.GetHint(2, person, (!Settings.Default.AutoSearchExcludeMemberTrees), (success, hint) =>
				{
					_wiActive.State["SelectedPerson"] = person;
					_wiActive.State["CurrentFamilySearchHint"] = hint;
					_wiActive.Commands["ViewFamilySearchHint"].Execute();
				});
			});
			InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 6, "WebSearch.ViewHints");
		}

		/// <summary>
		/// On success, converts each provider to the business entity type through its explicit
		/// conversion and publishes the array, even when it is empty. A non-empty list also
		/// replaces the registered SearchProvider service with its first entry.
		/// </summary>
		[CommandHandler("GetSearchProviders")]
		public void OnGetSearchProviders(object sender, EventArgs e)
		{
			WorkItem.Services.Get<ISearchService>(true).GetProviders((success, p) =>
			{
				if (success)
				{
					var ret = new List<FTM.Services.Research.SearchProvider>(p).ConvertAll(prov => (BusinessEntities.SearchProvider) prov).ToArray();
					SearchProvidersUpdated.Raise(this, new EventArgs<BusinessEntities.SearchProvider[]>(ret));
					if (ret.Length > 0)
					{
						WorkItem.Services.Remove<BusinessEntities.SearchProvider>();
						WorkItem.Services.Add(ret[0]);
					}
				}
			});
		}


		/// <summary>
		/// Primary entry point for Find People feature.
		/// </summary>
		[CommandHandler("FindDuplicatePeople")]
		public void LaunchFindDuplicatePeopleDialog(object sender, EventArgs e)
		{
			FindDuplicates(false);
			// FindDuplicates returns as soon as the modeless dialog is shown, so this collection
			// runs right after it opens, not after it closes. CompactOnce makes the next blocking
			// full collection compact the large object heap. The second Collect reclaims objects
			// whose finalizers ran during WaitForPendingFinalizers.
			GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
		}

		[CommandHandler("QuickFindDuplicatePeople")]
		public void LaunchQuickFindDuplicatePeopleDialog(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Only one finder dialog exists at a time. It is kept in Items under FindDuplicatePeople,
		/// and a repeat call just brings that dialog forward. The ThreadExit subscription is added
		/// only for a new dialog and removed in FindDuplicate_FormClosed, so each open dialog holds
		/// one subscription.
		/// </summary>
		private void FindDuplicates(bool useQuickSearch)
		{
			InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 1, "People.FindDuplicates");

			var dialog = WorkItem.Items.Get("FindDuplicatePeople") as FindDuplicatePeople;

			if (dialog != null)
			{
				dialog.Activate();
				return;
			}

			Application.ThreadExit += Application_ThreadExit;

			// The backup prompt appears only when the ShowBackupWarningDialog setting is on, and a
			// Yes answer runs BackupFtmDatabase before the dialog opens.
			if (Settings.Default.ShowBackupWarningDialog)
			{
				using (var dialog1 =
					new BackupWarningDialog(false))
				{
					if (dialog1.ShowDialog() == DialogResult.Yes)
					{
						WorkItem.Commands["BackupFtmDatabase"].Execute();
					}
				}
			}

			  var findDups = new FindDuplicatePeople(useQuickSearch);
			findDups.StartPosition = FormStartPosition.Manual;
			// Centers the dialog over the main form in screen coordinates. With the main form at X
			// 100 and 1000 wide and the dialog 600 wide, X is (1000 - 600) / 2 + 100 = 300. Y is
			// computed the same way from the heights.
			findDups.Location = new Point(
			((FTMApplicationContext.Instance.MainForm.Width - findDups.Width) / 2) +
			FTMApplicationContext.Instance.MainForm.Location.X,
			((FTMApplicationContext.Instance.MainForm.Height - findDups.Height) / 2) +
			FTMApplicationContext.Instance.MainForm.Location.Y);

			findDups.Show();
			findDups.FormClosed += FindDuplicate_FormClosed;

			// The dialog is already visible, so a failure to register it is ignored.
			try
			{
				WorkItem.Items.Add(findDups, "FindDuplicatePeople");
			}
			catch { }
				}

		/// <summary>
		/// Closes the finder and runs its cleanup if the UI thread exits while it is still open.
		/// The direct call passes null event args, which the cleanup handler does not read.
		/// </summary>
		private void Application_ThreadExit(object sender, EventArgs e)
		{
			var dialog = WorkItem.Items.Get("FindDuplicatePeople") as FindDuplicatePeople;

			if (dialog != null)
			{
				dialog.Close();
				FindDuplicate_FormClosed(dialog, null);
			}
		}

		/// <summary>
		/// Removes the dialog from Items so the next FindDuplicates creates a new one, disposes it
		/// and drops the ThreadExit subscription. It then raises GlobalRefresh for other views.
		/// </summary>
		private void FindDuplicate_FormClosed(object sender, FormClosedEventArgs e)
		{
			WorkItem.Items.Remove(sender);
			(sender as FindDuplicatePeople).Dispose();
			Application.ThreadExit -= Application_ThreadExit;
			GlobalRefresh.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// Merges another genealogy file into the open one, with the wizard set to use quick-search
		/// duplicates. Plan_View is shown first. The backup prompt here is shown every time, unlike
		/// the duplicate finder, which checks ShowBackupWarningDialog.
		/// </summary>
		[CommandHandler("QuickFileMerge")]
		public void FileQuickMerge(object sender, EventArgs e)
		{
			WorkItem.Commands["Plan_View"].Execute();
			using (var dialog = new BackupWarningDialog(true))
			{
				if (dialog.ShowDialog() == DialogResult.Yes)
				{
					WorkItem.Commands["BackupFtmDatabase"].Execute();
				}
			}

			using (var dialog = new OpenFileDialog())
			{
				// Each filter is a display text and a pattern list separated by |. The first
				// entry, which combines every listed extension, is the one selected by default.
				dialog.Filter = GlobalStrings.AllGenealogyFiles +
					" (*.ftm,*.ftw,*.fbk,*.paf,*.ged,*.leg,*.fdb)|*.ftm;*.ftw;*.fbk;*.paf;*.ged;*.leg;*.fdb" +
					"|Family Tree Maker (*.ftm,*.ftw,*.fbk)|*.ftm;*.ftw;*.fbk" +
					"|Personal Ancestral File (*.paf)|*.paf" +
					"|Legacy (*.leg,*.fdb)|*.leg;*.fdb" +
					"|GEDCOM (*.ged)|*.ged";

				// The wizard is registered in Items before the file dialog opens. It is removed
				// and disposed at the end whether or not a file was picked.
				var mergeWizard =
					WorkItem.Items.AddNew<MergeWizard>();

				// Have to rebuild duplicates since a mere footprint change doesn't rebuild dups
				mergeWizard.UseQuickSearchDuplicates = true;

				var messages = new StringBuilder();

				using (new PublishBehavior(this, WorkItem))
				{
					if (dialog.ShowDialog() == DialogResult.OK)
					{
						string TempDirectory = "";

						IDataService mergeData = null;

						// Path.GetExtension includes the dot and the comparison ignores case, so
						// Tree.FTM also opens directly. Every other extension is first imported
						// through ImportDialog, whose temporary directory is deleted afterward.
						if (String.Compare(Path.GetExtension(dialog.FileName), ".ftm", true) != 0)
						{
							var importDialog = new ImportDialog(dialog.FileName);
							if (importDialog.RunImport())
							{
								mergeData = new DataManager(importDialog.DbProvider);
							}
							else
							{
								messages.AppendLine(importDialog.CriticalError);
							}
							TempDirectory = importDialog.TempDirectory;
						}
						else
						{
							Cursor.Current = Cursors.WaitCursor;
							IFtmFileDatabase dbProvider = null;
							try
							{
								dbProvider = DbProviderFactory.Default.CreateStorageProvider(dialog.FileName);
								// Rejects a file with the same name as the one open in the main
								// data service, and a file whose provider fails to Open. Both
								// cases record the already-open message and close the provider.
								if (WorkItem.Services.Get<IDataService>(true).FileName != dbProvider.FileName && dbProvider.Open())
								{
									mergeData = new DataManager(DbProviderFactory.Default.CreateDataProvider(dbProvider, true));
								}
								else
								{
									messages.AppendLine(GlobalStrings.FileAlreadyOpen1 + "\r\n\r\n");
									messages.AppendLine(String.Format(GlobalStrings.FileAlreadyOpen2, dialog.FileName));
									dbProvider.Close();
								}
							}
							catch (SQLiteException)
							{
								Cursor.Current = Cursors.Arrow;
								messages.AppendLine(String.Format(GlobalStrings.FailedToOpenFile, dialog.FileName) +
									"\r\n\r\nEarlier file versions must be opened and converted to the new format" +
									" before they can be merged.");
								if (dbProvider != null)
									dbProvider.Close();
							}
							catch (Exception x)
							{
								Cursor.Current = Cursors.Arrow;
								messages.AppendLine(String.Format(GlobalStrings.FailedToOpenFile, dialog.FileName) + "\r\n\r\n" +
									x.Message + "\r\nEarlier file versions must be opened and converted to the new format before they can be merged.");
								if (dbProvider != null)
									dbProvider.Close();
							}
						}

						if (mergeData != null)
						{
							// The original attributes are captured before the file is forced to
							// ReadOnly so they can be put back exactly. hadReadonlyOrigData
							// records that the change succeeded, and only then is a restore
							// attempted.
							FileAttributes attributes = File.GetAttributes(dialog.FileName);
							bool hadReadonlyOrigData = false;
							try
							{
								File.SetAttributes(dialog.FileName, FileAttributes.ReadOnly);
								hadReadonlyOrigData = true;
							}
							catch (System.UnauthorizedAccessException)
							{
								// FTM doesn't enforce readonly so some people have files that are RO
							}

							mergeWizard.MergeFile = mergeData;
							mergeWizard.SourceFileName = dialog.FileName;

							using (new PublishBehavior(this, WorkItem))
							{
								mergeWizard.ShowDialog();
							}
							// MergeFile is cleared as soon as the wizard closes. Sort options are
							// reset, and then the second database's storage is closed before the
							// database itself.
							mergeWizard.MergeFile = null;

							// Reset Cached Sort Options. Sorts could have been changed by merge wizard via CBM's
							((DataManager) mergeData).Settings.ResetSortOptions();

							((DataManager)mergeData).NextDB.Storage.Close();
							((DataManager)mergeData).NextDB.Close();
							mergeData = null;

							IDataService dataSvc = WorkItem.Services.Get<IDataService>(true);

							if (hadReadonlyOrigData)
							{
								File.SetAttributes(dialog.FileName, attributes);
							}
						}
						else if (!string.IsNullOrEmpty(messages.ToString().Trim()))
						{
							MessageBox.Show(messages.ToString(), GlobalStrings.ErrorCaption);
						}

						// Deletes the import's temporary directory and its contents when it
						// exists. Failures are ignored.
						if (Directory.Exists(TempDirectory))
						{// cleanup our Temp Directory if needed

							try
							{
								Directory.Delete(TempDirectory, true);
							}
							catch { }
						}
					}
				}

				// Completed is checked whatever path was taken. When the wizard finished,
				// OnMergeComplete asks for the current project to be reopened.
				if (mergeWizard.Completed)
				{
					OnMergeComplete();
				}

				WorkItem.Items.Remove(mergeWizard);
				mergeWizard.Dispose();
			}
		}

		/// <summary>
		/// Follows the same flow as FileQuickMerge without the quick-search flag, with three
		/// differences. Import exceptions are caught and reported. A failure other than denied
		/// access while marking the source read-only shows an error, closes the second database and
		/// skips the wizard. A failure while restoring the attributes is ignored.
		/// </summary>
		[CommandHandler("FileMerge")]
		public void FileMerge(object sender, EventArgs e)
		{
			WorkItem.Commands["Plan_View"].Execute();
			using (var dialog = new BackupWarningDialog(true))
			{
				if (dialog.ShowDialog() == DialogResult.Yes)
				{
					WorkItem.Commands["BackupFtmDatabase"].Execute();
				}
			}

			InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 1, "App.MergeLaunch");

			using (var fileDlg = new OpenFileDialog())
			{
				fileDlg.Filter = GlobalStrings.AllGenealogyFiles +
					   " (*.ftm,*.ftw,*.fbk,*.paf,*.ged,*.leg,*.fdb)|*.ftm;*.ftw;*.fbk;*.paf;*.ged;*.leg;*.fdb" +
					   "|Family Tree Maker (*.ftm,*.ftw,*.fbk)|*.ftm;*.ftw;*.fbk" +
					   "|Personal Ancestral File (*.paf)|*.paf" +
					   "|Legacy (*.leg,*.fdb)|*.leg;*.fdb" +
					   "|GEDCOM (*.ged)|*.ged";

				var mergeWizard = WorkItem.Items.AddNew<MergeWizard>();

				var messages = new StringBuilder();

				using (new PublishBehavior(this, WorkItem))
				{
				if (fileDlg.ShowDialog() == DialogResult.OK)
				{
						string TempDirectory = "";

						IDataService mergeData = null;

						if (String.Compare(Path.GetExtension(fileDlg.FileName), ".ftm", true) != 0)
						{
							var importDialog = new ImportDialog(fileDlg.FileName);
						try
						{
								if (importDialog.RunImport())
								{
									mergeData = new DataManager(importDialog.DbProvider);
								}
								else
								{
									messages.AppendLine(importDialog.CriticalError);
								}
								TempDirectory = importDialog.TempDirectory;
							}
							catch (Exception eImport)
							{
								messages.AppendLine(GlobalStrings.ImportErrorWhileImportingFile + " " + fileDlg.FileName + "\r\n\r\n" + eImport.Message);
							}
						}
						else
						{
							Cursor.Current = Cursors.WaitCursor;
							IFtmFileDatabase dbProvider = null;
							try
							{
								dbProvider = DbProviderFactory.Default.CreateStorageProvider(fileDlg.FileName);
								if (WorkItem.Services.Get<IDataService>(true).FileName != dbProvider.FileName && dbProvider.Open())
								{
									mergeData = new DataManager(DbProviderFactory.Default.CreateDataProvider(dbProvider, true));
								}
								else
								{
									messages.AppendLine(GlobalStrings.FileAlreadyOpen1 + "\r\n\r\n");
									messages.AppendLine(String.Format(GlobalStrings.FileAlreadyOpen2, fileDlg.FileName));
									dbProvider.Close();
								}
							}
							catch (SQLiteException)
							{
								Cursor.Current = Cursors.Arrow;
								messages.AppendLine(String.Format(GlobalStrings.FailedToOpenFile, fileDlg.FileName) +
									"\r\n\r\nEarlier file versions must be opened and converted to the new format" +
									" before they can be merged.");
								if (dbProvider != null)
									dbProvider.Close();
							}
							catch (Exception x)
							{
								Cursor.Current = Cursors.Arrow;
								messages.AppendLine(String.Format(GlobalStrings.FailedToOpenFile, fileDlg.FileName) + "\r\n\r\n" +
									x.Message + "\r\nEarlier file versions must be opened and converted to the new format before they can be merged.");
								if (dbProvider != null)
									dbProvider.Close();
							}
						}

						if (mergeData != null)
						{

							FileAttributes attributes = File.GetAttributes(fileDlg.FileName);
							bool hadReadonlyOrigData = false;
							// Set only by the general catch below, and it decides whether the
							// wizard runs at all.
							bool fileAccessError = false;
							try
							{
								File.SetAttributes(fileDlg.FileName, FileAttributes.ReadOnly);
								hadReadonlyOrigData = true;
							}
							catch (System.UnauthorizedAccessException) { }
							// FTM doesn't enforce readonly, so some people have files that are RO.
							// Don't warn, original file just won't get put back in its RO state.
							catch (Exception ex)
							{
								MessageBox.Show(GlobalStrings.FileAccessError + ": " + fileDlg.FileName + "\r\n\r\n" +
									ex.Message, GlobalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
								fileAccessError = true;
								((DataManager)mergeData).NextDB.Storage.Close();
								((DataManager)mergeData).NextDB.Close();
							}

							if (!fileAccessError)
							{
							mergeWizard.MergeFile = mergeData;
							mergeWizard.SourceFileName = fileDlg.FileName;

							using (new PublishBehavior(this, WorkItem))
							{
								mergeWizard.ShowDialog();
							}
							mergeWizard.MergeFile = null;

							// Reset Cached Sort Options. Sorts could have been changed by merge wizard via CBM's
							((DataManager) mergeData).Settings.ResetSortOptions();

							((DataManager)mergeData).NextDB.Storage.Close();
							((DataManager)mergeData).NextDB.Close();
							mergeData = null;

							IDataService dataSvc = WorkItem.Services.Get<IDataService>(true);

								if (hadReadonlyOrigData)
								{
									// Try to put the original file back RO.
									try
									{
								File.SetAttributes(fileDlg.FileName, attributes);
							}
									catch (Exception) { }		// Not a big deal if this fails.
								}
							}
						}
						else if (!string.IsNullOrEmpty(messages.ToString().Trim()))
						{
							MessageBox.Show(messages.ToString(), GlobalStrings.ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
						}

						if (Directory.Exists(TempDirectory))
						{// cleanup our Temp Directory if needed

							try
							{
								Directory.Delete(TempDirectory, true);
							}
							catch { }
						}
					}
				}

				if (mergeWizard.Completed)
				{
					OnMergeComplete();
				}

				WorkItem.Items.Remove(mergeWizard);
				mergeWizard.Dispose();
			}
		}

		/// <summary>
		/// There are steps that need to be taken after a merge is completed.
		/// 
		/// The data file needs to be reloaded.
		/// </summary>
		private void OnMergeComplete()
		{
			InstrumentationTracer.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "App.Merge");

			try
			{
				ReopenFtmFile.Raise(this, new EventArgs<string>(Settings.Default.CurrentProject));
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Merges a file path that arrives with the event. The file is opened directly as a storage
		/// provider, with no extension check, no import step and no comparison with the open file.
		/// MergeFileFromTreeDownloadCompleted is raised with the same path in every case, and
		/// ReopenFtmFile is raised only when the wizard completed.
		/// </summary>
		[EventSubscription("MergeFileFromTreeDownload", ThreadOption.UserInterface)]
		public void FileMergeForTreeDownload(object sender, EventArgs<string> e)
		{
			using (var dialog = new BackupWarningDialog(true))
			{
				if (dialog.ShowDialog() == DialogResult.Yes)
				{
					WorkItem.Commands["BackupFtmDatabase"].Execute();
				}
			}

			var mergeWizard =
				WorkItem.Items.AddNew<MergeWizard>();

			var messages = new StringBuilder();

			string TempDirectory = "";
			IDataService mergeData = null;

			var mergeFile = e.Data;

			{
				IFtmFileDatabase dbProvider = null;
				try
				{
					dbProvider = DbProviderFactory.Default.CreateStorageProvider(mergeFile);
					if (dbProvider.Open())
					{
						mergeData = new DataManager(DbProviderFactory.Default.CreateDataProvider(dbProvider, true));
					}
					else
					{
						messages.AppendLine(GlobalStrings.FileAlreadyOpen1 + "\r\n\r\n");
						messages.AppendLine(String.Format(GlobalStrings.FileAlreadyOpen2, mergeFile));
						dbProvider.Close();
					}
				}
				catch (SQLiteException)
				{
					Cursor.Current = Cursors.Arrow;
					messages.AppendLine(String.Format(GlobalStrings.FailedToOpenFile, e.Data) +
						"\r\n\r\nEarlier file versions must be opened and converted to the new format" +
						" before they can be merged.");
					if (dbProvider != null)
						dbProvider.Close();
				}
				catch (Exception x)
				{
					Cursor.Current = Cursors.Arrow;
					messages.AppendLine(String.Format(GlobalStrings.FailedToOpenFile, e.Data) + "\r\n\r\n" +
						x.Message + "\r\nEarlier file versions must be opened and converted to the new format before they can be merged.");
					if (dbProvider != null)
						dbProvider.Close();
				}
			}

			if (mergeData != null)
			{

				FileAttributes attributes = File.GetAttributes(mergeFile);
				bool hadReadonlyOrigData = false;
				try
				{
					File.SetAttributes(e.Data, FileAttributes.ReadOnly);
					hadReadonlyOrigData = true;
				}
				catch (System.UnauthorizedAccessException) { }
				// FTM doesn't enforce readonly, so some people have files that are RO.
				// Don't warn, original file just won't get put back in its RO state.

				mergeWizard.MergeFile = mergeData;
				// Unlike the other merge flows, the wizard gets only the file name without folder
				// or extension, so downloads\Tree.ftm becomes Tree.
				mergeWizard.SourceFileName = System.IO.Path.GetFileNameWithoutExtension(mergeFile);

				using (new PublishBehavior(this, WorkItem))
				{
					mergeWizard.ShowDialog();
				}

				((DataManager)mergeData).NextDB.Storage.Close();
				((DataManager)mergeData).NextDB.Close();
				mergeData = null;

				IDataService dataSvc = WorkItem.Services.Get<IDataService>(true);

				if (hadReadonlyOrigData)
				{
					File.SetAttributes(e.Data, attributes);
				}
			}
			else if (!string.IsNullOrEmpty(messages.ToString().Trim()))
			{
				MessageBox.Show(messages.ToString(), GlobalStrings.ErrorCaption);
			}
			if (Directory.Exists(TempDirectory))
			{// cleanup our Temp Directory if needed


				try
				{
					Directory.Delete(TempDirectory, true);
			}
				catch { }
			}

			if (mergeWizard.Completed)
			{
				try
				{
					ReopenFtmFile.Raise(this, new EventArgs<string>(Settings.Default.CurrentProject));
				}
				catch (Exception) { }
			}

			MergeFileFromTreeDownloadCompleted.Raise(this, new EventArgs<string>(e.Data));

			WorkItem.Items.Remove(mergeWizard);
			mergeWizard.Dispose();

		}

		/// <summary>
		/// These use global scope, so subscribers outside this work item's hierarchy receive them
		/// too.
		/// </summary>
		[EventPublication("PersonDeleted", PublicationScope.Global)]
		public event EventHandler<EventArgs<PersonData>> PersonDeleted;

		[EventPublication("PreviewPersonDeleted", PublicationScope.Global)]
		public event EventHandler<EventArgs<PersonData>> PreviewPersonDeleted;

		[EventPublication("GlobalRefresh", PublicationScope.Global)]
		public event EventHandler<EventArgs> GlobalRefresh;

		[EventPublication("HomePersonChanged", PublicationScope.Global)]
		public event EventHandler<EventArgs<IPerson>> HomePersonChanged;


		/// <summary>
		/// Merges a chosen person into the person held in the root SelectedPerson state. The
		/// find-person controller runs in the active work item and is removed right after Run, and
		/// its Person is read back as the choice. A null choice cancels the merge.
		/// </summary>
		[CommandHandler("MergeIndividuals")]
		public void IndividualMerge(object sender, EventArgs e)
		{
			if (Settings.Default.ShowBackupWarningDialog)
			{
				using (var dialog =
					new BackupWarningDialog(false))
				{
					if (dialog.ShowDialog() == DialogResult.Yes)
					{
						WorkItem.Commands["BackupFtmDatabase"].Execute();
					}
				}
			}

			// Find Person to Merge With
			var wias = WorkItem.Services.Get<IWorkItemActivationService>(true) as WorkItemActivationService;
			IDataService data = WorkItem.Services.Get<IDataService>();
			var controlledWorkItem = wias.ActiveWorkItem.WorkItems.AddNew<ControlledWorkItem<FindPersonDialogController>>();
			IPerson primaryPerson = (IPerson) WorkItem.RootWorkItem.State["SelectedPerson"];
			controlledWorkItem.Controller.Person = primaryPerson;
			controlledWorkItem.Run();
			var person = controlledWorkItem.Controller.Person;
			wias.ActiveWorkItem.WorkItems.Remove(controlledWorkItem);
			if (person == null)
			{ return; }

			// Validation runs in both directions, so each person is checked against the other's
			// ancestors and descendants. Any failure, including picking the same person, shows the
			// direct-relatives message.
			if (ValidateSelectedPerson(person, primaryPerson, data) &&
				ValidateSelectedPerson(primaryPerson, person, data))
			{
				var mgr = new MergeManager(data);
				using (var merger = new IndividualMerge(person, primaryPerson, mgr))
				{
					DialogResult result = merger.ShowDialog();

					if (result == DialogResult.OK)
					{
						using (new CommandMergePerson(person, primaryPerson))
						{
								// The PersonData snapshot is taken before PerformMerge so the
								// deleted-person events describe the person as it was. If the
								// merged-away person was the home person, the survivor becomes the
								// home person after the merge.
								var previewData = new PersonData(person);
								using (new PublishBehavior(this, WorkItem))
								{
									mgr.PerformMerge(person, primaryPerson);
								}
								if (person.ID == data.HomePerson)
								{
									SetHomePerson(primaryPerson);
								}
							// Events are raised in this order: preview-deleted, deleted, then
							// PersonSelected with true, which resets the survivor's hint.
							// HomePersonChanged is raised after every merge, even when the home
							// person did not change.
							PreviewPersonDeleted.Raise(this, new EventArgs<PersonData>(previewData));
							PersonDeleted.Raise(this, new EventArgs<PersonData>(previewData));
							PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(primaryPerson, true)));
							HomePersonChanged.Raise(this, new EventArgs<IPerson>(primaryPerson));
						}
					}
				}
			}
			else
			{
				MessageBox.Show(GlobalStrings.TheTwoPeopleBeingMergedCannotBeDirectRelatives,
						GlobalStrings.CannotMergeDirectRelatives);
			}
		}

		/// <summary>
		/// Sets the home person inside the scope of a CommandSetHomePerson built for the same ID
		/// and data service. That object is disposed as soon as the change returns.
		/// </summary>
		internal void SetHomePerson(IPerson person)
		{
			using (new CommandSetHomePerson(person.ID, WorkItem.Services.Get<IDataService>()))
			{
				WorkItem.Services.Get<IDataService>().SetHomePerson(person.ID);
			}
		}

		/// <summary>
		/// Merges without the backup prompt or the relative checks. The tuple's second person is
		/// passed first to IndividualMerge and PerformMerge and is reported as deleted. The first
		/// person survives and is selected. Unlike IndividualMerge, the home person is moved before
		/// PerformMerge, and HomePersonChanged is not raised.
		/// </summary>
		[EventSubscription("MergeTwoPeople", ThreadOption.UserInterface)]
		public void HandleMergeTwoPeople(Object sender, EventArgs<Tuple<IPerson, IPerson>> e)
    {
			var destPerson = e.Data.Item2;
			var sourcePerson = e.Data.Item1;
			var previewData = new PersonData(destPerson);

			IDataService data = WorkItem.Services.Get<IDataService>();
			var mgr = new MergeManager(data);
			using (var merger = new IndividualMerge(destPerson, sourcePerson, mgr))
			{
				DialogResult result = merger.ShowDialog();

				if (result == DialogResult.OK)
				{
					using (new CommandMergePerson(destPerson, sourcePerson))
					{
						if (destPerson.ID == data.HomePerson)
						{
							SetHomePerson(sourcePerson);
						}
						using (new PublishBehavior(this, WorkItem))
						{
							mgr.PerformMerge(destPerson, sourcePerson);
						}

						PreviewPersonDeleted.Raise(this, new EventArgs<PersonData>(previewData));
						PersonDeleted.Raise(this, new EventArgs<PersonData>(previewData));
						PersonSelected.Raise(this, new EventArgs<Tuple<IPerson, bool>>(new Tuple<IPerson, bool>(sourcePerson, true)));
					}
				}
			}
		}

		/// <summary>
		/// Returns false when sourcePerson is in destPerson's ancestors or descendants, when the
		/// two are equal under the default comparer, or when destPerson is null; otherwise it
		/// returns true. Example: merging a child with its parent fails, because the parent is
		/// among the child's ancestors.
		/// </summary>
		private bool ValidateSelectedPerson(IPerson sourcePerson, IPerson destPerson, IDataService dataManager)
		{
			// Destperson should not be an immediate descendant of source person
			if (dataManager.GetAncestors(destPerson).Contains(sourcePerson))
				return false;

			//source person should not be an immediate descendant of dest person.
			if (dataManager.GetDescendants(destPerson).Contains(sourcePerson))
				return false;

			//make sure sourcePerson and destPerson are not the same person
			if (EqualityComparer<IPerson>.Default.Equals(sourcePerson, destPerson))
				return false;

			if (destPerson == null)
				return false;

			return true;
		}

		/// <summary>
		/// Returns the provider refresh task without waiting on it, and the hint handlers chain
		/// their continuations onto it.
		/// </summary>
		private Task UpdateSearchProviders()
		{
			return WorkItem.Services.Get<ISearchService>(true).GetProvidersAsync();
		}
	}
}
