/*
 * Shows a research comparison: the left table (tlpProjectPersonData) lists the focus person's
 * name, preferred facts for the selected fact types, parents, spouses and children, and the right
 * area (panel1) holds scraped SingleFact rows that can be edited, discarded or merged through a
 * popup menu. A presenter injected through the Presenter setter does the data work and calls back
 * into the view through members such as AddSingleFact, Wait, Error and LoadVeiledResult. panel1
 * shows one of three contents at a time: tlpScrapedData, the scrape instructions control or a
 * WebBrowser, swapped by the two visibility properties. Every edit, discard or merge goes to the
 * presenter and then calls LoadRecord, which clears the scraped rows and asks the presenter to
 * refill them. The presenter must be set before Record or LoadRecord is used, since both
 * dereference it.
 */
namespace FTM.Research
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;

    using FTM;
    using FTM.UI.Common;
    using FTM.Research.Views;

    using Microsoft.Practices.CompositeUI.EventBroker;
    using Microsoft.Practices.CompositeUI.SmartParts;
    using Microsoft.Practices.ObjectBuilder;

    using TaldaTor.Shared;
    using TaldaTor.Shared.Data;
    using TaldaTor.Shared.Interfaces;

    using FTM.Data;
    using FTM.Shared;

    using GlobalStrings = FTM.Shared.GlobalStrings;

    #endregion

    [ToolboxItem(false)]
    [ComVisible(true)]
    [SmartPart]
    public partial class ResearchFactsView : UserControlEx, IResearchFactsView
    {
        #region Fields

        /// <summary>
        /// Focus person stored by UpdateFocusPerson and read only inside that method.
        /// </summary>
        private IPerson _person;

        private ResearchFactsViewPresenter _presenter;
        /// <summary>
        /// Row whose edit button was last clicked; ShowInsertFactsForm reads it to choose the
        /// dialog and to know which fact the edit replaces.
        /// </summary>
        private SingleFact _currentSingleFact;

        /// <summary>
        /// Kept as a field so LoadRecord can hide the dialog if it is still visible when the record
        /// reloads.
        /// </summary>
        private EditFactDialog rfInsertFactsForm;
        /// <summary>
        /// Current merge popup; ShowPopup closes and disposes the previous one before building a
        /// new one, and popup_VisibleChanged reads its DialogResult and ResultFact.
        /// </summary>
        private ScrapePopup popup;
        /// <summary>
        /// Created lazily by the first LoadRecord call and then reused.
        /// </summary>
        private ScrapeInstructions scrapeInstructions;

        /// <summary>
        /// Created lazily by ShowVeiledResult; because the view is its ObjectForScripting, the
        /// class carries ComVisible(true), which WinForms requires for that property.
        /// </summary>
        private System.Windows.Forms.WebBrowser wbVeiled;
        /// <summary>
        /// Filled by na_ParseFailure while a name is parsed in ShowInsertFactsForm, handed to the
        /// name dialog and then cleared so an error never carries over to the next name edit.
        /// </summary>
        private NameParseError _parseErrors;

        #endregion
        #region Constructors and Destructors

        /// <summary>
        /// Constructor for the ResearchFactsView class
        /// </summary>
        public ResearchFactsView()
        {
            InitializeComponent();
            
            // Both tables start with no rows; rows are added as controls are appended.
            tlpProjectPersonData.RowCount = 0;
            tlpScrapedData.RowCount = 0;
            lblCopyrightIcon.Image = GlobalResources.EditFactErrorIcon;
            // The icon label is sized to the icon's own width.
            lblCopyrightIcon.Width = GlobalResources.EditFactErrorIcon.Width;
            // Starts with the warning panel collapsed; LoadRecord later decides whether it shows.
            ShowCopyrightWarning = false;
            // Closing on Leave keeps the popup from staying open after focus moves to another part
            // of the window.
            Leave += ResearchFactsView_Leave;
        }

        private void ResearchFactsView_Leave(object sender, EventArgs e)
        {
            ClosePopup();
        }
        #endregion
        #region Public Properties

        public Record Record
        {
            // Write-only pass-through to the presenter, so the presenter must already be injected.
            set { _presenter.Record = value; }
        }
        #endregion
        #region Private Methods and Operators

        #region Facts

        private void SetupScrapeInstructions()
        {
            // CreateControl forces the handle to exist before the control is first swapped into
            // panel1.
            scrapeInstructions = new ScrapeInstructions();
            scrapeInstructions.Dock = DockStyle.Fill;
            scrapeInstructions.CreateControl();
            // Going through the setter also puts tlpScrapedData back into panel1.
            ScrapeInstructionsVisible = false;
        }

        /// <summary>
        /// Swaps panel1's content between the instructions and tlpScrapedData; the setter does
        /// nothing while scrapeInstructions is still null.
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
                        // Removing before adding keeps exactly one of the two in panel1; removing
                        // a control that is not in the collection has no effect.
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
        /// ObjectBuilder creates a fresh presenter for this attribute and injects it here; the
        /// setter gives the presenter its back-reference to the view.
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

        public void ClosePopup()
        {
            // Only hides the popup; hiding raises VisibleChanged, so popup_VisibleChanged still
            // runs.
            if (popup != null && popup.Visible)
                popup.Visible = false;
        }

        /// <summary>
        /// Shows the popup menu for merging the scraped facts.
        /// </summary>
        /// <param name="enable"></param>
        public void ShowPopup(bool enable)
        {
            // Don't show the popup unless the view is visible and fully hosted.
            if (!Visible || Parent == null || Parent.Parent == null ||Parent.Parent.Parent == null)
                return;  
          
            // Close a popup that is still open.
            if (popup != null)
            {
                // Dispose after Close releases the old popup before the field is replaced, whether
                // or not a new one is shown.
                popup.Close();
                popup.Dispose();
            }

            // With enable false the call only closes the existing popup.
            if (enable)
            {
                // Place the popup at the mouse position
                Point tmpPoint = MousePosition;

                // The presenter builds the popup; the view only positions it, fills its menu and
                // shows it.
                popup = _presenter.GetScrapePopupDialog();
                popup.VisibleChanged += popup_VisibleChanged;

                // Setup the popup dialog
                popup.Name = "popup";
                popup.StartPosition = FormStartPosition.Manual;
                popup.Location = tmpPoint;

                // Each menu entry's index is the row's position in tlpScrapedData.Controls, so a
                // chosen entry maps back to its row; e.g. controls [editable name row, read-only
                // row, editable birth row] give entries 0 and 2, and Other gets 3.
                var numberOfFacts = tlpScrapedData.Controls.Count;
                for (int i = 0; i < numberOfFacts; i++)
                {
                    var fact = tlpScrapedData.Controls[i] as SingleFact;
                    
                    // Only editable controls of exactly type SingleFact get an entry; derived
                    // types and read-only rows are skipped but still use up an index.
                    if (fact != null && fact.GetType().Equals(typeof(SingleFact)))
                    {
                        if (!fact.ReadOnly)
                        {
                            if (fact.Fact == null)
                            {
                                SingleFact singleFact = fact;

                                // An empty row offers the presenter's fact type for its ID,
                                // falling back to the row's own FactType when the presenter
                                // returns null; a filled row offers a FactData built from its
                                // fact.
                                IFactType factType = _presenter.GetFactType(singleFact.FactTypeID);
                                if (factType is null)
                                {
                                    factType = singleFact.FactType;
                                }

                                popup.AddFactMenu(singleFact.Name, factType, i);
                            }
                            else
                                popup.AddFactMenu(fact.Name, new FactData(fact.Fact), i);
                        }
                    }
                }

                IFactType ft = _presenter.GetFactType(FactTypeID.Other);
                // Other uses Controls.Count, one past the last row index, so it never collides
                // with a row entry.
                popup.AddFactMenu(GlobalStrings.Other, ft, tlpScrapedData.Controls.Count);

                // Declaring that this object will handle the popup menu otherClicked event
                popup.otherClickedEvent += popup_otherClickedEvent;

                // Show the popup menu
                popup.Show(ParentForm);

                // Open the dropdown menu
                popup.ShowDropDown();
            }
        }

        /// <summary>
        /// Published on the work item's event broker, so subscribers only need the topic name.
        /// </summary>
        [EventPublication("MergeItemAdded", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> MergeItemAdded;

        public void OnMergeItemAdded()
        {
            // Raises the topic after the select facts dialog from the Other entry has been
            // handled.
            MergeItemAdded(this, new EventArgs());
        }

        /// <summary>
        /// Launches the select facts dialog for the "other" menu item.
        /// </summary>
        /// <param name="fact"></param>
        void popup_otherClickedEvent(IFact fact)
        {
            // Fill list with existing fact type ids to show up in the table
            List<FactTypeID> factTypes = new List<FactTypeID>();
            // Unlike ShowPopup, this collects the type IDs of all rows of exact type SingleFact,
            // read-only ones included.
            foreach (Control ctl in tlpScrapedData.Controls)
            {
                // only add facts to the list
                if (ctl.GetType().Equals(typeof(SingleFact)))
                {
                    SingleFact sf = ctl as SingleFact;
                    factTypes.Add(sf.FactTypeID);
                }
            }

            // instantiate and launch the other/select facts dialog
            _presenter.GetSelectFactsDialog(fact, factTypes);
            // Subscribers are told once the dialog has run, whatever the user chose in it.
            OnMergeItemAdded();

        }

        private void popup_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged fires on both show and hide; only a hide with OK is acted on.
            if (!popup.Visible)
            {
                if (popup.DialogResult == DialogResult.OK)
                {
                    if (popup.ResultFact != null)
                    {
                        // A merge is applied only when the popup holds a result fact, but the view
                        // still resets and reloads on any OK.
                        _presenter.HandlePopupResult(popup);
                    }

                    ScrapeInstructionsVisible = false;
                    popup.Close();
                    popup.Dispose();
                    // Reloading rebuilds the scraped rows so the merged data shows.
                    LoadRecord();
                }
            }
        }

        private void AddDataRow(TableLayoutPanel panel, string label, string data)
        {
            // Rows built here have no fact type and are read-only, so AddSingleFact-style edit and
            // delete handlers are never attached.
            SingleFact dataRow = new SingleFact((FactTypeID?)null);
            dataRow.Name = label;
            dataRow.Text = data;
            dataRow.Dock = DockStyle.Fill;
            dataRow.ReadOnly = true;
            panel.Controls.Add(dataRow);
        }

        /// <summary>
        /// Adds a scraped fact to the table.
        /// </summary>
        /// <param name="singleFact"></param>
        public void AddSingleFact(SingleFact singleFact)
        {
            singleFact.Dock = DockStyle.Fill;

            // non-editable controls don't need these handlers
            if (!singleFact.ReadOnly)
            {
                // These handlers are removed again in Wait before the row is disposed.
                singleFact.EditButtonClickedEvent += fact_EditButtonClickedEvent;
                singleFact.DeleteButtonClickedEvent += fact_DeleteButtonClickedEvent;
            }

            tlpScrapedData.Controls.Add(singleFact);
        }

        private void fact_DeleteButtonClickedEvent(SingleFact FactControl)
        {
            // The row's name fills the placeholder in both the message and the caption.
            string message = string.Format(GlobalStrings.AreYouSureYouWantToDiscardTheInformation, FactControl.Name);
            string caption = string.Format(GlobalStrings.AreYouSureYouWantToDiscardTheInformationTitle, FactControl.Name);
            if (MessageBox.Show(Parent, message, caption, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Discarding replaces the row's fact with an empty FactData of the same type, then
                // reloads the scraped side.
                _presenter.EditFact(FactControl.Fact, new FactData(new FactTypeData(FactControl.Fact.Type)));
                LoadRecord();
            }
        }

        private void ShowInsertFactsForm()
        {
            // Name facts go through name parsing and PersonNameInputDialog; every other type uses
            // the presenter's insert facts dialog.
            if (_currentSingleFact.FactTypeID == FactTypeID.Name)
            {
                NameAuthority na = new NameAuthority();
                // Parse errors arrive through this event during ParseName and are stored in
                // _parseErrors for the dialog.
                na.ParseFailure += na_ParseFailure;

                IPersonName n = na.ParseName(((IFormattableEx)_currentSingleFact.Fact as IPersonName).ToString());

                using (var pnid = new PersonNameInputDialog(""))
                {
                    pnid.LoadName(n, _parseErrors);
                    _parseErrors = null;
                    pnid.ShowDialog();
                    // Any result other than Cancel counts as accepted; name fixes from the dialog
                    // are applied after the edit.
                    if (pnid.Result != DialogResult.Cancel)
                    {
                        _presenter.EditNameFact(_currentSingleFact.Fact.ID, pnid.PersonName);
                        if (pnid.Fixes != null)
                            _presenter.HandleNameFixes(pnid.Fixes);
                    }
                }
            }
            else
            {
                // The dialog is prefilled with the row's type and fact, and the fact is replaced
                // only on OK with a non-null result.
                rfInsertFactsForm = _presenter.GetInsertFactsDialog(_currentSingleFact.Name);


                // Set the fact type ID
                rfInsertFactsForm.FactTypeID = _currentSingleFact.FactTypeID;

                // Set the standard fact values
                rfInsertFactsForm.Fact = _currentSingleFact.Fact;
                if (rfInsertFactsForm.ShowDialog(ParentForm) == DialogResult.OK)
                {
                    if (rfInsertFactsForm.Fact != null)
                    {
                        _presenter.EditFact(_currentSingleFact.Fact, new FactData(rfInsertFactsForm.Fact));
                        if (rfInsertFactsForm.NameFixes != null)
                            _presenter.HandleNameFixes(rfInsertFactsForm.NameFixes);
                    }
                }
            }
            // The reload runs whether the user accepted or cancelled.
            LoadRecord();
        }

        void na_ParseFailure(object sender, NameParseEventArgs e)
        {
            _parseErrors = e.Error;
        }

        #endregion
        #region Updaters/Population

        /// <summary>
        /// Updates the project side of the record
        /// </summary>
        /// <param name="person">person</param>
        public void UpdateFocusPerson(IPerson person)
        {
            // Rebuilds the left table in order: name row, one row per selected fact type, then
            // father, mother, spouses and children; the whole body runs inside the try.
            _person = person;

            try
            {
                // A snapshot list is taken because disposing a child control removes it from its
                // parent's Controls collection.
                foreach (var disposable in tlpProjectPersonData.Controls.Cast<Control>().ToList())
                {
                    var d = disposable as IDisposable;
                    d?.Dispose();
                }

                tlpProjectPersonData.Controls.Clear();

                // add focus person's name        
                AddDataRow(tlpProjectPersonData, _person.Name.Type.Label, _person.Name.ToString());

                // add spouse (or spouses)
                StringBuilder sb = new StringBuilder();

                // Builds the spouse list; the side shown is chosen by comparing the focus person's
                // ID with the primary's ID, using a default PersonID when the primary is null.
                foreach (var relationship in ((FtmPerson)_person).GetSortedRelationships())
                {
                    string name = "";
                    PersonID personID = relationship.Primary is null ? new PersonID() : relationship.Primary.ID;
                    if (_person.ID == personID)
                    {
                        // display secondary
                        if (relationship.Secondary != null)
                            name = relationship.Secondary.Name.ToString();
                    }
                    else
                    {
                        // display primary
                        if (relationship.Primary != null)
                            name = relationship.Primary.Name.ToString();
                    }
                    // Names are joined as "Ann, Bob, " and the trailing ", " is cut below, giving
                    // "Ann, Bob".
                    if (name != "")
                        sb.AppendFormat("{0}, ", name);
                }

                // Remove trailing commas
                if (sb.Length >= 2)
                    sb.Length -= 2;

                // Show facts
                OrderedFactTypesList factList = _presenter.GetSelectedFacts();
                if (factList != null && factList.Count > 0)
                {
                    for (int j = 0; j < factList.Count; j++)
                    {
                        // The presenter's selected fact types decide which facts appear and in
                        // what order.
                        OrderedFactTypeItem item = factList[j] as OrderedFactTypeItem;
                        IFactType factType = _presenter.GetFactType((FactTypeID)item.ID);
                        if (factType != null)
                        {
                            IFact preferredFact = _person.Facts.GetPreferred(factType.ID);
                            if (preferredFact != null)
                            {
                                // Marriage expands to one row per relationship that has a
                                // preferred marriage fact, labelled with that fact's type and
                                // showing "spouse; fact".
                                if (factType.ID == FactTypeID.Marriage)
                                {
                                    foreach (var relationship2 in ((FtmPerson)_person).GetSortedRelationships())
                                    {
                                        string spouseName = "";
                                        // Here the side is chosen by object equality with the
                                        // focus person, and a missing partner shows the unknown
                                        // spouse label.
                                        if (EqualityComparer<IPerson>.Default.Equals(_person, relationship2.Primary))
                                        {
                                            spouseName = relationship2.Secondary != null
                                                             ? relationship2.Secondary.Name.ToString()
                                                             : GlobalStrings.UnknownSpouseLabel;
                                        }
                                        else
                                        {
                                            spouseName = relationship2.Primary != null
                                                             ? relationship2.Primary.Name.ToString()
                                                             : GlobalStrings.UnknownSpouseLabel;
                                        }

                                        if (!string.IsNullOrEmpty(spouseName))
                                        {
                                            var build = new StringBuilder(spouseName + "; ");
                                            bool showFact = false;

                                            IFact spouseMarriageFact = relationship2.Facts.GetPreferred(FactTypeID.Marriage);
                                            if (spouseMarriageFact != null)
                                            {
                                                build.AppendFormat("{0}; ", spouseMarriageFact.ToString());
                                                showFact = true;
                                            }

                                            // Cuts the trailing "; ", e.g. "Bob; 1900; " becomes
                                            // "Bob; 1900".
                                            build.Length -= 2;

                                            if (showFact)
                                            {
                                                AddDataRow(tlpProjectPersonData, spouseMarriageFact.Type.Label, build.ToString());
                                            }
                                        }
                                    }
                                }
                                else
                                    AddDataRow(tlpProjectPersonData, preferredFact.Type.Label, preferredFact.ToString());
                            }
                            else
                                AddDataRow(tlpProjectPersonData, factType.Label, "");
                        }
                    }
                }

                // Add Father, Mother, Spouse, or Children
                if (person.Father != null)
                    AddDataRow(tlpProjectPersonData, StringExtensions.ToKinship("F").ToProper(), person.Father.Name.ToString());
                // Father and mother rows appear only when that parent exists.
                if (person.Mother != null)
                    AddDataRow(tlpProjectPersonData, StringExtensions.ToKinship("M").ToProper(), person.Mother.Name.ToString());
                // The spouse row uses the list built at the top and appears whenever Spouse is
                // set.
                if (person.Spouse != null)
                    AddDataRow(tlpProjectPersonData, GlobalStrings.Spouse_S, sb.ToString());
                // Children are formatted by the presenter into one row.
                if (person.GetChildren().Count > 0)
                    AddDataRow(tlpProjectPersonData, GlobalStrings.Children, _presenter.FormatChildFacts(person.GetChildren()));
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Shows the warning by giving Panel1 all but the label's height, and hides it by giving
        /// Panel1 the full height; e.g. height 300 and label 20 give 280 or 300. Nothing changes
        /// when the container is not taller than the label.
        /// </summary>
        private bool ShowCopyrightWarning
        {
            set
            {
                if (splitContainer1.Height > lblCopyrightWarning.Height)
                {
                    splitContainer1.SplitterDistance = value ? splitContainer1.Height - lblCopyrightWarning.Height : splitContainer1.Height;
                }
            }
        }
        #endregion
        #region Load Record

        public void LoadRecord()
        {
            // Wait(false) disposes the current scraped rows and hides the wait and error controls
            // before the presenter refills the view.
            Wait(false);
            // The check further down inspects tlpScrapedData right after this call, so rows added
            // during it count.
            _presenter.UpdateScrapeView();

            if (scrapeInstructions == null)
                SetupScrapeInstructions();

            // Hiding the browser puts tlpScrapedData back into panel1.
            if (wbVeiled != null)
                VeiledResultVisible = false;

            // The warning shows exactly when the presenter's AncestryProvider flag is false.
            ShowCopyrightWarning = !_presenter.AncestryProvider;

            // Instructions follow the same flag, but are hidden again below if any editable
            // scraped row has text.
            if (_presenter.AncestryProvider == false)
                ScrapeInstructionsVisible = true;
            else
                ScrapeInstructionsVisible = false;

            // An insert dialog left open from an earlier edit is hidden.
            if (rfInsertFactsForm != null && rfInsertFactsForm.Visible)
                rfInsertFactsForm.Visible = false;

            bool foundScrapedData = false;
           
            // Only editable SingleFact rows with non-empty text count as scraped data; read-only
            // rows are ignored.
            foreach (Control scrapedControl in tlpScrapedData.Controls)
            {
                var singleFact = scrapedControl as SingleFact;
                if (singleFact != null && !singleFact.ReadOnly && !string.IsNullOrEmpty(singleFact.Text))
                    foundScrapedData = true;
            }

            if (foundScrapedData)
                ScrapeInstructionsVisible = false;
        }

        #endregion
        #region Browser
        /// <summary>
        /// Create a control to browse the site in
        /// </summary>
        private void SetupVeiledBrowser()
        {
            wbVeiled = new WebBrowser();
            wbVeiled.Dock = DockStyle.Fill;
            wbVeiled.IsWebBrowserContextMenuEnabled = false;
            wbVeiled.ObjectForScripting = this;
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
        /// Show the desired URL in the veiled control
        /// </summary>
        /// <param name="url">what URL to show</param>
        public void LoadVeiledResult(string url, byte[] postData, string additionalHeaders)
        {
            // May be called from a non-UI thread; BeginInvoke queues the call on the UI thread and
            // returns at once.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new LoadVeiledResultDelegate(ShowVeiledResult), new object[] { url, postData, additionalHeaders });
            }
            else
            {
                ShowVeiledResult(url, postData, additionalHeaders);
            }
        }

        private void ShowVeiledResult(string url, byte[] postData, string additionalHeaders)
        {
            // The browser is built on first use only.
            if (wbVeiled == null)
                SetupVeiledBrowser();

            wbVeiled.Navigate("about:blank");
            // A null target frame navigates the control itself; postData and headers are sent with
            // the request.
            wbVeiled.Navigate(url, null, postData, additionalHeaders);

            // Both setters are needed: the first removes the instructions, the second swaps
            // tlpScrapedData out for the browser.
            ScrapeInstructionsVisible = false;
            VeiledResultVisible = true;
            // Wait(false) also clears any scraped rows left from before.
            Wait(false);
        }

        private delegate void LoadVeiledResultDelegate(string url, byte[] postData, string additionalHeaders);

        #endregion
        #region Messages
        /// <summary>
        /// Shows or hides the wait control and clears the scraped facts.
        /// </summary>
        public void Wait(bool enabled)
        {
            // Stacking order inside panel1 decides whether the wait control covers the table.
            if (enabled)
            {
                ctlWait.BringToFront();
            }
            else
            {
                ctlWait.SendToBack();
            }

            // turn off edit button click events in our facts before we kill the facts.
            foreach (var disposable in tlpScrapedData.Controls.Cast<Control>().ToList())
            {
                // Every child of tlpScrapedData is handled as a SingleFact, so only SingleFact
                // rows may be added to it.
                var fact = disposable as SingleFact;
                fact.EditButtonClickedEvent -= fact_EditButtonClickedEvent;
                fact.DeleteButtonClickedEvent -= fact_DeleteButtonClickedEvent;
                fact.Dispose();
            }

            // Clears the collection after disposal so no stale references remain.
            tlpScrapedData.Controls.Clear();
            

            // Showing or hiding the wait state always hides the error control.
            ctlWait.Visible = enabled;
            ctlError.Visible = false;
        }

        /// <summary>
        /// Shows or hides the error control with the given reason.
        /// </summary>
        public void Error(bool enabled, string errorReason)
        {
            // The message is updated only when the error is shown; hiding keeps the last message.
            if (enabled)
            {
                ctlError.BringToFront();
                ctlError.UpdateErrorMessage(errorReason);
            }
            else
            {
                ctlError.SendToBack();
            }

            // The error state always hides the wait control, mirroring Wait.
            ctlWait.Visible = false;
            ctlError.Visible = enabled;
        }
        #endregion

        #region Event handlers

        void fact_EditButtonClickedEvent(SingleFact FactControl)
        {
            // Stash the current single fact object
            _currentSingleFact = FactControl;

            // The row is stored first because ShowInsertFactsForm reads it from the field.
            ShowInsertFactsForm(); // Also knows how to handle IPersonName facts

        }

        public void JoinNow()
        {
            // Public members such as this can be called from script in wbVeiled, because the view
            // is its ObjectForScripting.
            _presenter.JoinNow();
        }

        public void Login()
        {
            _presenter.Login();
        }

        #endregion

        #region Browse

        public void Browse(string url)
        {
            _presenter.Browse(InstallerLib.Registration.TrialUtils.GetTrialLink()); // Buy button links to JoinNow URL in other components as well.
        }

        public void FtmBrowse(string url)
        {
            // Passes the given url through unchanged.
            _presenter.Browse(url);
        }

        public string GetLocalizedAncestryHost()
        {
            // Forwards to the presenter.
            return _presenter.GetLocalizedAncestryHost();
        }

        #endregion

        #region Clean up
        /// <summary>
        /// The popup, browser and instructions control are created outside the designer and may not
        /// be in the control tree, so they are disposed here explicitly.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                popup?.Dispose();
                wbVeiled?.Dispose();
                scrapeInstructions?.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #endregion
    }
}
