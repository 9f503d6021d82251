/*
 * Shows a record fetched from a web search next to the person who is selected, and lets the user
 * merge that record's facts into it. Event-broker subscriptions keep _person in step with person
 * selection, fact edits and refreshes, and most of these end in View.UpdateFocusPerson.
 * Record-fetch, provider and scraping events decide whether the view shows a veiled result, the
 * record, an error or the scrape popup. Facts from the scrape popup or the add-fact dialog go
 * through HandlePopupResult or GetSelectFactsDialog into AddFact. AddFact attaches each fact to
 * the focus person or to a spouse clan, or overwrites a blank fact of the same type through
 * EditFact. UpdateScrapeView flattens the record's facts and clan members into sorted SingleFact
 * rows for the view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Web;
using System.Windows;
using InstallerLib.Registration;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.UIElements;
using System.IO;
using Microsoft.Practices.SmartClient;
using FTM.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using FTM.Data;
using WebServiceProxies;
using TaldaTor.Shared.Extra.Person;
using FTM.Research.BusinessEntities;
using System.Linq;
using FTM.Shared.Utils;
namespace FTM.Research
{
    /// <summary>
    /// Presenter for IResearchFactsView. Every subscription below asks for
    /// ThreadOption.UserInterface, so the handlers call View members directly.
    /// </summary>
    public class ResearchFactsViewPresenter : Microsoft.Practices.SmartClient.Library.Presenter<IResearchFactsView>
    {
        /// <summary>
        /// Published to subscribers in the same WorkItem after HandlePopupResult has merged a popup
        /// result into the record.
        /// </summary>
        [EventPublication("MergeItemAdded", PublicationScope.WorkItem)]
        public event EventHandler<System.EventArgs> MergeItemAdded;

        /// <summary>
        /// Raised when the search provider changes and when EditFact removes the citations of a
        /// fact that was left blank.
        /// </summary>
        [EventPublication("MergeItemRemoved", PublicationScope.WorkItem)]
        public event EventHandler<System.EventArgs> MergeItemRemoved;

        /// <summary>
        /// The person shown in focus. OnPersonSelected sets it, and OnPersonNameChanged replaces it
        /// when the IDs match. Several handlers dereference it, so a selection must have happened
        /// before they run.
        /// </summary>
        private TaldaTor.Shared.Interfaces.IPerson _person;
        /// <summary>
        /// OnRecordFetched sets this true. OnProviderChanged recomputes it from the provider's
        /// type. OnTextScrapeEnabled clears it only while one LoadRecord call runs.
        /// </summary>
        bool _AncestrySearchProvider;
        IDataService _dbManager;
        /// <summary>
        /// Built from the text the user selected on the web page. It is kept until
        /// GetScrapePopupDialog wraps it, and it is set to null on deselection.
        /// </summary>
        private IFact _scrapedFact;
        Record _record;
        /// <summary>
        /// Set by OnFetchFailed and cleared by OnRecordFetched or by the reset branch of
        /// OnTextScrapeEnabled. This lets a later scrape-enable clear the error display.
        /// </summary>
        bool _error;

        public ResearchFactsViewPresenter([ServiceDependency] IDataService dataManager)
        {
            _dbManager = dataManager;
        }

        public Record Record
        {
            get { return _record; }
            set
            {
                // The record is stored first because AddFact returns early while _record or its
                // FocusPerson is null. The seeding below only adds rows to a record that already
                // has a focus person.
                _record = value;
                // Adds one empty fact for each configured frequent fact type, in list order. With
                // no settings, GetSelectedFacts falls back to birth, death and occupation, so the
                // record starts with three blank rows.
                var FrequentUsedFactTypes = GetSelectedFacts();
                if (FrequentUsedFactTypes != null && FrequentUsedFactTypes.Count > 0)
                {
                    foreach (OrderedFactTypeItem ft in FrequentUsedFactTypes)
                    {
                        // GetFactType swallows lookup errors and returns null, so a missing type
                        // is skipped instead of throwing.
                        IFactType ftype = GetFactType(ft.ID);
                        if (ftype != null)
                        {
                            // The blank fact has no owner, and AddFact decides where it goes. For
                            // a non-shared type that already has a blank fact on the focus person,
                            // EditFact overwrites that fact instead of adding a second one.
                            AddFact(new Fact(null, new FactData(new FactTypeData(ftype))));
                        }
                    }
                }
            }
        }

        public bool AncestryProvider { get { return _AncestrySearchProvider; } }


        #region [ Added Person ]

        [EventSubscription("PersonAdded", ThreadOption.UserInterface)]
        public void OnPersonAdded(object sender, FTM.Shared.EventArgs<IPerson> e)
        {
            // The added person is only checked for null. The view is refreshed with the stored
            // _person.
            if (e.Data != null)
                View.UpdateFocusPerson(_person);
        }

        #endregion

        #region [ General refresh ]

        [EventSubscription("GlobalRefresh", Thread = ThreadOption.UserInterface)]
        public void OnGlobalRefresh(object sender, System.EventArgs e)
        {
            View.UpdateFocusPerson(_person);
        }

        #endregion

        #region [ Person Name Changed ]

        [EventSubscription("PersonNameChanged", ThreadOption.UserInterface)]
        public void OnPersonNameChanged(object sender, FTM.Shared.EventArgs<IPerson> e)
        {
            if (e.Data == null)
                return;

            // Only a rename of the displayed person swaps in the new instance and redraws. Renames
            // of other people are ignored.
            if (e.Data.ID == _person.ID)
            {
                _person = e.Data;
                View.UpdateFocusPerson(_person);
            }
        }

        #endregion

        #region [ Preferred Fact Changed ]

        [EventSubscription("PreferredPersonFactChanged", ThreadOption.UserInterface)]
        public void HandlePreferredPersonFactChanged(object sender, FTM.Shared.EventArgs<Tuple<TaldaTor.Shared.Interfaces.IPerson, TaldaTor.Shared.Interfaces.FactTypeID>> e)
        {
            // Events without a person are ignored. Otherwise the view redraws the stored _person,
            // whichever person's preferred fact changed.
            if (e.Data.Item1 == null)
                return;

            View.UpdateFocusPerson(_person);
        }

        #endregion

        #region [ DateFormatOutputUpdated: bugfix 3107 ]

        [EventSubscription("DateFormatOutputUpdated", ThreadOption.UserInterface)]
        public void OnDateFormatOutputUpdated(object sender, EventArgs eventArgs)
        {
            // Redraws the focus person so that displayed dates are rendered again after the output
            // format changes.
            View.UpdateFocusPerson(_person);
        }

        #endregion

        #region [ Person Event Handlers ]

        [EventSubscription("PersonSelected", ThreadOption.UserInterface)]
        public void OnPersonSelected(object sender, FTM.Shared.EventArgs<Tuple<IPerson, bool>> eventArgs)
        {
            // The ID is cast to int and the person is reloaded through the data service. The view
            // therefore receives the stored instance, not the one carried by the event.
            int pid = (int)eventArgs.Data.Item1.ID;
            IPerson p = _dbManager.People.Get(pid);
            if (p != null)
            {
                // Redraws only when nothing was shown yet, a different person was chosen, or Item2
                // forces it. WorkItem_Activated and OnViewSet pass false, so reselecting the same
                // person from there changes nothing.
                if (_person == null || !_person.Equals(p) || eventArgs.Data.Item2)
                {
                    _person = p;
                    View.UpdateFocusPerson(p);
                }
            }
        }

        #endregion

        #region [ Person Fact Added/Deleted Event Handlers ]

        [EventSubscription("FactChanged", ThreadOption.UserInterface)]
        [EventSubscription("PersonFactAdded", ThreadOption.UserInterface)]
        public void OnPersonFactAdded(object sender, FTM.Shared.EventArgs<IFact> e)
        {
            // Reloads the focus person by ID. If that person no longer exists, nothing is
            // refreshed.
            IPerson p = _dbManager.People.Get(_person.ID);

            if (p != null)
            {
                IFactContainer owner = null;
                // The owner comes from the fact's IOwned owner. A null event or fact leaves owner
                // null, and neither branch below runs.
                if (e != null && e.Data != null)
                    owner = ((e.Data as IOwned).Owner as IFactContainer);
                // bug 3255 check for relationship owner
                if (owner is IPerson)
                {
                    // A person-owned fact triggers a redraw only when its owner is the focus
                    // person.
                    if ((((e.Data as IOwned).Owner as IPerson)).ID.Equals(_person.ID))
                    {
                        View.UpdateFocusPerson(_person);
                        return;
                    }
                }
                else if (owner is IRelationship)
                {
                    // A relationship fact triggers a redraw when the focus person is either
                    // partner. displayedPerson prevents a second redraw when both sides carry the
                    // same ID.
                    bool displayedPerson = false;
                    IRelationship rel = (owner as IRelationship);
                    if (rel.Primary != null)
                    {
                        if (p.ID.Equals(rel.Primary.ID))
                        {
                            displayedPerson = true;
                            View.UpdateFocusPerson(_person);
                        }
                    }
                    if (rel.Secondary != null && !displayedPerson)
                    {
                        if (p.ID.Equals(rel.Secondary.ID))
                        {
                            View.UpdateFocusPerson(_person);
                        }
                    }
                }
            }
        }

        [EventSubscription("PersonFactDeleted", ThreadOption.UserInterface)]
        public void OnPersonFactDeleted(object sender, FTM.Shared.EventArgs<Tuple<FactData, IFactContainer>> e)
        {
            // The deleted fact no longer reaches its owner through the event data, so the former
            // container arrives in Item2. Without a container, nothing is refreshed.
            IPerson p = _dbManager.People.Get(_person.ID);

            if (p != null && e.Data.Item2 != null)
            {
                IFactContainer owner = e.Data.Item2;
                // bug 3255 check for relationship owner
                if (owner is IPerson)
                {
                    // Same owner test as in OnPersonFactAdded, applied to the container taken from
                    // the event.
                    if (p.ID.Equals((owner as IPerson).ID))
                    {
                        View.UpdateFocusPerson(_person);
                        return;
                    }
                }
                else if (owner is IRelationship)
                {
                    // Mirrors the relationship check in OnPersonFactAdded: at most one redraw,
                    // whether the focus person is the primary or the secondary partner.
                    bool displayedPerson = false;
                    IRelationship rel = (owner as IRelationship);
                    if (rel.Primary != null)
                    {
                        if (p.ID.Equals(rel.Primary.ID))
                        {
                            displayedPerson = true;
                            View.UpdateFocusPerson(_person);
                        }
                    }
                    if (rel.Secondary != null && !displayedPerson)
                    {
                        if (p.ID.Equals(rel.Secondary.ID))
                        {
                            View.UpdateFocusPerson(_person);
                        }
                    }
                }
            }
        }

        #endregion

        #region [ Web Search Provider Event Handlers ]

        [EventSubscription("SearchProviderChanged", ThreadOption.UserInterface)]
        public void OnProviderChanged(object sender, FTM.Shared.EventArgs<FTM.Research.BusinessEntities.SearchProvider> e)
        {
            // The flag is reset first so that a null provider leaves it false. GetType is compared
            // exactly, so only the AncestrySearchProvider type itself sets it, not a subtype.
            _AncestrySearchProvider = false;
            if (e.Data != null)
            {
                _AncestrySearchProvider = (e.Data.GetType().Equals(typeof(FTM.Research.BusinessEntities.AncestrySearchProvider)));
            }

            // Reloads the record under the new flag, then publishes MergeItemRemoved to WorkItem
            // subscribers.
            this.View.LoadRecord();
            this.MergeItemRemoved.Raise(this, System.EventArgs.Empty);
        }

        #endregion

        #region [ Web Record Event Handlers ]

        [EventSubscription("RecordFetched", ThreadOption.UserInterface)]
        public void OnRecordFetched(object sender, FTM.Shared.EventArgs<Tuple<Record, Match>> eventArgs)
        {
            _error = false;
            _record = eventArgs.Data.Item1;
            // Every fetched record sets the flag true, whatever provider was selected before.
            _AncestrySearchProvider = true;

            // The direct cast requires the fetched record to be a SearchRecord.
            SearchRecord rec = (SearchRecord)_record;
            // A record with a View is shown in veiled form from its Location and Data, with an
            // empty third argument. Otherwise the full record is loaded. Each path traces its own
            // instrumentation event.
            if (rec.View != null)
            {
                this.View.LoadVeiledResult(rec.View.Location, rec.View.Data, "");
                FTM.Shared.Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, 6, "WebSearch.VeiledRecordLoaded", null);
            }
            else
            {
                this.View.LoadRecord();
                FTM.Shared.Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information, 6, "WebSearch.RecordLoaded", null);
            }
        }

        #endregion

        #region [ Scraping Box Event Handlers ]

        [EventSubscription("TextScrapeEnabled", ThreadOption.UserInterface)]
        public void OnTextScrapeEnabled(object sender, FTM.Shared.EventArgs<bool> e)
        {
            // Enabling scraping on a veiled record with the flag set clears the flag for one
            // LoadRecord call only, then restores it for the handlers that follow.
            if (e.Data == true && _AncestrySearchProvider == true && _record != null && ((SearchRecord)_record).View != null)
            {
                _AncestrySearchProvider = false;
                View.LoadRecord();
                _AncestrySearchProvider = true;
            }
            else if ((_record == null || _error))
            {
                _error = false;
                _AncestrySearchProvider = false;
                View.LoadRecord();
                View.Error(false, null);
            }
        }

        [EventSubscription("FetchingRecord", ThreadOption.UserInterface)]
        public void OnFetchingRecord(object sender, EventArgs eventArgs)
        {
            // Puts the view into its waiting state while a record is being fetched.
            View.Wait(true);
        }

        [EventSubscription("FetchFailed", ThreadOption.UserInterface)]
        public void OnFetchFailed(object sender, FTM.Shared.EventArgs<string> eventArgs)
        {
            string message = eventArgs.Data;
            // Remembers the failure so that the next TextScrapeEnabled event resets the view.
            _error = true;
            View.Error(true, message);
        }

        #endregion

        #region [ Web Page Text Scraping Event Handlers ]

        [EventSubscription("WebPageTextSelected", ThreadOption.UserInterface)]
        public void OnWebPageTextSelected(object sender, FTM.Shared.EventArgs<IFact> eventArgs)
        {
            _scrapedFact = eventArgs.Data;

            // bug 3344 remove empty lines in scraped data
            StringBuilder sb = new StringBuilder();
            // Splitting on both CR and LF leaves an empty piece inside each CRLF pair, and the
            // length test drops those pieces. Example: "John\r\n\r\n Smith \r\n" gives "John", "",
            // "", "", " Smith ", "", "" and ends as "John Smith". A line of only spaces passes the
            // test and adds an extra space.
            string[] strArr = _scrapedFact.Text.Split('\r', '\n');
            foreach (string st in strArr)
            {
                if (st.Length > 0)
                    sb.AppendFormat("{0} ", st.Trim());
            }

            // Removes the separator left after the last kept line. The scraped fact's text is
            // overwritten in place.
            _scrapedFact.Text = sb.ToString().TrimEnd();

            View.ShowPopup(true);
        }

        [EventSubscription("WebPageTextDeselected", ThreadOption.UserInterface)]
        public void OnWebPageTextDeselected(object sender, EventArgs eventArgs)
        {
            _scrapedFact = null;
            View.ShowPopup(false);
        }
        #endregion

        #region [ Person Fact Type Deleted Event Handlers ]

        [EventSubscription("FactTypeDeleted", ThreadOption.UserInterface)]
        public void HandleFactTypeDeleted(object sender, FTM.Shared.EventArgs<IFactType> e)
        {
            // Redraws the focus person, deletes every fact of the deleted type from the record's
            // focus person, then reloads the record. A record without a focus person gets only the
            // redraw and reload.
            View.UpdateFocusPerson(_person);
            if (_record != null && _record.FocusPerson != null)
            foreach(var f in _record.FocusPerson.Facts.FindAll(e.Data.ID))
            {
                _record.FocusPerson.Facts.Delete(f);
            }

            View.LoadRecord();
        }

        #endregion
        /// <summary>
        /// Each activation reselects the person stored under "SelectedPerson" in the root WorkItem
        /// state, with force set to false. The view redraws only if the selection changed while the
        /// WorkItem was inactive.
        /// </summary>
        private void WorkItem_Activated(object sender, EventArgs e)
        {
            IPerson mainPerson = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
            OnPersonSelected(this, new FTM.Shared.EventArgs<Tuple<IPerson, bool>>(Tuple.Create(_dbManager.People.Get(mainPerson.ID), false)));
        }
        
        /// <summary>
        /// Runs the same selection as WorkItem_Activated as soon as a view is attached, which gives
        /// _person its first value.
        /// </summary>
        protected override void OnViewSet()
        {
            base.OnViewSet();

            IPerson mainPerson = (IPerson)WorkItem.RootWorkItem.State["SelectedPerson"];
            OnPersonSelected(this, new FTM.Shared.EventArgs<Tuple<IPerson, bool>>(Tuple.Create(_dbManager.People.Get(mainPerson.ID), false)));
        }
        
        public OrderedFactTypesList GetSelectedFacts()
        {
            // Reaches the settings through an as-cast to FTM.Data.DataManager, so the injected
            // IDataService must be that type.
            var res = (_dbManager as FTM.Data.DataManager).Settings.PeCoFactTypes;
            // Null or empty settings fall back to birth, death and occupation with orders 1, 2 and
            // 3. The fallback list is returned but not saved back into the settings.
            if (res == null || res.Count == 0)
            {
                // bug 3328
                res = new OrderedFactTypesList();
                res.Add(new OrderedFactTypeItem(FactTypeID.FT_BIRT, 1));
                res.Add(new OrderedFactTypeItem(FactTypeID.FT_DEAT, 2));
                res.Add(new OrderedFactTypeItem(FactTypeID.FT_OCCU, 3));
            }
            return res;
        }

        internal IFactType GetFactType(FactTypeID id)
        {
            // Stays null when the lookup throws, because the exception is discarded.
            IFactType res = null;

            try
            {
                res = _dbManager.FactTypes.Get(id);
            }
            catch (Exception)
            {
            }

            return res;
        }

        public string FormatChildFacts(IList<IChild> children)
        {
            // Joins the child names with ", ". For children Ann and Bob the builder holds "Ann,
            // Bob, ", and trimming two characters gives "Ann, Bob". An empty list gives an empty
            // string.
            StringBuilder sb = new StringBuilder();

            foreach (IChild c in children)
            {
                sb.AppendFormat("{0}, ", c.Person.Name.ToString());
            }

            if (sb.Length >= 2)
                sb.Length = sb.Length - 2;

            return sb.ToString();
        }

        /// <summary>
        /// Lets the user pick a major fact type for a scraped fact. It then builds a fact for the
        /// record's focus person that carries the scraped date, place, text and first citation, and
        /// merges it through AddFact. _record and its FocusPerson must be set.
        /// </summary>
        public void GetSelectFactsDialog(IFact fact, List<FactTypeID> dontShowFactTypes)
        {
            // if provider is ancestry, spouse fact already exists in Marr fact
            if (_AncestrySearchProvider)
            {
                // The caller's list is extended in place, so calling twice with the same list adds
                // the shared type IDs twice.
                IList<IFactType> ftypes = _dbManager.FactTypes.FindAll(FactTypeInfo.Shared);
                foreach (IFactType ft in ftypes)
                {
                    dontShowFactTypes.Add(ft.ID);
                }
            }

            using (AddFactDialog dialog = new AddFactDialog(_dbManager, FactTypeInfo.Major, dontShowFactTypes))
            {
                // Reset before showing, so a fact is built only when the dialog sets _addFact.
                dialog._addFact = false;
                dialog.ShowDialog();
                if (dialog._addFact)
                {
                    FactData fd1 = new FactData(new FactTypeData( GetFactType(dialog._fact.ID) ));
                    // Collects each of Date, Place and Text that the fact carries but the chosen
                    // type's Info lacks. Example: a type with only Date, given a fact with a date
                    // and a place, gains Place when the bits are applied below.
                    FactTypeInfo infoBits = 0;
                    // A date counts only when it exists and its string form is not empty.
                    if (fact.Date != null && !string.IsNullOrEmpty(fact.Date.ToString()))
                    {
                        fd1.Date = fact.Date;
                        if ((dialog._fact.Info & FactTypeInfo.Date) != FactTypeInfo.Date)
                            infoBits |= FactTypeInfo.Date;
                    }

                    if (fact.Place != null)
                    {
                        fd1.Place = fact.Place;
                        if ((dialog._fact.Info & FactTypeInfo.Place) != FactTypeInfo.Place)
                            infoBits |= FactTypeInfo.Place;
                    }

                    if (!string.IsNullOrEmpty(fact.Text))
                    {
                        // Text is written straight onto the stored type's Info. fd1 is then
                        // rebuilt from the refreshed type, keeping the date and place already
                        // copied, before the scraped text is set.
                        _dbManager.FactTypes.Get(dialog._fact.ID).Info = dialog._fact.Info | FactTypeInfo.Text;
                        if ((dialog._fact.Info & FactTypeInfo.Text) != FactTypeInfo.Text)
                            infoBits |= FactTypeInfo.Text;

                        // bug 1565 Use detail instead of type description as fact description for scraped names
                        fd1 = new FactData(new FactTypeData( GetFactType(dialog._fact.ID) )) { Date = fd1.Date, Place = fd1.Place };
                        fd1.Text = new TaldaTor.Shared.Text(fact.Text);
                    }
                    // Applies the collected bits to the stored type whose ID matches fd1's type.
                    _dbManager.FactTypes.Get(fd1.Type.ID).Info |= infoBits;
                    IFact newFact = new Fact(_record.FocusPerson, fd1);
                    // Only the first citation of the scraped fact is carried over. The cast
                    // requires the passed fact to implement ICitationContainer.
                    ICitation cit = (fact as ICitationContainer).Citations.GetAll().FirstOrDefault();
                    if (cit != null)
                    {
                        // Reuses the record's citation with the same ID if there is one, and
                        // otherwise attaches the scraped citation to the record. The reference is
                        // attached to the new fact only if it is not already there.
                        SourceCitationReference sourceCit = new SourceCitationReference(_record.Citations.Get(cit.ID) ?? _record.Citations.Attach(cit) as SourceCitation);
                        if ((newFact as ICitationContainer).Citations.Get(sourceCit.ID) == null)
                            (newFact as ICitationContainer).Citations.Attach(sourceCit);
                    }

                    // AddFact may fold this fact into a blank one of the same type instead of
                    // adding it.
                    AddFact(newFact);
                }
            }
        }

        public EditFactDialog GetInsertFactsDialog(string FactType)
        {
            EditFactDialog dialog = new EditFactDialog();
            // Replaces the <FactType> placeholder in the dialog caption with the given name. The
            // dialog is returned without being shown.
            dialog.Text = dialog.Text.Replace("<FactType>", FactType);
            return dialog;
        }

        public ScrapePopup GetScrapePopupDialog()
        {
            // Wraps the current _scrapedFact, which is null after the text has been deselected.
            return new ScrapePopup(_scrapedFact);
        }

        public void Login()
        {
            FTMSecurity.Login(false);
        }

        public void JoinNow()
        {
            // Opens the trial link supplied by the installer registration helpers in the browser.
            FTM.Shared.Utils.OpenUrlInBrowser(InstallerLib.Registration.TrialUtils.GetTrialLink());
        }


        public void Browse(string url)
        {
            FTM.Shared.Utils.OpenUrlInBrowser(url);
        }

        public string GetLocalizedAncestryHost()
        {
            return FTM.Shared.Utils.GetLocalizedAncestryHost();
        }

        public void FtmBrowse(string url)
        {
            FTM.Shared.Utils.OpenUrlInBrowser(url);
        }

        internal void HandleFactTypeChanges(FactData fact)
        {
            // Copies the edited type's Info flags onto the stored type with the same ID, writing
            // only when they differ. Unknown type IDs are ignored.
            FactTypeInfo info = fact.Type.Info;
            IFactType f = _dbManager.FactTypes.Get(fact.Type.ID);
            if (f == null)
                return;
            if (info != f.Info)
                f.Info = info;
        }

        public override void OnBuiltUp(string id)
        {
            // Hooks WorkItem activation and deactivation once the presenter is built.
            // OnTearingDown can remove them with new delegates because delegates to the same
            // method and target compare equal.
            WorkItem.Activated += new EventHandler(WorkItem_Activated);
            WorkItem.Deactivated += new EventHandler(WorkItem_Deactivated);
        }

        void WorkItem_Deactivated(object sender, EventArgs e)
        {
            // Closes the scrape popup whenever the WorkItem is deactivated.
            View.ClosePopup();
        }

        public override void OnTearingDown()
        {
            WorkItem.Activated -= new EventHandler(WorkItem_Activated);
            WorkItem.Deactivated -= new EventHandler(WorkItem_Deactivated);
        }

        /// <summary>
        /// Finds the existing fact of a type. Shared types are searched in the facts of the first
        /// clan that has a member with role "E", the spouse in UpdateScrapeView's role legend.
        /// Other types are searched on the record's focus person. Returns null when no such clan or
        /// fact exists.
        /// </summary>
        private IFact FindFact(FactTypeData ft)
        {
            IFact res = null;
            if ((ft.Info & FactTypeInfo.Shared) == FactTypeInfo.Shared)
            {
                Clan myClan = null;

                // Breaking out of both loops keeps the first matching clan.
                foreach (Clan clan in _record.Clans)
                {
                    foreach (ClanMember member in clan.Members)
                    {
                        if (member.Role == "E")
                        {
                            myClan = clan;
                            break;
                        }
                    }
                    if (myClan != null)
                    {
                        break;
                    }
                }
                if (myClan != null)
                    res = myClan.Facts.Find(f => f.Type.ID == ft.ID);
            }
            else
                res = _record.FocusPerson.Facts.Find(f => f.Type.ID == ft.ID);

            return res;
        }

        internal void AddFact(IFact fact)
        {
            // Without a record or a focus person, the fact is dropped silently.
            if (_record == null || _record.FocusPerson == null)
                return;

            // Shared facts belong to the spouse clan rather than to the focus person.
            if ((fact.Type.Info & FactTypeInfo.Shared) == FactTypeInfo.Shared)
            {
                Clan myClan = null;

                foreach (Clan clan in _record.Clans)
                {
                    foreach (ClanMember member in clan.Members)
                    {
                        if (member.Role == "E")
                        {
                            myClan = clan;
                            break;
                        }
                    }
                    if (myClan != null)
                    {
                        break;
                    }
                }

                if (myClan != null)
                {
                    myClan.Facts.Attach(fact);
                }
                else
                {
                    // With no spouse clan yet, this creates a placeholder person with an empty
                    // GUID as ID and the sex opposite to _person; any sex other than Male gives
                    // Male. It then adds a new clan with that person in role "E" and attaches the
                    // fact there, so FindFact and later shared facts find this clan.
                    IPerson p = _record.People.Create(new PersonData() { ID = (PersonID)System.Guid.Empty });
                    p.Sex = _person.Sex == Sex.Male ? Sex.Female: Sex.Male;
                    Clan c = _record.AddClan();
                    c.AddMember(new ClanMember("E", p.ID));
                    c.Facts.Attach(fact);
                }
            }
            else
            {
                // Matches a focus-person fact of the same type whose text is empty or the
                // unknown-name placeholder. Only such a blank fact is overwritten. Otherwise the
                // new fact is attached beside any filled ones.
                IFact df = _record.FocusPerson.Facts.Find(f => f.Type.ID == fact.Type.ID && (string.IsNullOrEmpty(f.ToString()) || f.ToString() == GlobalStrings.PersonNameUnknown));
                if (df != null)
                {
                    // move citation
                    ICitationContainer citContainer = df as ICitationContainer;
                    // The blank fact's citations are replaced by the incoming fact's citations
                    // before its values are copied over.
                    foreach (ICitation cit in citContainer.Citations.GetAll())
                    {
                        citContainer.Citations.Detach(cit);
                    }
                    foreach (ICitation cit in (fact as ICitationContainer).Citations.GetAll())
                    {
                        citContainer.Citations.Attach(cit);
                    }

                    EditFact(df, new FactData(fact));
                }
                else
                    _record.FocusPerson.Facts.Attach(fact);
            }
        }

        /// <summary>
        /// Turns each name fix into a text fact of the keyed type, copies every citation of the
        /// focus person's FT_NAME fact onto it, and sends it through AddFact. The focus person must
        /// have such a name fact.
        /// </summary>
        internal void HandleNameFixes(Dictionary<FactTypeID, string> nameFixes)
        {
            //bug 1701 - Add facts to espose bug report
            ICitationContainer sourceContainer = 
                _record.FocusPerson.Facts.Find(name => name.Type.ID == FactTypeID.FT_NAME) as ICitationContainer;
            foreach (FactTypeID key in nameFixes.Keys)
            {
                IFact fact = new Fact(null, new FactData(new FactTypeData( key ), new TaldaTor.Shared.Text(nameFixes[key]), null, null));
                ICitationContainer factContainer = fact as ICitationContainer;
                foreach (ICitation cit in sourceContainer.Citations.GetAll())
                {
                    factContainer.Citations.Attach(cit);
                }
                AddFact(fact);
            }
        }

        internal void HandlePopupResult(ScrapePopup popup)
        {
            // Syncs the stored type's Info first, so FindFact and AddFact see the popup's flags.
            HandleFactTypeChanges(popup.ResultFact);
            // Any existing fact of this type is overwritten, not only a blank one as in AddFact.
            IFact df = FindFact(popup.ResultFact.Type);
            // Reuses the record's citation with the popup citation's ID if there is one, and
            // otherwise attaches the popup citation to the record.
            SourceCitationReference cit = new SourceCitationReference(_record.Citations.Get(popup.ResultCitation.ID) ?? _record.Citations.Attach(popup.ResultCitation) as SourceCitation);
            if (df == null)
            {
                // bug: 2083 casting of ICitation into SourceCitationReference does not work, therefore result value does not contain reference to citation
                IFact fact = new Fact(_record.FocusPerson, popup.ResultFact);
                if ((fact as ICitationContainer).Citations.Get(cit.ID) == null)
                    (fact as ICitationContainer).Citations.Attach(cit);

                AddFact(fact);
            }
            else
            {
                ICitationContainer citContainer = df as ICitationContainer;
                // The existing fact loses all of its citations and keeps only the popup's
                // citation.
                foreach (ICitation existingCit in citContainer.Citations.GetAll())
                {
                    citContainer.Citations.Detach(existingCit);
                }
                citContainer.Citations.Attach(cit);

                EditFact(df, popup.ResultFact);
            }

            // bug 322
            if (popup.NameFixes != null)
            {
                // Name fixes are applied after the main fact, each getting the citations of the
                // name fact.
                HandleNameFixes(popup.NameFixes);
            }

            // Raised in both branches, after any name fixes.
            this.MergeItemAdded.Raise(this, System.EventArgs.Empty);

        }

        internal void EditNameFact(FactID factID, IPersonName personName)
        {
            if (personName == null) 
                return;
            if (_record == null) 
                return;
            if (_record.FocusPerson == null) 
                return;

            var fact = _record.FocusPerson.Facts.Get(factID);
            // The fact's text then becomes the full name text, or an empty string when the family,
            // given and suffix parts are all empty.
            if (fact == null)
                return;

            // bug 3278
            fact.Text = string.IsNullOrEmpty(personName.FamilyName + personName.GivenName + personName.NameSuffix) ? "" : personName.Text;
        }
        /// <summary>
        /// Copies place, date and text of newFact into oldFact.
        /// </summary>
        /// <param name="oldFact"></param>
        /// <param name="newFact"></param>
        internal void EditFact(IFact oldFact, FactData newFact)
        {
            // Null arguments are ignored.
            if (oldFact == null || newFact == null)
                return;

            oldFact.Place = newFact.Place;
            oldFact.Date = newFact.Date;
            //bug 2808 do not show "None"
            oldFact.Text = newFact.Text == null ? string.Empty : newFact.Text.Text;
            //bug 2655
            if (string.IsNullOrEmpty(oldFact.ToString()) ||oldFact.ToString() == GlobalStrings.PersonNameUnknown)
            {
                // When the edited fact ends up blank, each of its citations is removed from it.
                // The citation is also deleted from the record unless a fact of some person in the
                // record still cites the same ID.
                var citationContainer = oldFact as ICitationContainer;
                foreach (ICitation cit in citationContainer.Citations.GetAll())
                {
                    citationContainer.Citations.Delete(cit);
                    // END records whether any remaining fact still refers to the citation. Once
                    // true, it stays true for that citation.
                    bool END = false;
                    foreach (IPerson person in _record.People.GetAll())
                    {
                        foreach (IFact fact in person.Facts.GetAll())
                        {
                            ICitationContainer cc = fact as ICitationContainer;
                            if (cc != null && cc.Citations.GetAll().Any(c => c.ID == cit.ID))
                                END = true;
                        }
                    }
                    if (!END)
                    {
                        _record.Citations.Delete(cit);
                    }
                }
                // Raised once after the blank fact's citations have been cleared.
                MergeItemRemoved.Raise(this, System.EventArgs.Empty);
            }

        }

        private SingleFact CreateSingleFact(IFact fact)
        {
            // An editable row bound to the fact and labelled with its type's label.
            return new SingleFact(fact.Type.ID)
            {
                Fact = fact,
                Name = fact.Type.Label
            };
        }

        private SingleFact CreateSingleFact(string label, string data)
        {
            // A read-only row with no fact type, used for the family-member names.
            return new SingleFact(null)
            {
                Name = label, 
                Text = data,
                ReadOnly = true
            };
        }
        
        internal void UpdateScrapeView()
        {
            List<SingleFact> singleFacts = new List<SingleFact>();

            // _record must be set. Without a focus person, no rows are added and the view receives
            // nothing.
            if (_record.FocusPerson != null)
            {
                foreach (IFact fact in _record.FocusPerson.Facts.GetAll())
                {
                    // don't show the burial fact, under recordmanager/recordscraper/record burial and death fact types are the same (deatest)  // bugzilla 3271 
                    if (fact.Type.ID == FactTypeID.FT_BURI)
                        continue;

                    // Facts whose type ID is not valid are not shown.
                    FactTypeID id = fact.Type.ID;
                    if(id.IsValid)
                        singleFacts.Add(CreateSingleFact(fact));
                }

                // find clan members and sort appropriately
                List<string> fathers = new List<string>();
                List<string> mothers = new List<string>();
                StringBuilder spouseBuilder = new StringBuilder();
                StringBuilder childrenBuilder = new StringBuilder();
                List<IFact> ClanFacts = new List<IFact>();

                // Collects the facts of every clan and sorts member names by role. Each father and
                // each mother gets a row of their own, while all spouses and all children are
                // joined into one row each.
                foreach (Clan clan in _record.Clans)
                {
                    foreach (IFact fact in clan.Facts.GetAll())
                    {
                        ClanFacts.Add(fact);
                    }
                    foreach (ClanMember member in clan.Members)
                    {
                        IPersonName name = _record.People.Get(member.Person).Name;
                        // Missing or unknown names become empty strings. Fathers and mothers still
                        // get empty rows, but spouses and children with empty names are dropped.
                        string nameStr = name != null && name.ToString() != GlobalStrings.PersonNameUnknown ? name.ToString() : "";

                        //* F: father
                        //* M: mother
                        //* B: brother(s)
                        //* S: sister(s)
                        //* E: Spouse
                        //* C: Child(ren)	

                        if (member.Role.Equals("F"))
                        {
                            fathers.Add(nameStr);
                        }
                        else if (member.Role.Equals("M"))
                        {
                            mothers.Add(nameStr);
                        }
                        else if (member.Role.Equals("E") && !string.IsNullOrEmpty(nameStr))
                        {
                            //bug 2655
                            spouseBuilder.AppendFormat("{0}, ", nameStr);
                        }
                        else if (member.Role.Equals("C") && !string.IsNullOrEmpty(nameStr))
                        {
                            //bug 2655
                            childrenBuilder.AppendFormat("{0}, ", nameStr);
                        }
                    }
                }

                // fill in clan members
                foreach (IFact fact in ClanFacts)
                {
                    singleFacts.Add(CreateSingleFact(fact));
                }
                foreach (string nameStr in fathers)
                {
                    // The label is the kinship word for the role code, in proper case.
                    singleFacts.Add(CreateSingleFact(TaldaTor.Shared.StringExtensions.ToProper(TaldaTor.Shared.StringExtensions.ToKinship("F")), nameStr));
                }
                foreach (string nameStr in mothers)
                {
                    singleFacts.Add(CreateSingleFact(TaldaTor.Shared.StringExtensions.ToProper(TaldaTor.Shared.StringExtensions.ToKinship("M")), nameStr));
                }

                // The trailing ", " is trimmed before testing, so "Ann, Bob, " becomes "Ann, Bob".
                if (!string.IsNullOrEmpty(spouseBuilder.ToString().TrimEnd(new char[] { ',', ' ' })))
                {
                    singleFacts.Add(CreateSingleFact(GlobalStrings.Spouse_S, spouseBuilder.ToString().TrimEnd(new char[] { ',', ' ' })));
                }
                // The children builder holds text only when a name was appended, so testing it
                // untrimmed gives the same result.
                if (!string.IsNullOrEmpty(childrenBuilder.ToString()))
                {
                    singleFacts.Add(CreateSingleFact(GlobalStrings.Children, childrenBuilder.ToString().TrimEnd(new char[] { ',', ' ' })));
                }
            }

            //order facts
            singleFacts.Sort(new SingleFactComparer());

            // Rows reach the view one at a time, in SingleFactComparer order.
            foreach (SingleFact f in singleFacts)
                View.AddSingleFact(f);


            singleFacts.Clear();
        }
    }
}
