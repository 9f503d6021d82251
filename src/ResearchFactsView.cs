/*
 * Shows two side-by-side tables in a Composite UI smart part: the focus person's known name,
 * chosen facts and family on the left, and editable facts from an online record on the right. The
 * presenter fills the right table through AddSingleFact after LoadRecord has cleared it with
 * Wait(false). Edit, delete and popup choices go back to the presenter, and LoadRecord then
 * rebuilds the table. The right pane's panel1 swaps tlpScrapedData with a scrape-instructions
 * control or a hidden-page browser, while the historical-record merge control stays in panel1 and
 * is shown or hidden. Calls that can come from another thread are marshalled onto the UI thread
 * with BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using InstallerLib.Registration;

using FTM.Data;
using FTM.Research.Views;
using FTM.Research.Views.MergeFSHistoricalRecords;
using FTM.Shared;
using FTM.Shared.Controls.WPFUtils;
using FTM.Shared.Models;
using FTM.UI.ExDuplicates;

using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.Utility;
using Microsoft.Practices.ObjectBuilder;

using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

using TaldaTor;

using WebServiceProxies;

namespace FTM.Research
{
    /// <summary>
    /// ComVisible is needed because the instance is handed to the hidden browser as
    /// ObjectForScripting, so page script can call its public methods such as Login, JoinNow,
    /// Browse and FtmBrowse; SmartPart lets the Composite UI framework host the view.
    /// </summary>
    [ToolboxItem(false)]
    [ComVisible(true)]
    [SmartPart]
    public class ResearchFactsView : ResearchBaseView, IResearchFactsView
    {
        /// <summary>
        /// Assigned through the injected Presenter setter; almost every member reads it, so the
        /// view cannot be used before injection.
        /// </summary>
        private ResearchFactsViewPresenter _presenter;

        /// <summary>
        /// Focus person last passed to UpdateFocusPerson.
        /// </summary>
        private IPerson _person;

        /// <summary>
        /// Fact row whose edit button was last clicked; ShowInsertFactsForm reads it, so it must be
        /// set first.
        /// </summary>
        private SingleFact _currentSingleFact;
        /// <summary>
        /// Kept after use so LoadRecord can hide it if it is still visible.
        /// </summary>
        private EditFactDialog rfInsertFactsForm;
        private ScrapePopup popup;
        /// <summary>
        /// Created lazily by the first LoadRecord; until then ScrapeInstructionsVisible does
        /// nothing.
        /// </summary>
        private ScrapeInstructions scrapeInstructions = null;

        /// <summary>
        /// Created on the first ShowVeiledResult and reused after that.
        /// </summary>
        private WebBrowser wbVeiled = null;

        /// <summary>
        /// Created by the first ShowMergeFSHistoricalRecordsControl; later calls only update its
        /// view model.
        /// </summary>
        private MergeFSHistoricalRecordsWpf _mergeFSHistoricalRecordsWpf = null;
        /// <summary>
        /// One-shot parse error from na_ParseFailure; ShowInsertFactsForm clears it after passing
        /// it to the name dialog, so a later edit never sees an old error.
        /// </summary>
        private NameParseError _parseErrors = null;

        #region Constructor and Setup
        public ResearchFactsView()
        {
            InitializeComponent();

            // Starting with zero rows means every row in both tables comes from a control added
            // later.
            this.tlpProjectPersonData.RowCount = 0;
            this.tlpScrapedData.RowCount = 0;

            // Set copyright icon
            lblCopyrightIcon.Image = GlobalResources.EditFactErrorIcon;
            lblCopyrightIcon.Width = GlobalResources.EditFactErrorIcon.Width;
            // The warning stays hidden until OnCurrentPageChanged finds out which page is showing.
            ShowCopyrightWarning = false;

            // Leaving the view hides the popup, and hiding it raises VisibleChanged, which
            // disposes the popup.
            this.Leave += ResearchFactsView_Leave;
        }
        private void ResearchFactsView_Leave(object sender, EventArgs e)
        {
            ClosePopup();
        }
        public Record Record
        {
            set
            {
                _presenter.Record = value;
            }
        }
        /// <summary>
        /// CreateControl builds the handle now, before the control is first swapped into panel1.
        /// </summary>
        private void SetupScrapeInstructions()
        {
            scrapeInstructions = new ScrapeInstructions();
            scrapeInstructions.Dock = DockStyle.Fill;
            scrapeInstructions.CreateControl();
            ScrapeInstructionsVisible = false;
        }
        /// <summary>
        /// Swaps, not overlays: turning it on removes tlpScrapedData from panel1 and adds the
        /// instructions, and turning it off reverses that.
        /// </summary>
        private bool ScrapeInstructionsVisible
        {
            get { return scrapeInstructions.Visible; }
            set
            {
                if (scrapeInstructions != null)
                {
                    scrapeInstructions.Visible = value;
                    if (value)
                    {
                        panel1.Controls.Remove(tlpScrapedData);
                        panel1.Controls.Add(scrapeInstructions);
                    }
                    else
                    {
                        panel1.Controls.Remove(scrapeInstructions);
                        panel1.Controls.Add(tlpScrapedData);
                    }
                }

            }
        }

        /// <summary>
        /// CreateNew makes ObjectBuilder build a new presenter for this view; the setter links the
        /// presenter back, so the two refer to each other from then on.
        /// </summary>
        [CreateNew]
        public ResearchFactsViewPresenter Presenter
        {
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }
        #endregion

        #region Popup and ContextMenu stuff
        public void ClosePopup()
        {
            // Only hides the popup; popup_VisibleChanged then closes and clears it unless its
            // result was OK.
            if (popup?.Visible ?? false)
            {
                popup.Visible = false;
            }
        }
        public void ShowPopup(bool enable)
        {
            // Runs only when the view is visible and sits at least three parents deep.
            if (!Visible || this.Parent == null || this.Parent.Parent == null || Parent.Parent.Parent == null)
            return;

            // Any earlier popup is closed first, so only one exists at a time.
            this.DestroyPopup();

            if (enable)
            {
                Point mousePos = Control.MousePosition;

                popup = _presenter.GetScrapePopupDialog();
                popup.VisibleChanged += popup_VisibleChanged;
                popup.Name = "popup";
                popup.StartPosition = FormStartPosition.Manual;
                popup.Location = mousePos;
                popup.Owner = FTMApplicationContext.Instance.MainForm;

                // Menu entries are the scraped fact rows plus Birth and Death placeholders when
                // the record lacks them, sorted with SingleFactComparer.
                List<SingleFact> missingFacts = new List<SingleFact>();
                foreach (Control c in tlpScrapedData.Controls)
                {
                    SingleFact fact = c as SingleFact;
                    if (fact != null)
                    {
                        missingFacts.Add(fact);
                    }
                }
                if (missingFacts.All(f => f.FactTypeID != FactTypeID.Birth))
                {
                    missingFacts.Add(new SingleFact(FactTypeID.Birth) { Name = GlobalStrings.Birth });
                }
                if (missingFacts.All(f => f.FactTypeID != FactTypeID.Death))
                {
                    missingFacts.Add(new SingleFact(FactTypeID.Death) { Name = GlobalStrings.Death });
                }
                missingFacts.Sort(new SingleFactComparer());

                // The menu index is the position in the sorted list, so skipped read-only rows
                // still use up an index; with Name, Residence, Birth, Death the indexes are 0 to
                // 3.
                for (int i = 0; i < missingFacts.Count; i++)
                {
                    SingleFact singleFact;
                    if ((singleFact = missingFacts[i]) != null)
                    {
                        if (!singleFact.ReadOnly)
                        {
                            // An empty row offers its fact type; the presenter's type is used when
                            // it knows the ID, otherwise the row's own type.
                            if (singleFact.Fact == null)
                            {
                                var ft = _presenter.GetFactType(singleFact.FactTypeID);
                                if (ft == null)
                                {
                                    ft = singleFact.FactType;
                                }
                                popup.AddFactMenu(singleFact.Name, ft, i);
                            }
                            else
                            {
                                popup.AddFactMenu(singleFact.Name, new FactData(singleFact.Fact), i);
                            }
                        }
                    }
                }
                var otherType = _presenter.GetFactType(FactTypeID.Custom);
                // Other always takes the index just past the list, for example 4 when the list
                // holds four entries.
                popup.AddFactMenu(GlobalStrings.Other, otherType, missingFacts.Count);
                popup.otherClickedEvent += popup_otherClickedEvent;

                popup.Show();
                popup.ShowDropDown();
            }
        }

        /// <summary>
        /// The event broker sends this topic to subscribers in the same WorkItem.
        /// </summary>
        [EventPublication("MergeItemAdded", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> MergeItemAdded;

        public void OnMergeItemAdded()
        {
            MergeItemAdded(this, new EventArgs());
        }

        /// <summary>
        /// The exact type check counts only plain SingleFact rows, not subclasses, and the
        /// presenter gets those types with the chosen fact.
        /// </summary>
        private void popup_otherClickedEvent(IFact fact)
        {
            List<FactTypeID> selectedSingleFactTypes = new List<FactTypeID>();

            foreach (Control singleFactControl in tlpScrapedData.Controls)
            {
                if (singleFactControl.GetType().Equals(typeof(SingleFact)))
                {
                    SingleFact singleFact = singleFactControl as SingleFact;
                    selectedSingleFactTypes.Add(singleFact.FactTypeID);
                }
            }
            _presenter.GetSelectFactsDialog(fact, selectedSingleFactTypes);

            OnMergeItemAdded();
        }

        private void popup_VisibleChanged(object sender, EventArgs e)
        {
            // Acts only when the popup becomes hidden; a popup that is null or still visible is
            // left alone.
            if (!popup?.Visible ?? false)
            {
                if (popup.DialogResult == DialogResult.OK)
                {
                    if (popup.ResultFact != null)
                    {
                        // Only an OK with a chosen fact goes to the presenter; an OK with no fact
                        // still hides the instructions and reloads.
                        _presenter.HandlePopupResult(popup);
                    }
                    ScrapeInstructionsVisible = false;
                    this.DestroyPopup();
                    this.LoadRecord();
                }
                else
                {
                    this.DestroyPopup();
                }
            }
        }
        /// <summary>
        /// The handler is removed before Close and the field is cleared, so this handler can never
        /// run against a closed popup.
        /// </summary>
        private void DestroyPopup()
        {
            if (popup == null) return;
            popup.VisibleChanged -= popup_VisibleChanged;
            popup.Close();
            popup = null;
        }
        #endregion

        #region Fact Control Handlers

        /// <summary>
        /// Rows added here are read-only and have no fact type, and no edit or delete handlers are
        /// attached, so the left table is display-only.
        /// </summary>
        private void AddDataRow(TableLayoutPanel panel, string label, string data)
        {
            SingleFact singleFact = new SingleFact(null);
            singleFact.Name = label;
            singleFact.Text = data;
            singleFact.Dock = DockStyle.Fill;
            singleFact.ReadOnly = true;

            panel.Controls.Add(singleFact);
        }

        /// <summary>
        /// Only editable rows get edit and delete handlers; Wait removes them again before it
        /// disposes the rows.
        /// </summary>
        public void AddSingleFact(SingleFact singleFact)
        {
            singleFact.Dock = DockStyle.Fill;

            if (!singleFact.ReadOnly)
            {
                singleFact.EditButtonClickedEvent += fact_EditButtonClickedEvent;
                singleFact.DeleteButtonClickedEvent += fact_DeleteButtonClickedEvent;
            }

            tlpScrapedData.Controls.Add(singleFact);
        }

        private void fact_DeleteButtonClickedEvent(SingleFact FactControl)
        {
            string question = string.Format(GlobalStrings.AreYouSureYouWantToDiscardTheInformation, FactControl.Name);
            string title = string.Format(GlobalStrings.AreYouSureYouWantToDiscardTheInformationTitle, FactControl.Name);
            if (MessageBox.Show(Parent, question, title, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Discarding replaces the fact with an empty fact of the same type instead of
                // removing the row, so a reload shows an empty row for that type.
                _presenter.EditFact(FactControl.Fact, new FactData(new FactTypeData(FactControl.Fact.Type)));
                this.LoadRecord();
            }
        }

        private void ShowInsertFactsForm()
        {
            // Name facts go to the WPF name editor; every other type goes to the presenter's fact
            // dialog.
            if (_currentSingleFact.FactTypeID == FactTypeID.Name)
            {
                // Display Name editing dialog --
                NameAuthority na = new NameAuthority();
                // The handler is attached before ParseName, so a failure reported while parsing
                // ends up in _parseErrors for LoadName.
                na.ParseFailure += new EventHandler<NameParseEventArgs>(na_ParseFailure);
                IPersonName personName = na.ParseName((_currentSingleFact.Fact as IPersonName).ToString());

                var pneDlg = new FTM.UI.PersonNameEditing.PersonNameInputDialog();
                // Maps the view model's WinForms result onto the WPF dialog result: Cancel becomes
                // false, OK becomes true and anything else becomes null.
                Action<DialogResult> resultSetter = (result) => pneDlg.DialogResult = result == System.Windows.Forms.DialogResult.Cancel ? false : (result == System.Windows.Forms.DialogResult.OK ? true : (bool?)null);
                var nameVM = new FTM.UI.PersonNameEditing.PersonNameInputViewModel("", resultSetter);

                pneDlg.DataContext = nameVM;
                nameVM.LoadName(personName, _parseErrors);
                _parseErrors = null;
                pneDlg.ShowDialog();
                // Any result except Cancel saves the edited name under the original fact ID, and
                // name fixes go to the presenter only when there are some.
                if (nameVM.Result != System.Windows.Forms.DialogResult.Cancel)
                {
                    _presenter.EditNameFact(_currentSingleFact.Fact.ID, nameVM.PersonName);
                    if (nameVM.Fixes != null)
                        _presenter.HandleNameFixes(nameVM.Fixes);
                }

            }
            else
            {
                rfInsertFactsForm = _presenter.GetInsertFactsDialog(_currentSingleFact.Name);
                rfInsertFactsForm.FactTypeID = _currentSingleFact.FactTypeID;
                rfInsertFactsForm.Fact = _currentSingleFact.Fact;
                // The edit is saved only on OK with a non-null fact.
                if (rfInsertFactsForm.ShowDialog(ParentForm) == DialogResult.OK)
                {
                    if (rfInsertFactsForm.Fact != null)
                    {
                        _presenter.EditFact(_currentSingleFact.Fact, new FactData(rfInsertFactsForm.Fact));
                        if (rfInsertFactsForm.NameFixes != null)
                        {
                            _presenter.HandleNameFixes(rfInsertFactsForm.NameFixes);
                        }
                    }
                }

            }
            // Reloads after every outcome, cancel included, which rebuilds the fact rows.
            this.LoadRecord();
        }

        void na_ParseFailure(object sender, NameParseEventArgs e)
        {
            _parseErrors = e.Error;
        }

        #endregion

        #region IResearchFactsView
        /// <summary>
        /// Rebuilds the left table in this order: name, the chosen fact types, father, mother,
        /// spouses and children.
        /// </summary>
        public void UpdateFocusPerson(IPerson person)
        {
            _person = person;

            try
            {
                // Old rows are disposed before Clear, because Clear takes controls out of the
                // table but does not dispose them.
                foreach (var c in this.tlpProjectPersonData.Controls.Cast<Control>().ToList())
                {
                    (c as IDisposable)?.Dispose();
                }
                tlpProjectPersonData.Controls.Clear();
                AddDataRow(tlpProjectPersonData, _person.Name.Type.Label, _person.Name.ToString());

                // Lists the other partner of every sorted relationship in one comma-separated
                // string; for example "Ann, Bea, " is trimmed to "Ann, Bea".
                StringBuilder spouses = new StringBuilder();
                foreach (IRelationship relationship in (_person as FtmPerson).GetSortedRelationships())
                {
                    string spouse = string.Empty;

                    // When Primary is null the default PersonID is compared, so the else branch
                    // runs and, with no Primary, no name is added.
                    PersonID spouseID = relationship.Primary?.ID ?? new PersonID();
                    if (person.ID == spouseID)
                    {
                        if (relationship.Secondary != null)
                        {
                            spouse = relationship.Secondary.Name.ToString();
                        }
                    }
                    else
                    {
                        if (relationship.Primary != null)
                        {
                            spouse = relationship.Primary.Name.ToString();
                        }
                    }

                    if (spouse != "")
                    {
                        spouses.AppendFormat("{0}, ", spouse);
                    }
                }
                if (spouses.Length >= 2)
                {
                    spouses.Length -= 2;
                }

                OrderedFactTypesList list = _presenter.GetSelectedFacts();
                if (list != null && list.Count > 0)
                {
                    // Fact types with no preferred fact still get an empty row, so the user's
                    // chosen order stays visible.
                    for (int i = 0; i < list.Count; i++)
                    {
                        OrderedFactTypeItem item = list[i];
                        IFactType ft = _presenter.GetFactType((FactTypeID)item.ID);
                        if (ft != null)
                        {
                            IFact fact = _person.Facts.GetPreferred(ft.ID);
                            if (fact != null)
                            {
                                // A marriage gets one row per relationship that has a preferred
                                // marriage fact, labelled with that fact's type.
                                if (ft.ID == FactTypeID.Marriage)
                                {
                                    foreach (IRelationship relationship in (_person as FtmPerson).GetSortedRelationships())
                                    {
                                        string spouse = "";
                                        if (EqualityComparer<IPerson>.Default.Equals(_person, relationship.Primary))
                                        {
                                            spouse = relationship.Secondary != null ? relationship.Secondary.Name.ToString() : GlobalStrings.UnknownSpouseLabel;
                                        }
                                        else
                                        {

                                            spouse = relationship.Primary != null ? relationship.Primary.Name.ToString() : GlobalStrings.UnknownSpouseLabel;
                                        }

                                        if (!String.IsNullOrEmpty(spouse))
                                        {
                                            // The spouse name and marriage fact each end in "; "
                                            // and the last one is cut off: "Ann Lee; " plus "1890;
                                            // " becomes "Ann Lee; 1890".
                                            var sb = new StringBuilder(spouse + "; ");
                                            var hasData = false;

                                            var marriageFact = relationship.Facts.GetPreferred(FactTypeID.Marriage);
                                            if (marriageFact != null)
                                            {
                                                sb.AppendFormat("{0}; ", marriageFact.ToString());
                                                hasData = true;
                                            }

                                            sb.Length -= 2;
                                            if (hasData)
                                            {
                                                this.AddDataRow(tlpProjectPersonData, marriageFact.Type.Label, sb.ToString());
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    this.AddDataRow(tlpProjectPersonData, fact.Type.Label, fact.ToString());
                                }
                            }
                            else
                            {
                                AddDataRow(tlpProjectPersonData, ft.Label, "");
                            }
                        }
                    }
                }

                // Display Parents
                if (person.Father != null)
                {
                    this.AddDataRow(tlpProjectPersonData, "F".ToKinship().ToProper(), person.Father.Name.ToString());
                }

                if (person.Mother != null)
                {
                    this.AddDataRow(tlpProjectPersonData, "M".ToKinship().ToProper(), person.Mother.Name.ToString());
                }

                // Spouses
                if (person.Spouse != null)
                {
                    // The row needs person.Spouse to be set, but its text comes from every
                    // relationship gathered above.
                    this.AddDataRow(tlpProjectPersonData, GlobalStrings.Spouse_S, spouses.ToString());
                }

                // Children
                if (person.GetChildren().Count > 0)
                {
                    this.AddDataRow(tlpProjectPersonData, GlobalStrings.Children, this._presenter.FormatChildFacts(person.GetChildren()));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Moves the splitter so the bottom pane holds the warning, or nothing, above a scroll-bar
        /// allowance; with a height of 400, a warning of 40 and a 17-pixel scroll bar the distance
        /// is 343, or 383 without the warning.
        /// </summary>
        protected override void UpdateSplitterWithShowCopyrightWarning()
        {
            if (splitContainer1.Height > lblCopyrightWarning.Height)
            {
                if (ShowCopyrightWarning)
                {
                    int distance = splitContainer1.Height - lblCopyrightWarning.Height - SystemInformation.HorizontalScrollBarHeight;
                    if (distance >= 0)
                    {
                        splitContainer1.SplitterDistance = distance;
                    }
                }
                else
                {
                    int distance = splitContainer1.Height - SystemInformation.HorizontalScrollBarHeight;
                    if (distance >= 0)
                    {
                        splitContainer1.SplitterDistance = distance;
                    }
                }
            }
        }
        #endregion

        #region IResearchFactsView Members

        /// <summary>
        /// The warning is hidden only on the local Ancestry and FamilySearch pages.
        /// </summary>
        public void OnCurrentPageChanged()
        {
            // Show the copyright warning unless we are on a local Ancestry or FamilySearch page
            ShowCopyrightWarning = !_presenter.CurrentPageIsAncestryLocalPage && !_presenter.CurrentPageIsFamilySearchLocalPage;
        }

        public void LoadRecord()
        {
            // This must come first because Wait clears tlpScrapedData; UpdateScrapeView then sets
            // up the view again before the checks below read the table.
            this.Wait(false);

            _presenter.UpdateScrapeView();
            if (scrapeInstructions == null)
            {
                SetupScrapeInstructions();
            }
            if (wbVeiled != null)
            {
                VeiledResultVisible = false;
            }
            if (_mergeFSHistoricalRecordsWpf != null)
            {
                MergeFSHistoricalRecordsWpfVisible = false;
            }
            // Instructions are shown for any provider other than Ancestry, but the loop below
            // hides them again once an editable row has text.
            if (!_presenter.AncestryProvider)
            {
                ScrapeInstructionsVisible = true;
            }
            else
            {
                ScrapeInstructionsVisible = false;
            }
            if (rfInsertFactsForm != null && rfInsertFactsForm.Visible)
            {
                rfInsertFactsForm.Visible = false;
            }

            // Hide instructions if any fact is populated
            foreach (var control in tlpScrapedData.Controls)
            {
                SingleFact fact = control as SingleFact;
                if (fact != null && !fact.ReadOnly && !String.IsNullOrEmpty(fact.Text))
                {
                    ScrapeInstructionsVisible = false;
                    break;
                }
            }
        }

        private void SetupVeiledBrowser()
        {
            wbVeiled = new WebBrowser();
            wbVeiled.Dock = DockStyle.Fill;
            wbVeiled.IsWebBrowserContextMenuEnabled = false;
            // Page script can call this view's public methods through window.external.
            wbVeiled.ObjectForScripting = this;
            wbVeiled.ScriptErrorsSuppressed = true;
        }

        private void UpdateMergeFSHistoricalRecordsWpf(IPerson person)
        {
            if (person == null)
            {
                return;
            }
            var personID = person.ID;
            var fsID = (person as IFamilySearchPerson)?.Id;

            // One control is built per view; later calls only move its view model to the new
            // person and FamilySearch ID.
            if (_mergeFSHistoricalRecordsWpf == null)
            {
                _mergeFSHistoricalRecordsWpf = new MergeFSHistoricalRecordsWpf(personID, fsID, _presenter.SelectFamilySearchHint);
                _mergeFSHistoricalRecordsWpf.Dock = DockStyle.Fill;
                _mergeFSHistoricalRecordsWpf.BackColor = System.Drawing.Color.Transparent;
            }
            else
            {
                var vm = _mergeFSHistoricalRecordsWpf.ViewModel;
                vm.PersonID = personID;
                vm.FamilySearchID = fsID;
            }
            // Runs on every call, whether the control was just built or reused.
            panel1.Controls.Add(_mergeFSHistoricalRecordsWpf);
        }

        private bool VeiledResultVisible
        {
            set
            {
                wbVeiled.Visible = value;
                if (value)
                {
                    panel1.Controls.Remove(tlpScrapedData);
                    panel1.Controls.Add(wbVeiled);
                }
                else
                {
                    panel1.Controls.Remove(wbVeiled);
                    panel1.Controls.Add(tlpScrapedData);
                }
            }
        }

        /// <summary>
        /// The control stays in panel1 and is only shown or hidden; BringToFront puts it above
        /// tlpScrapedData when shown.
        /// </summary>
        private bool MergeFSHistoricalRecordsWpfVisible
        {
            set
            {
                if (_mergeFSHistoricalRecordsWpf == null)
                {
                    return;
                }
                _mergeFSHistoricalRecordsWpf.Visible = value;
                if (value)
                {
                    _mergeFSHistoricalRecordsWpf.BringToFront();
                }
            }
        }

        private delegate void LoadVeiledResultDelegate(string url, byte[] postData, string additionalHeaders);
        /// <summary>
        /// Can be called from any thread; from another thread it queues ShowVeiledResult on the UI
        /// thread and returns before the page loads.
        /// </summary>
        public void LoadVeiledResult(string url, byte[] postData, string additionalHeaders)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new LoadVeiledResultDelegate(ShowVeiledResult), new object[] { url, postData, additionalHeaders });
                return;
            }
            ShowVeiledResult(url, postData, additionalHeaders);
        }

        private void ShowVeiledResult(string url, byte[] postData, string additionalHeaders)
        {
            if (wbVeiled == null)
            {
                SetupVeiledBrowser();
            }
            wbVeiled.Navigate("about:blank");
            // Sends the record request with the caller's POST body and extra headers, then
            // replaces the fact table with the browser.
            wbVeiled.Navigate(url, null, postData, additionalHeaders);
            ScrapeInstructionsVisible = false;
            VeiledResultVisible = true;
            Wait(false);
        }

        /// <summary>
        /// Re-posts itself to the UI thread when needed, then updates or builds the merge control
        /// before showing or hiding it.
        /// </summary>
        public void ShowMergeFSHistoricalRecordsControl(IPerson person, bool isShow)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() =>
                {
                    ShowMergeFSHistoricalRecordsControl(person, isShow);
                }));
                return;
            }
            UpdateMergeFSHistoricalRecordsWpf(person);
            MergeFSHistoricalRecordsWpfVisible = isShow;
        }

        /// <summary>
        /// Always empties the scraped table, whatever enabled is: it removes both handlers from
        /// each row, disposes it and clears the table, then hides the error control.
        /// </summary>
        public new void Wait(bool enabled)
        {
            if (enabled)
            {
                ctlWait.BringToFront();
            }
            else
            {
                ctlWait.SendToBack();
            }

            foreach (var c in tlpScrapedData.Controls.Cast<Control>().ToList())
            {
                SingleFact fact = c as SingleFact;
                fact.EditButtonClickedEvent -= this.fact_EditButtonClickedEvent;
                fact.DeleteButtonClickedEvent -= this.fact_DeleteButtonClickedEvent;
                fact.Dispose();
            }
            tlpScrapedData.Controls.Clear();
            ctlWait.Visible = enabled;
            ctlError.Visible = false;
        }

        /// <summary>
        /// The error and wait overlays exclude each other: showing or hiding the error always hides
        /// the wait control.
        /// </summary>
        public void Error(bool enabled, string errorReason)
        {
            if (enabled)
            {
                ctlError.BringToFront();
                ctlError.UpdateErrorMessage(errorReason);
            }
            else
            {
                ctlError.SendToBack();
            }
            ctlWait.Visible = false;
            ctlError.Visible = enabled;
        }

        #endregion

        #region JavaScript event handlers
        /// <summary>
        /// Script and other callers use the public methods below; each one only forwards to the
        /// presenter.
        /// </summary>
        private void fact_EditButtonClickedEvent(SingleFact FactControl)
        {
            _currentSingleFact = FactControl;
            this.ShowInsertFactsForm();
        }

        public void Login()
        {
            _presenter.Login();
        }

        public void JoinNow()
        {
            _presenter.JoinNow();
        }

        /// <summary>
        /// Forwards the trial link from TrialUtils, not the url argument.
        /// </summary>
        public void Browse(string url)
        {
            _presenter.Browse(TrialUtils.GetTrialLink());
        }

        /// <summary>
        /// Forwards the given url unchanged.
        /// </summary>
        public void FtmBrowse(string url)
        {
            _presenter.Browse(url);
        }
        #endregion

        public string GetLocalizedAncestryHost()
        {
            return _presenter.GetLocalizedAncestryHost();
        }

        #region Component Designer generated code

        /// <summary>
        /// Holds designer-created components, which Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        /// <summary>
        /// Left table: read-only rows for the project person, rebuilt by UpdateFocusPerson.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tlpProjectPersonData;
        /// <summary>
        /// Right table: record fact rows, swapped in and out of panel1 with the instructions and
        /// the hidden-page browser.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tlpScrapedData;
        private System.Windows.Forms.Label labelDivider;
        /// <summary>
        /// Hosts the record table, error and wait overlays, and any control swapped in.
        /// </summary>
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private FTM.Shared.Controls.WaitControl ctlWait;
        private ErrorControl ctlError;
        private System.Windows.Forms.HelpProvider helpProvider;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label lblCopyrightIcon;
        private System.Windows.Forms.Label lblCopyrightWarning;

        /// <summary>
        /// Designer components are disposed here, and so are the popup, the hidden-page browser
        /// and the instructions control, which are not in components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                DestroyPopup();
                wbVeiled?.Dispose();
                scrapeInstructions?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out tableLayoutPanel2 with the person panel in column 0, the divider in column 1
        /// and the split container in column 2; sizes, text and help settings come from the form's
        /// resources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResearchFactsView));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tlpScrapedData = new System.Windows.Forms.TableLayoutPanel();
            this.ctlError = new ErrorControl();
            this.ctlWait = new FTM.Shared.Controls.WaitControl();
            this.lblCopyrightIcon = new System.Windows.Forms.Label();
            this.lblCopyrightWarning = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tlpProjectPersonData = new System.Windows.Forms.TableLayoutPanel();
            this.labelDivider = new System.Windows.Forms.Label();
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.helpProvider.SetHelpKeyword(this.splitContainer1, resources.GetString("splitContainer1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.splitContainer1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("splitContainer1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.splitContainer1, resources.GetString("splitContainer1.HelpString"));
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            this.helpProvider.SetHelpKeyword(this.splitContainer1.Panel1, resources.GetString("splitContainer1.Panel1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.splitContainer1.Panel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("splitContainer1.Panel1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.splitContainer1.Panel1, resources.GetString("splitContainer1.Panel1.HelpString"));
            this.helpProvider.SetShowHelp(this.splitContainer1.Panel1, ((bool)(resources.GetObject("splitContainer1.Panel1.ShowHelp"))));
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.Controls.Add(this.lblCopyrightIcon);
            this.splitContainer1.Panel2.Controls.Add(this.lblCopyrightWarning);
            this.helpProvider.SetHelpKeyword(this.splitContainer1.Panel2, resources.GetString("splitContainer1.Panel2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.splitContainer1.Panel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("splitContainer1.Panel2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.splitContainer1.Panel2, resources.GetString("splitContainer1.Panel2.HelpString"));
            this.helpProvider.SetShowHelp(this.splitContainer1.Panel2, ((bool)(resources.GetObject("splitContainer1.Panel2.ShowHelp"))));
            this.helpProvider.SetShowHelp(this.splitContainer1, ((bool)(resources.GetObject("splitContainer1.ShowHelp"))));
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.tlpScrapedData);
            this.panel1.Controls.Add(this.ctlError);
            this.panel1.Controls.Add(this.ctlWait);
            this.helpProvider.SetHelpKeyword(this.panel1, resources.GetString("panel1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.panel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.panel1, resources.GetString("panel1.HelpString"));
            this.panel1.Name = "panel1";
            this.helpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
            // 
            // tlpScrapedData
            // 
            resources.ApplyResources(this.tlpScrapedData, "tlpScrapedData");
            this.helpProvider.SetHelpKeyword(this.tlpScrapedData, resources.GetString("tlpScrapedData.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tlpScrapedData, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tlpScrapedData.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tlpScrapedData, resources.GetString("tlpScrapedData.HelpString"));
            this.tlpScrapedData.Name = "tlpScrapedData";
            this.helpProvider.SetShowHelp(this.tlpScrapedData, ((bool)(resources.GetObject("tlpScrapedData.ShowHelp"))));
            // 
            // ctlError
            // 
            resources.ApplyResources(this.ctlError, "ctlError");
            this.ctlError.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.ctlError.CausesValidation = false;
            this.helpProvider.SetHelpKeyword(this.ctlError, resources.GetString("ctlError.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.ctlError, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("ctlError.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.ctlError, resources.GetString("ctlError.HelpString"));
            this.ctlError.Name = "ctlError";
            this.helpProvider.SetShowHelp(this.ctlError, ((bool)(resources.GetObject("ctlError.ShowHelp"))));
            // 
            // ctlWait
            // 
            resources.ApplyResources(this.ctlWait, "ctlWait");
            this.ctlWait.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.ctlWait.CausesValidation = false;
            this.helpProvider.SetHelpKeyword(this.ctlWait, resources.GetString("ctlWait.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.ctlWait, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("ctlWait.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.ctlWait, resources.GetString("ctlWait.HelpString"));
            this.ctlWait.Name = "ctlWait";
            this.helpProvider.SetShowHelp(this.ctlWait, ((bool)(resources.GetObject("ctlWait.ShowHelp"))));
            // 
            // lblCopyrightIcon
            // 
            resources.ApplyResources(this.lblCopyrightIcon, "lblCopyrightIcon");
            this.helpProvider.SetHelpKeyword(this.lblCopyrightIcon, resources.GetString("lblCopyrightIcon.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.lblCopyrightIcon, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lblCopyrightIcon.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.lblCopyrightIcon, resources.GetString("lblCopyrightIcon.HelpString"));
            this.lblCopyrightIcon.Name = "lblCopyrightIcon";
            this.helpProvider.SetShowHelp(this.lblCopyrightIcon, ((bool)(resources.GetObject("lblCopyrightIcon.ShowHelp"))));
            // 
            // lblCopyrightWarning
            // 
            resources.ApplyResources(this.lblCopyrightWarning, "lblCopyrightWarning");
            this.lblCopyrightWarning.AutoEllipsis = true;
            this.helpProvider.SetHelpKeyword(this.lblCopyrightWarning, resources.GetString("lblCopyrightWarning.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.lblCopyrightWarning, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lblCopyrightWarning.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.lblCopyrightWarning, resources.GetString("lblCopyrightWarning.HelpString"));
            this.lblCopyrightWarning.Name = "lblCopyrightWarning";
            this.helpProvider.SetShowHelp(this.lblCopyrightWarning, ((bool)(resources.GetObject("lblCopyrightWarning.ShowHelp"))));
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.BackColor = System.Drawing.SystemColors.Window;
            this.tableLayoutPanel2.Controls.Add(this.splitContainer1, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel2, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelDivider, 1, 0);
            this.helpProvider.SetHelpKeyword(this.tableLayoutPanel2, resources.GetString("tableLayoutPanel2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tableLayoutPanel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tableLayoutPanel2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tableLayoutPanel2, resources.GetString("tableLayoutPanel2.HelpString"));
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.helpProvider.SetShowHelp(this.tableLayoutPanel2, ((bool)(resources.GetObject("tableLayoutPanel2.ShowHelp"))));
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.tlpProjectPersonData);
            this.helpProvider.SetHelpKeyword(this.panel2, resources.GetString("panel2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.panel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.panel2, resources.GetString("panel2.HelpString"));
            this.panel2.Name = "panel2";
            this.helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // tlpProjectPersonData
            // 
            resources.ApplyResources(this.tlpProjectPersonData, "tlpProjectPersonData");
            this.helpProvider.SetHelpKeyword(this.tlpProjectPersonData, resources.GetString("tlpProjectPersonData.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tlpProjectPersonData, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tlpProjectPersonData.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tlpProjectPersonData, resources.GetString("tlpProjectPersonData.HelpString"));
            this.tlpProjectPersonData.Name = "tlpProjectPersonData";
            this.helpProvider.SetShowHelp(this.tlpProjectPersonData, ((bool)(resources.GetObject("tlpProjectPersonData.ShowHelp"))));
            // 
            // labelDivider
            // 
            resources.ApplyResources(this.labelDivider, "labelDivider");
            this.labelDivider.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.labelDivider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.helpProvider.SetHelpKeyword(this.labelDivider, resources.GetString("labelDivider.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelDivider, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelDivider.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelDivider, resources.GetString("labelDivider.HelpString"));
            this.labelDivider.Name = "labelDivider";
            this.helpProvider.SetShowHelp(this.labelDivider, ((bool)(resources.GetObject("labelDivider.ShowHelp"))));
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // ResearchFactsView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.tableLayoutPanel2);
            this.FixResize = true;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "ResearchFactsView";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
