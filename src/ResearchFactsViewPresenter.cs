/*
 * Keeps the research facts pane in step with the tree and with the fetched record, and writes the
 * user's choices from dialogs and the scrape popup into that record. Broker events from the tree
 * (selection, fact changes, renames, date format, refresh) update the cached focus person and ask
 * the view to redraw it. Search events (fetching, fetched, failed, provider changes, text scrape)
 * drive the record side through _record, _error and the provider flag. Every new fact reaches the
 * record through AddFact, which sends spouse-flagged types to a clan and all others to the focus
 * person, reusing an empty fact of the same type by way of EditFact. UpdateScrapeView flattens the
 * record into SingleFact rows, and most methods here dereference _record, so it must be set first.
 */
using InstallerLib.Registration;
using Microsoft.Practices.CompositeUI.EventBroker;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using FTM.Research.BusinessEntities;
using FTM.Shared;
using FTM.Shared.Controls.ResearchTab;
using FTM.Shared.Controls;
using WebServiceProxies;
using Microsoft.Practices.SmartClient.Library;
using Microsoft.Practices.CompositeUI;
using FTM.Data;

namespace FTM.Research
{
    public class ResearchFactsViewPresenter : Presenter<IResearchFactsView>
    {
        /// <summary>
        /// Focus person: set to the database copy in OnPersonSelected, and replaced by the event's
        /// person in OnPersonNameChanged when the IDs match; stays null until a selection is found.
        /// </summary>
        private IPerson _person;
        /// <summary>
        /// True when the provider is exactly AncestrySearchProvider or a record has just been
        /// fetched. OnTextScrapeEnabled may clear it for good or only around one reload. Exposed as
        /// AncestryProvider and used to hide spouse fact types in GetSelectFactsDialog.
        /// </summary>
        private bool _AncestrySearchProvider;
        private IDataService _dbManager;
        /// <summary>
        /// Fact built from the current web-page text selection, with its text flattened to one
        /// line; null after deselection. GetScrapePopupDialog hands this instance to the popup.
        /// </summary>
        private IFact _scrapedFact;
        /// <summary>
        /// Record under merge: the add, edit and popup methods write into it, and UpdateScrapeView
        /// reads it back for display. Replaced by RecordFetched or by the Record setter.
        /// </summary>
        private Record _record;
        /// <summary>
        /// Set by FetchFailed and cleared by RecordFetched or by the reset branch of
        /// OnTextScrapeEnabled, which reads it to know that the view still shows an error.
        /// </summary>
        private bool _error;

        /// <summary>
        /// The data service comes through CAB dependency injection; GetSelectedFacts also casts it
        /// to DataManager, so it must be one.
        /// </summary>
        public ResearchFactsViewPresenter([ServiceDependency] IDataService dataManager)
        {
            _dbManager = dataManager;
        }

        #region Events

        /// <summary>
        /// WorkItem scope, so only subscribers in this presenter's work item hear it; raised after
        /// a popup result has been applied.
        /// </summary>
        [EventPublication("MergeItemAdded", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> MergeItemAdded;

        /// <summary>
        /// Raised on a provider change and when EditFact leaves a fact empty and strips its
        /// citations.
        /// </summary>
        [EventPublication("MergeItemRemoved", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> MergeItemRemoved;

        /// <summary>
        /// Raised by SelectFamilySearchHint just before FamilySearchHintSelected, so the new focus
        /// person is announced first.
        /// </summary>
        [EventPublication("SelectedPersonInfo", PublicationScope.Global)]
        public event EventHandler<EventArgs<FamilyInfo>> SelectedPersonInfo;

        [EventPublication("FamilySearchHintSelected", PublicationScope.Global)]
        public event EventHandler<EventArgs<PersonID>> FamilySearchHintSelected;

        #endregion Events

        #region Eventhandlers
        /// <summary>
        /// Redraws the cached focus person, not the added one; a null payload is ignored.
        /// </summary>
        [EventSubscription("PersonAdded", ThreadOption.UserInterface)]
        public void OnPersonAdded(object sender, EventArgs<IPerson> e)
        {
            if (e.Data != null)
                View.UpdateFocusPerson(_person);
        }

        [EventSubscription("GlobalRefresh", Thread = ThreadOption.UserInterface)]
        public void OnGlobalRefresh(object sender, EventArgs e)
        {
            View.UpdateFocusPerson(_person);
        }

        /// <summary>
        /// Only a rename of the current focus person counts; the event's person replaces the cached
        /// one so the new name shows. _person must be set, since its ID is read whenever the
        /// payload is not null.
        /// </summary>
        [EventSubscription("PersonNameChanged", ThreadOption.UserInterface)]
        public void OnPersonNameChanged(object sender, EventArgs<IPerson> e)
        {
            if (e.Data != null && e.Data.ID == _person.ID)
            {
                _person = e.Data;
                View.UpdateFocusPerson(_person);
            }
        }

        /// <summary>
        /// Any preferred-fact change that names a person redraws the focus person, even when the
        /// named person is someone else.
        /// </summary>
        [EventSubscription("PreferredPersonFactChanged", ThreadOption.UserInterface)]
        public void HandlePreferredPersonFactChanged(object sender, EventArgs<Tuple<IPerson, FactTypeID>> e)
        {
            if (e.Data.Item1 != null)
            {
                View.UpdateFocusPerson(_person);
            }
        }

        /// <summary>
        /// Redraws the focus person so its dates appear in the new output format.
        /// </summary>
        [EventSubscription("DateFormatOutputUpdated", ThreadOption.UserInterface)]
        public void OnDateFormatOutputUpdated(object sender, EventArgs eventArgs)
        {
            View.UpdateFocusPerson(_person);
        }

        /// <summary>
        /// Item2 forces a redraw even when the same person is selected again; otherwise the view is
        /// refreshed only when the selection differs. Example: selecting person 12 while _person is
        /// 12 does nothing with Item2 false and redraws with Item2 true.
        /// </summary>
        [EventSubscription("PersonSelected", ThreadOption.UserInterface)]
        public void OnPersonSelected(object sender, EventArgs<Tuple<IPerson, bool>> eventArgs)
        {
            // Only the incoming person's ID is used; the person is fetched again through an int
            // lookup, so the cached person is the database instance rather than the event's
            // object.
            var n = (int)eventArgs.Data.Item1.ID;
            var the_person = _dbManager.People.Get(n);
            if (the_person != null)
            {
                if (_person == null || !_person.Equals(the_person) || eventArgs.Data.Item2)
                {
                    _person = the_person;
                    View.UpdateFocusPerson(the_person);
                }
            }
        }

        /// <summary>
        /// Serves both FactChanged and PersonFactAdded. The view redraws only when the fact belongs
        /// to the focus person or to a relationship where the focus person is primary or secondary;
        /// _person must be set.
        /// </summary>
        [EventSubscription("FactChanged", ThreadOption.UserInterface)]
        [EventSubscription("PersonFactAdded", ThreadOption.UserInterface)]
        public void OnPersonFactAdded(object sender, EventArgs<IFact> e)
        {
            var p_person = _dbManager.People.Get(_person.ID);
            if (p_person != null)
            {
                // A missing payload leaves the owner null, which matches neither branch and leaves
                // the view alone.
                var owner = (IFactContainer)null;
                if (e != null && e.Data != null)
                    owner = (e.Data as IOwned).Owner as IFactContainer;

                if (owner is IPerson)
                {
                    if (((e.Data as IOwned).Owner as IPerson).ID.Equals(_person.ID))
                    {
                        View.UpdateFocusPerson(_person);
                        return;
                    }
                }
                else if (owner is IRelationship)
                {
                    // relUpdated stops a second redraw. Example: rel.Primary is the focus person,
                    // so the view redraws once and the Secondary check is skipped.
                    var relUpdated = false;
                    var rel = owner as IRelationship;
                    if (rel.Primary != null)
                    {
                        if (p_person.ID.Equals(rel.Primary.ID))
                        {
                            relUpdated = true;
                            View.UpdateFocusPerson(_person);
                        }
                    }
                    if (rel.Secondary != null && !relUpdated)
                    {
                        if (p_person.ID.Equals(rel.Secondary.ID))
                        {
                            View.UpdateFocusPerson(_person);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same routing as OnPersonFactAdded, but the owner is read from Item2 of the tuple; a null
        /// owner is ignored.
        /// </summary>
        [EventSubscription("PersonFactDeleted", ThreadOption.UserInterface)]
        public void OnPersonFactDeleted(object sender, EventArgs<Tuple<FactData, IFactContainer, bool>> e)
        {
            var p_person = _dbManager.People.Get(_person.ID);
            if (p_person != null && e.Data.Item2 != null)
            {
                var owner = e.Data.Item2;
                if (owner is IPerson)
                {
                    if (p_person.ID.Equals((owner as IPerson).ID))
                    {
                        View.UpdateFocusPerson(_person);
                        return;
                    }
                }
                else if (owner is IRelationship)
                {
                    var relUpdated = false;
                    var rel = owner as IRelationship;
                    if (rel.Primary != null)
                    {
                        if (p_person.ID.Equals(rel.Primary.ID))
                        {
                            relUpdated = true;
                            View.UpdateFocusPerson(_person);
                        }
                    }
                    if (rel.Secondary != null && !relUpdated)
                    {
                        if (p_person.ID.Equals(rel.Secondary.ID))
                        {
                            View.UpdateFocusPerson(_person);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// The flag becomes true only when the runtime type is exactly AncestrySearchProvider,
        /// since GetType().Equals rejects subclasses; a null provider clears it. The view then
        /// reloads the record, and listeners are told that merge items were removed.
        /// </summary>
        [EventSubscription("SearchProviderChanged", ThreadOption.UserInterface)]
        public void OnProviderChanged(object sender, EventArgs<SearchProvider> e)
        {
            this._AncestrySearchProvider = false;
            if (e.Data != null)
                this._AncestrySearchProvider = e.Data.GetType().Equals(typeof(AncestrySearchProvider));
            View.LoadRecord();
            MergeItemRemoved.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both flags need backendReady, and the provider names are matched case-insensitively; the
        /// names differ, so at most one flag is true. The view is then told that the page changed.
        /// </summary>
        [EventSubscription("CurrentPageSearchProviderChanged", ThreadOption.UserInterface)]
        public void OnCurrentPageProviderChanged(object sender, EventArgs<(string providerName, bool backendReady)> e)
        {
            CurrentPageIsAncestryLocalPage = e.Data.backendReady && String.Equals(e.Data.providerName, "Ancestry Search", StringComparison.OrdinalIgnoreCase);
            CurrentPageIsFamilySearchLocalPage = e.Data.backendReady && String.Equals(e.Data.providerName, "FamilySearch Search", StringComparison.OrdinalIgnoreCase);
            View.OnCurrentPageChanged();
        }

        /// <summary>
        /// A fetched record clears any earlier error and sets the provider flag. The record is used
        /// as a SearchRecord: when it carries a View, only that view's location and data are loaded
        /// as a veiled result; otherwise the full record is loaded. Either path logs an information
        /// trace with event id 6.
        /// </summary>
        [EventSubscription("RecordFetched", ThreadOption.UserInterface)]
        public void OnRecordFetched(object sender, EventArgs<Tuple<Record, FTM.Research.BusinessEntities.Match>> eventArgs)
        {
            this._error = false;
            _record = eventArgs.Data.Item1;
            _AncestrySearchProvider = true;
            if ((_record as SearchRecord).View != null)
            {
                View.LoadVeiledResult((_record as SearchRecord).View.Location, (_record as SearchRecord).View.Data, "");
                Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, 6, "WebSearch.VeiledRecordLoaded");
            }
            else
            {
                View.LoadRecord();
                Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, 6, "WebSearch.RecordLoaded");
            }
        }

        /// <summary>
        /// Unknown person IDs are ignored. userActivated is true only when the event says so and
        /// the work item's ScreenScrapeEnabled state is false; that state entry must hold a bool,
        /// or the cast throws.
        /// </summary>
        [EventSubscription("OnShowMergeFSHistoricalRecords", ThreadOption.UserInterface)]
        public void OnShowMergeFSHistoricalRecords(object sender, EventArgs<(PersonID, bool)> e)
        {
            var tmpPerson = this._dbManager.People.Get(e.Data.Item1);
            if (tmpPerson is null)
                return;
            var userActivated = (e.Data.Item2 && !(bool)base.WorkItem.State["ScreenScrapeEnabled"]);
            View.ShowMergeFSHistoricalRecordsControl(tmpPerson, userActivated);
        }

        /// <summary>
        /// Does nothing for an unknown ID. Otherwise it publishes the found person as the focus of
        /// a new FamilyInfo and then publishes the hint ID.
        /// </summary>
        internal void SelectFamilySearchHint(PersonID id)
        {
            var person = this._dbManager.People.Get(id);
            if (person == null)
                return;

            SelectedPersonInfo.Raise(this, new EventArgs<FamilyInfo>(
                new FamilyInfo()
                {
                    FocusPerson = person
                }
            ));
            FamilySearchHintSelected.Raise(this, new EventArgs<PersonID>(id));
        }

        /// <summary>
        /// First branch: with scraping on and a veiled record loaded, the record is reloaded while
        /// the flag is false and the flag is then restored, so AncestryProvider reports false only
        /// during that LoadRecord call. Otherwise, with no record or after a failure, whatever
        /// e.Data holds, the pane is reset. In every other case nothing happens.
        /// </summary>
        [EventSubscription("TextScrapeEnabled", ThreadOption.UserInterface)]
        public void OnTextScrapeEnabled(object sender, EventArgs<bool> e)
        {
            if (e.Data && this._AncestrySearchProvider && this._record != null && (this._record as SearchRecord).View != null)
            {
                this._AncestrySearchProvider = false;
                View.LoadRecord();
                this._AncestrySearchProvider = true;
            }
            else if (this._record == null || this._error)
            {
                // Reset: the error is cleared, the provider flag is dropped for good, the record
                // view is reloaded and the error display is hidden.
                this._error = false;
                this._AncestrySearchProvider = false;
                View.LoadRecord();
                View.Error(false, null);
            }
        }

        [EventSubscription("FetchingRecord", ThreadOption.UserInterface)]
        public void OnFetchingRecord(object sender, EventArgs eventArgs)
        {
            View.Wait(true);
        }

        /// <summary>
        /// Marks the failure, so that a later TextScrapeEnabled resets the pane, and shows the
        /// message in the view.
        /// </summary>
        [EventSubscription("FetchFailed", ThreadOption.UserInterface)]
        public void OnFetchFailed(object sender, EventArgs<string> eventArgs)
        {
            var ret = eventArgs.Data;
            this._error = true;
            View.Error(true, ret);
        }

        /// <summary>
        /// <para> Share selected web page information with results/fact pane when user requests a scrape. </para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// It calls <see cref="IResearchFactsView.ShowPopup(bool)" /> to show the scrape popup.
        /// </para>
        /// </remarks>
        [EventSubscription("WebPageTextSelected", ThreadOption.UserInterface)]
        public void OnWebPageTextSelected(object sender, EventArgs<IFact> eventArgs)
        {
            _scrapedFact = eventArgs.Data;
            // Text must not be null. Splitting on CR and LF separately leaves empty pieces between
            // CRLF pairs; trimming and dropping blank pieces removes them. Example: "John Smith"
            // and "1850", padded with spaces and separated by two CRLFs, come out joined below as
            // "John Smith, 1850".
            var cleanedText = _scrapedFact.Text.Split(new[] { '\r', '\n' })
                                                .Select(s => s.Trim())
                                                .Where(s => !string.IsNullOrWhiteSpace(s));

            _scrapedFact.Text = string.Join(", ", cleanedText);
            View.ShowPopup(true);
        }

        /// <summary>
        /// <para> Refresh or clean up whatever was being used at the scrape popup panel/control. </para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// It calls <see cref="IResearchFactsView.ShowPopup(bool)" /> to hide the panel/control.
        /// </para>
        /// </remarks>
        [EventSubscription("WebPageTextDeselected", ThreadOption.UserInterface)]
        public void OnWebPageTextDeselected(object sender, EventArgs eventArgs)
        {
            _scrapedFact = null;
            View.ShowPopup(false);
        }

        /// <summary>
        /// Redraws the focus person, removes every fact of the deleted type from the record's focus
        /// person and reloads the record; _record and its FocusPerson must be set.
        /// </summary>
        [EventSubscription("FactTypeDeleted", ThreadOption.UserInterface)]
        public void HandleFactTypeDeleted(object sender, EventArgs<IFactType> e)
        {
            View.UpdateFocusPerson(_person);
            foreach (var fact in _record.FocusPerson.Facts.FindAll(e.Data.ID))
                _record.FocusPerson.Facts.Delete(fact);
            View.LoadRecord();
        }

        #endregion Eventhandlers

        #region Methods

        /// <summary>
        /// <para> Handles event publishing anytime another WI has just been activated. </para>
        /// </summary>
        /// <remarks>
        /// <para>
        /// It calls <see cref="ResearchFactsViewPresenter.OnPersonSelected(object,EventArgs{Tuple{IPerson,bool}})"/>.
        /// </para><para>
        /// It is subscribed to the <see cref="WorkItem.Activated"/> event.
        /// </para>
        /// </remarks>
        private void WorkItem_Activated(object sender, EventArgs e)
        {
            // The root work item's SelectedPerson entry must be set. The person is read again by
            // ID and passed with Item2 false, so the view refreshes only when the selection
            // differs from _person.
            var p = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
            this.OnPersonSelected(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(_dbManager.People.Get(p.ID), false)));
        }

        /// <summary>
        /// Runs once the view is attached and does the same sync as WorkItem_Activated, so the view
        /// starts on the selected person.
        /// </summary>
        protected override void OnViewSet()
        {
            base.OnViewSet();
            var p = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
            this.OnPersonSelected(this, new EventArgs<Tuple<IPerson, bool>>(Tuple.Create(_dbManager.People.Get(p.ID), false)));
        }

        /// <summary>
        /// Returns the PeCoFactTypes setting. When it is null or empty, a fresh list of birth,
        /// marriage and death with order values 1, 2 and 3 is returned instead and is not stored
        /// back.
        /// </summary>
        public OrderedFactTypesList GetSelectedFacts()
        {
            var setting = ((DataManager)_dbManager).Settings.PeCoFactTypes;
            if (setting == null || setting.Count == 0)
            {
                setting = new OrderedFactTypesList();
                setting.Add(new OrderedFactTypeItem(FactTypeID.BIRTH, 1));
                setting.Add(new OrderedFactTypeItem(FactTypeID.MARRIAGE, 2));
                setting.Add(new OrderedFactTypeItem(FactTypeID.DEATH, 3));
            }

            return setting;
        }

        /// <summary>
        /// Any exception from the lookup is swallowed and returned as null, so callers such as the
        /// Record setter skip unknown types.
        /// </summary>
        internal IFactType GetFactType(FactTypeID id)
        {
            IFactType ft = null;

            try
            {
                ft = _dbManager.FactTypes.Get(id);
            }
            catch (Exception)
            { }

            return ft;
        }

        /// <summary>
        /// Example: Ann and Bo give "Ann, Bo, ", and cutting the last two characters leaves "Ann,
        /// Bo". An empty list leaves length 0, so no cut happens and "" is returned.
        /// </summary>
        public string FormatChildFacts(IList<IChild> children)
        {
            var result = new StringBuilder();
            foreach (var child in children)
            {
                result.AppendFormat("{0}, ", child.Person.Name);
            }

            if (result.Length >= 2)
                result.Length -= 2;

            return result.ToString();
        }

        /// <summary>
        /// Lets the user pick a fact type for a found fact, copies its date, place, text and first
        /// citation into a new fact on the record's focus person, and adds that fact through
        /// AddFact. The caller's dontShowFactTypes list is extended in place.
        /// </summary>
        public void GetSelectFactsDialog(IFact fact, List<FactTypeID> dontShowFactTypes)
        {
            //Hide spouse fact type
            if (this._AncestrySearchProvider)
            {
                var spouseFts = _dbManager.FactTypes.FindAll(FactTypeInfo.Spouse);
                foreach (var spouseFt in spouseFts)
                {
                    dontShowFactTypes.Add(spouseFt.ID);
                }
            }

            using (var addFact = new AddFactDialog(_dbManager, FactTypeInfo.FactTypeONLY, dontShowFactTypes, false))
            {
                // _addFact is reset before ShowDialog and read afterwards to tell whether the user
                // confirmed a type; _fact holds the chosen type.
                addFact._addFact = false;
                addFact.ShowDialog();

                if (addFact._addFact)
                {
                    var ft = new FactData(new FactTypeData(GetFactType(addFact._fact.ID)));
                    var todos = FactTypeInfo.Unused;

                    // A date counts only when its string form is not empty; a place only needs to
                    // be non-null.
                    if (fact.Date != null && !string.IsNullOrEmpty(fact.Date.ToString()))
                    {
                        ft.Date = fact.Date;
                        if ((addFact._fact.Info & FactTypeInfo.Date) != FactTypeInfo.Date)
                        {
                            todos |= FactTypeInfo.Date;
                        }
                    }

                    if (fact.Place != null)
                    {
                        ft.Place = fact.Place;
                        if ((addFact._fact.Info & FactTypeInfo.Place) != FactTypeInfo.Place)
                        {
                            todos |= FactTypeInfo.Place;
                        }
                    }

                    if (!string.IsNullOrEmpty(fact.Text))
                    {
                        // For text, the stored type gets the Text flag at once, and ft is built
                        // again from that updated type before the text is set.
                        _dbManager.FactTypes.Get(addFact._fact.ID).Info = (addFact._fact.Info | FactTypeInfo.Text);
                        if ((addFact._fact.Info & FactTypeInfo.Text) != FactTypeInfo.Text)
                        {
                            todos |= FactTypeInfo.Text;
                        }

                        var oldFt = ft;
                        ft = new FactData(new FactTypeData(GetFactType(addFact._fact.ID)));
                        ft.Date = oldFt.Date;
                        ft.Place = oldFt.Place;
                        ft.Text = new Text(fact.Text);
                    }

                    // Writes the gathered flags into the stored fact type, looked up by ft's type
                    // ID.
                    _dbManager.FactTypes.Get(ft.Type.ID).Info |= todos;

                    var newFact = new Fact(_record.FocusPerson, ft);

                    // Only the first citation of the source fact is carried. The record's citation
                    // with the same ID is reused, or the source citation is attached to the
                    // record, and the new fact gets a reference to it unless it already holds that
                    // ID.
                    var srcCitation = ((ICitationContainer)fact).Citations.GetAll().FirstOrDefault();
                    if (srcCitation != null)
                    {
                        var srcCitationRef = new SourceCitationReference((_record.Citations.Get(srcCitation.ID) ?? _record.Citations.Attach(srcCitation)) as SourceCitation);
                        if (((ICitationContainer)newFact).Citations.Get(srcCitationRef.ID) == null)
                        {
                            ((ICitationContainer)newFact).Citations.Attach(srcCitationRef);
                        }
                    }
                    AddFact(newFact);
                }
            }
        }

        /// <summary>
        /// The dialog title's "&lt;FactType&gt;" placeholder is replaced by the given text; the
        /// dialog is returned undisposed, for the caller to show and dispose.
        /// </summary>
        public EditFactDialog GetInsertFactsDialog(string FactType)
        {
            var insertFactsDlg = new EditFactDialog();
            insertFactsDlg.Text = insertFactsDlg.Text.Replace("<FactType>", FactType);

            return insertFactsDlg;
        }

        public ScrapePopup GetScrapePopupDialog()
        {
            return new ScrapePopup(_scrapedFact);
        }

        public void Login()
        {
            FTMSecurity.Login(false);
        }

        public void JoinNow()
        {
            Utils.OpenUrlInBrowser(InstallerLib.Registration.TrialUtils.GetTrialLink());
        }

        public void Browse(string url)
        {
            Utils.OpenUrlInBrowser(url);
        }

        public void FtmBrowse(string url)
        {
            Utils.OpenUrlInBrowser(url);
        }

        public string GetLocalizedAncestryHost()
        {
            // Drops the first four characters of the configured host; a host shorter than four
            // characters makes Substring throw.
            return TaldaTor.Shared.LocationConfiguration.LocationProvider.Current.AncestryURL.Host.Substring(4);
        }

        /// <summary>
        /// Copies the incoming type's Info flags onto the stored fact type when they differ; types
        /// missing from the database are left alone.
        /// </summary>
        internal void HandleFactTypeChanges(FactData fact)
        {
            var factType = fact.Type.Info;
            var dbType = _dbManager.FactTypes.Get(fact.Type.ID);
            if (dbType == null)
            {
                return;
            }

            if (factType != dbType.Info)
            {
                dbType.Info = factType;
            }
        }

        /// <summary>
        /// Activation re-syncs the selected person and deactivation closes the popup; OnTearingDown
        /// removes the same handlers, so the work item's events stop referring to this presenter.
        /// </summary>
        public override void OnBuiltUp(string id)
        {
            WorkItem.Activated += WorkItem_Activated;
            WorkItem.Deactivated += WorkItem_Deactivated;
        }

        private void WorkItem_Deactivated(object sender, EventArgs e)
        {
            View.ClosePopup();
        }

        public override void OnTearingDown()
        {
            WorkItem.Activated -= WorkItem_Activated;
            WorkItem.Deactivated -= WorkItem_Deactivated;
        }

        /// <summary>
        /// Finds the fact of the given type in the same place AddFact writes to: for spouse-flagged
        /// types, the first clan that holds an "E" member; for other types, the record's focus
        /// person. Returns null when none matches or, on the person path, when the record or focus
        /// person is missing.
        /// </summary>
        private IFact FindFact(FactTypeData ft)
        {
            IFact fact = null;

            if ((ft.Info & FactTypeInfo.Spouse) == FactTypeInfo.Spouse)
            {
                var evClan = (Clan)null;
                foreach (var clan in _record.Clans)
                {
                    foreach (var member in clan.Members)
                        if (member.Role == "E")
                        {
                            evClan = clan;
                            break;
                        }
                    // The inner break only leaves the member loop; this check stops the outer loop
                    // at the first matching clan.
                    if (evClan != null)
                        break;

                }
                if (evClan != null)
                    fact = evClan.Facts.Find(f => f.Type.ID == ft.ID);
            }
            else
                fact = _record?.FocusPerson?.Facts?.Find(f => f.Type.ID == ft.ID);

            return fact;
        }

        /// <summary>
        /// Adds the fact to the clan/person in focus.
        /// </summary>
        internal void AddFact(IFact fact)
        {
            // Without a record or focus person, the fact is dropped silently.
            if (_record == null || _record.FocusPerson == null)
                return;

            // Spouse-flagged facts never go to the focus person; they go to the first clan that
            // has a member with role "E".
            if ((fact.Type.Info & FactTypeInfo.Spouse) == FactTypeInfo.Spouse)
            {
                var evClan = (Clan)null;
                foreach (var clan in _record.Clans)
                {
                    foreach (var member in clan.Members)
                        if (member.Role == "E")
                        {
                            evClan = clan;
                            break;
                        }
                    if (evClan != null)
                        break;

                }
                if (evClan != null)
                {
                    // An existing clan fact of the same type is updated in place with the incoming
                    // values, and the incoming fact itself is not attached.
                    var existingFact = evClan.Facts.Find(f => f.Type.ID == fact.Type.ID);
                    if (existingFact != null)
                    {
                        EditFact(fact, new FactData(existingFact));
                        return;
                    }
                    else
                    {
                        evClan.Facts.Attach(fact);
                        return;
                    }
                }
                else
                {
                    // When no such clan exists, a person is created in the record with the sex
                    // opposite to the focus person, placed in a new clan under role "E", and the
                    // fact is attached to that clan. Example: a focus person whose Sex is not Male
                    // gets a Male partner. Needs _person.
                    var ev = _record.People.Create(new PersonData() { ID = Guid.NewGuid() });
                    ev.Sex = _person.Sex != Sex.Male ? Sex.Male : Sex.Female;
                    var newClan = _record.AddClan();
                    newClan.AddMember(new ClanMember("E", ev.ID));
                    newClan.Facts.Attach(fact);
                    return;
                }
            }

            // Only a same-type fact whose display text is empty or the unknown-name string is
            // reused. Example: an empty Birth placeholder from the Record setter is filled, while
            // a Birth that already has data stays and the new one is attached beside it.
            var existingPerFact = _record.FocusPerson.Facts.Find(f => f.Type.ID == fact.Type.ID && (string.IsNullOrEmpty(f.ToString()) || f.ToString() == GlobalStrings.PersonNameUnknown));
            if (existingPerFact != null)
            {
                // The reused fact's citations are replaced by those of the incoming fact before
                // EditFact copies its values.
                var citCont = existingPerFact as ICitationContainer;
                foreach (var cit in citCont.Citations.GetAll())
                    citCont.Citations.Detach(cit);

                foreach (var cit in (fact as ICitationContainer).Citations.GetAll())
                    citCont.Citations.Attach(cit);

                EditFact(fact, new FactData(existingPerFact));
                return;
            }

            _record.FocusPerson.Facts.Attach(fact);
        }

        /// <summary>
        /// Each entry becomes a new unowned fact of the key's type, with the value as its text and
        /// every citation of the focus person's Name fact, and is added through AddFact. If the
        /// record has no Name fact, nothing is added.
        /// </summary>
        internal void HandleNameFixes(Dictionary<FactTypeID, string> nameFixes)
        {
            var sourceName = _record?.FocusPerson?.Facts?.Find(name => name.Type.ID == FactTypeID.Name);

            if (sourceName == null)
                return;

            var sourceCitationCont = sourceName as ICitationContainer;

            foreach (var fix in nameFixes.Keys)
            {
                var newFact = new Fact(null, new FactData(new FactTypeData(fix), new Text(nameFixes[fix])));

                var fixCitationCont = newFact as ICitationContainer;

                foreach (var sourceCit in sourceCitationCont.Citations.GetAll())
                {
                    fixCitationCont.Citations.Attach(sourceCit);
                }
                AddFact(newFact);
            }
        }

        /// <summary>
        /// Steps run in this order: the fact type's flags are synced, the matching fact is found,
        /// and the result citation is resolved against the record, reusing one with the same ID or
        /// attaching it. The main fact is then written, name fixes follow, and MergeItemAdded is
        /// raised.
        /// </summary>
        internal void HandlePopupResult(ScrapePopup popup)
        {
            HandleFactTypeChanges(popup.ResultFact);

            var fact = FindFact(popup.ResultFact.Type);
            var citation = new SourceCitationReference((_record.Citations.Get(popup.ResultCitation.ID) ?? _record.Citations.Attach(popup.ResultCitation)) as SourceCitation);

            // A new fact gets the citation unless it already holds it. An existing fact instead
            // loses all its citations, keeps only this one and takes the popup's values through
            // EditFact.
            if (fact == null)
            {
                var newFact = new Fact(_record.FocusPerson, popup.ResultFact);
                if (((ICitationContainer)newFact).Citations.Get(citation.ID) == null)
                {
                    ((ICitationContainer)newFact).Citations.Attach(citation);
                }
                AddFact(newFact);
            }
            else
            {
                var factCont = fact as ICitationContainer;
                foreach (var existingCitation in factCont.Citations.GetAll())
                {
                    factCont.Citations.Detach(existingCitation);
                }
                factCont.Citations.Attach(citation);
                EditFact(fact, popup.ResultFact);
            }

            if (popup.NameFixes != null)
                HandleNameFixes(popup.NameFixes);

            MergeItemAdded.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Silently ignores a null name and a missing record, focus person or fact.
        /// </summary>
        internal void EditNameFact(FactID factID, IPersonName personName)
        {
            if (personName == null)
                return;

            if (_record == null)
                return;

            if (_record.FocusPerson == null)
                return;

            var name = _record.FocusPerson.Facts.Get(factID);
            if (name == null)
                return;

            // Concatenating null parts yields an empty string, so a name with no family, given or
            // suffix part stores "" instead of the name's Text.
            name.Text = String.IsNullOrEmpty(personName.FamilyName + personName.GivenName + personName.NameSuffix) ? "" : personName.Text;
        }

        /// <summary>
        /// Overwrites the old fact's place, date and text; a null new text becomes an empty string.
        /// </summary>
        internal void EditFact(IFact oldFact, FactData newFact)
        {
            if (oldFact == null || newFact == null)
                return;

            oldFact.Place = newFact.Place;
            oldFact.Date = newFact.Date;
            oldFact.Text = newFact.Text == null ? string.Empty : newFact.Text.Text;

            // If the fact now shows as empty or as the unknown-name string, its citations are
            // deleted from it. Each is also deleted from the record unless some person's fact in
            // the record still lists the same citation ID. Listeners are then told that a merge
            // item was removed.
            if (string.IsNullOrEmpty(oldFact.ToString()) || oldFact.ToString() == GlobalStrings.PersonNameUnknown)
            {
                var factCont = oldFact as ICitationContainer;
                foreach (var cit in factCont.Citations.GetAll())
                {
                    factCont.Citations.Delete(cit);
                    var isReferencedByOtherFact = false;
                    foreach (var person in _record.People.GetAll())
                    {
                        foreach (var fact in person.Facts.GetAll())
                        {
                            var citationContainer = fact as ICitationContainer;
                            if (citationContainer == null)
                                continue;

                            if (citationContainer.Citations.GetAll().Any(c => c.ID == cit.ID))
                                isReferencedByOtherFact = true;
                        }
                    }

                    if (isReferencedByOtherFact == false)
                    {
                        _record.Citations.Delete(cit);
                    }

                }

                MergeItemRemoved.Raise(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Row for a real fact, keyed by its type ID so that it sorts by type, and labelled with
        /// the type label.
        /// </summary>
        private SingleFact CreateSingleFact(IFact fact)
        {
            return new SingleFact(fact.Type.ID)
            {
                Fact = fact,
                Name = fact.Type.Label
            };
        }

        /// <summary>
        /// Read-only label and text row with no fact type, used for relatives.
        /// </summary>
        private SingleFact CreateSingleFact(string label, string data)
        {
            return new SingleFact(null)
            {
                Name = label,
                Text = data,
                ReadOnly = true
            };
        }

        /// <summary>
        /// Except works as a set difference, so the remainder holds no preferred fact and no
        /// duplicates. Example: preferred {B1} and all {B1, B2, D} give B1, B2, D.
        /// </summary>
        private IEnumerable<IFact> GetAllPreferredFirst(FactManager factsManager)
        {
            var prefFirst = factsManager.GetPreferred();
            return prefFirst.Concat(factsManager.GetAll().Except(prefFirst));
        }

        /// <summary>
        /// Rebuilds the result-pane rows from _record, which must be set: focus-person facts except
        /// Sex and invalid types, then clan facts, a row per father and mother, and one joined row
        /// each for spouses and children. The rows go to the view sorted by fact type.
        /// </summary>
        internal void UpdateScrapeView()
        {
            var SingleFacts = new List<SingleFact>();

            if (_record.FocusPerson != null)
            {
                //print person facts
                foreach (var fact in GetAllPreferredFirst(_record.FocusPerson.Facts))
                {
                    if (fact.Type.ID != FactTypeID.Sex && fact.Type.ID.IsValid)
                        SingleFacts.Add(CreateSingleFact(fact));
                }

                var fathers = new List<string>();
                var mothers = new List<string>();
                var spouses = new StringBuilder();
                var children = new StringBuilder();

                var personFacts = new List<IFact>();

                //Get clan person facts. this is done to prioritize spouse over parents over children in the result box.
                //otherwise spouse appears after children in the result pane.
                foreach (var clan in _record.Clans)
                {
                    foreach (var fact in GetAllPreferredFirst(clan.Facts))
                    {
                        personFacts.Add(fact);
                    }

                    //print relations than person fact
                    foreach (var member in clan.Members)
                    {
                        // The member's person must exist in the record. A null or unknown name
                        // becomes "", so empty "F" and "M" names still give rows, while empty "E"
                        // and "C" names are skipped.
                        var name = _record.People.Get(member.Person).Name;
                        var text = name == null || name.ToString() == GlobalStrings.PersonNameUnknown ? "" : name.ToString();

                        if (member.Role.Equals("F"))
                        {
                            fathers.Add(text);
                        }
                        else if (member.Role.Equals("M"))
                        {
                            mothers.Add(text);
                        }
                        else if (member.Role.Equals("E") && !string.IsNullOrEmpty(text))
                        {
                            spouses.AppendFormat("{0}, ", text);
                        }
                        else if (member.Role.Equals("C") && !string.IsNullOrEmpty(text))
                        {
                            children.AppendFormat("{0}, ", text);
                        }
                    }
                }

                //Add personFacts to list
                foreach (var fact in personFacts)
                {
                    SingleFacts.Add(CreateSingleFact(fact));
                }

                //Add fathers
                foreach (var fatherName in fathers)
                {
                    SingleFacts.Add(CreateSingleFact("F".ToKinship().ToProper(), fatherName));
                }

                //Add mothers
                foreach (var motherName in mothers)
                {
                    SingleFacts.Add(CreateSingleFact("M".ToKinship().ToProper(), motherName));
                }

                //Add spouses
                if (!string.IsNullOrEmpty(spouses.ToString().TrimEnd(',', ' ')))
                {
                    // The trailing separator is trimmed, and the row is added only when something
                    // remains.
                    SingleFacts.Add(CreateSingleFact(GlobalStrings.Spouse_S, spouses.ToString().TrimEnd(',', ' ')));
                }

                //Add children
                if (!string.IsNullOrEmpty(children.ToString()))
                {
                    SingleFacts.Add(CreateSingleFact(GlobalStrings.Children, children.ToString().TrimEnd(',', ' ')));
                }
            }

            // OrderBy is stable, so rows with equal keys keep the order they were added in;
            // label-only rows have a null type and use the default key. The add order above
            // therefore decides how rows with equal keys fall.
            foreach (var sf in SingleFacts.OrderBy(f => MergeViewFactTypeComparer.FactTypeIDToInt(f?.FactTypeID ?? default)))
                View.AddSingleFact(sf);
            SingleFacts.Clear();
        }

        #endregion Methods
        #region Properties

        /// <summary>
        /// Setting a record also seeds it: for each type from GetSelectedFacts, an empty fact is
        /// added through AddFact, so the record holds a placeholder that a later AddFact fills in
        /// place. Types unknown to the database are skipped.
        /// </summary>
        public Record Record
        {
            get { return _record; }
            set
            {
                _record = value;

                var selectedFact = GetSelectedFacts();
                if (selectedFact != null && selectedFact.Count > 0)
                {
                    foreach (var item in selectedFact)
                    {
                        var selectedType = GetFactType((FactTypeID)item.ID);
                        if (selectedType != null)
                            AddFact(new Fact(null, new FactData(new FactTypeData(selectedType))));
                    }
                }
            }
        }

        public bool AncestryProvider { get { return this._AncestrySearchProvider; } }

        /// <summary>
        /// Set only by OnCurrentPageProviderChanged.
        /// </summary>
        public bool CurrentPageIsFamilySearchLocalPage { get; private set; }

        public bool CurrentPageIsAncestryLocalPage { get; private set; }
        #endregion
    }
}
