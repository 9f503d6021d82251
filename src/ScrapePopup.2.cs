/*
 * Shows a borderless drop-down popup that lets the user assign one scraped fact's text to a fact
 * entry built by the caller. The caller adds entries with AddFactMenu, which stores each FactData
 * under its tag in _facts, then opens the menu with ShowDropDown. item_Click fills the chosen part
 * of that FactData from the scraped text. A choice under the last top-level entry raises
 * otherClickedEvent with a new Fact carrying ResultCitation; any other choice leaves ResultFact
 * and the form's Tag for the caller to read. AllowDeactivate is cleared while a click is handled
 * so that losing focus to a nested dialog does not close the popup.
 */
using FTM.Shared;
using FTM.Shared.Controls;
using FTM.UI.Common;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class ScrapePopup : Form
    {
        /// <summary>
        /// Source of the text that every menu choice copies; its first citation becomes
        /// ResultCitation.
        /// </summary>
        private IFact _scrapedFact;
        /// <summary>
        /// Set only by item_Click for a choice with a non-null tag that is not under the last
        /// entry; it stays null on cancel.
        /// </summary>
        private FactData _resultFact;

        /// <summary>
        /// Raised only for choices under the last top-level entry, with a new Fact built from that
        /// entry's FactData.
        /// </summary>
        public delegate void otherClicked(IFact fact);
        public event otherClicked otherClickedEvent;

        /// <summary>
        /// Keyed by the caller's tag, which an entry shares with all its sub-items, so item_Click
        /// can find the FactData to fill. Name choices replace the stored value; the other choices
        /// change it in place.
        /// </summary>
        Dictionary<object, FactData> _facts = new Dictionary<object, FactData>();

        /// <summary>
        /// Replaced as a whole by the correction dialog's fixes when the user confirms a name
        /// correction.
        /// </summary>
        private Dictionary<FactTypeID, string> _nameFixes = new Dictionary<FactTypeID, string>();

        /// <summary>
        /// if true then close on KillFocus
        /// </summary>
        bool AllowDeactivate = true;

        public ScrapePopup(IFact scrapedFact)
        {
            InitializeComponent();

            _scrapedFact = scrapedFact;
            // The scraped fact must implement ICitationContainer; with no citations this is null,
            // and that null is what the last-entry path attaches.
            ResultCitation = (scrapedFact as ICitationContainer).Citations.GetAll().FirstOrDefault();

            //clear out the context menu
            this.ContextMenuStrip.Items.Clear();

            // The form's context menu also serves as the button's drop-down, so entries added
            // through AddFactMenu appear in both places.
            this.toolStripDropDownButton1.DropDown = this.contextMenuStrip1;

            var renderer = new ToolStripProfessionalRenderer(new FTM.UI.Common.BottomViewProfessionalColorTable());
            renderer.RoundedEdges = false;
            this.toolStrip1.Renderer = renderer;

        }

        /// <summary>
        /// Opens the fact menu without a click, so entries should already be added.
        /// </summary>
        public void ShowDropDown()
        {
            this.toolStripDropDownButton1.ShowDropDown();  
        }

        #region Public Properties

        public FactData ResultFact
        {
            get { return _resultFact; }
        }

        public ICitation ResultCitation { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clearing toolStrip1 also removes the drop-down button, so the fact menu can no longer be
        /// reached from the strip. The note button then ends the popup with OK and no ResultFact.
        /// </summary>
        public void AddNoteMenu(string label)
        {
            //remove ant previous operations
            this.toolStrip1.Items.Clear();

            ToolStripButton item = new ToolStripButton(label);
            item.Name = label + "_toolStripButton";
            item.DisplayStyle = ToolStripItemDisplayStyle.Text;
            item.Click += new EventHandler(note_Click);
            this.toolStrip1.Items.Add(item);
        }

        void note_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Visible = false;
        }

        public void AddFactMenu(string label, IFactType ft, object tag)
        {
            FactData factData = new FactData(new FactTypeData(ft));
            AddFactMenu(label, factData, tag);
        }

        /// <summary>
        /// A null factData adds nothing. Dictionary.Add throws on a null or repeated tag, so each
        /// entry needs its own tag.
        /// </summary>
        public void AddFactMenu(string label, FactData factData, object tag)
        {
            if (factData != null)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(label);
                item.Name = label + "_toolStripMenuItem";
                item.Tag = tag;

                _facts.Add(tag, factData);

                this.contextMenuStrip1.Items.Add(item);

                // Name entries are chosen directly. Every other type gets Date, Place and
                // Description sub-items, because those are the parts the scraped text can fill.
                switch (factData.Type.ID)
                {
                    case FactTypeID.Name:
                    {
                        item.Click += new EventHandler(item_Click);
                        break;
                    }
                    default:
                    {
                        ToolStripMenuItem dateItem = new ToolStripMenuItem(FTM.Shared.GlobalStrings.Date);
                        dateItem.Name = label + "Date_toolStripMenuItem";
                        dateItem.Tag = tag;
                        dateItem.Click += new EventHandler(item_Click);
                        item.DropDownItems.Add(dateItem);

                        ToolStripMenuItem placeItem = new ToolStripMenuItem(FTM.Shared.GlobalStrings.Place);
                        placeItem.Name = label + "Place_toolStripMenuItem";
                        placeItem.Tag = tag;
                        placeItem.Click += new EventHandler(item_Click);
                        item.DropDownItems.Add(placeItem);

                        ToolStripMenuItem descItem = new ToolStripMenuItem(FTM.Shared.GlobalStrings.FactTypeDesc);
                        descItem.Name = label + "Desc_toolStripMenuItem";
                        descItem.Tag = tag;
                        descItem.Click += new EventHandler(item_Click);
                        item.DropDownItems.Add(descItem);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Attaches a citation to another fact
        /// </summary>
        /// <param name="destFact"></param>
        /// <param name="sourceCitation"></param>
        /// <returns></returns>
        private IFact AttachCitation(IFact destFact, ICitation sourceCitation)
        {
            // Example: a fact with two citations ends up with only sourceCitation. A null destFact
            // is returned unchanged.
            if (destFact != null)
            {
                ICitationContainer container = destFact as ICitationContainer;
                foreach (ICitation citation in container.Citations.GetAll())
                {
                    container.Citations.Delete(citation);
                }

                container.Citations.Attach(sourceCitation);
            }
            
            return destFact;
        }

        public Dictionary<FactTypeID, string> NameFixes
        {
            get { return _nameFixes; }
        }
        #endregion

        #region Private Methods

        private void item_Click(object sender, EventArgs e)
        {
            // Stops the Deactivate handler from cancelling and closing the popup while the name
            // dialog has focus; turning TopMost off lets that dialog show above the popup.
            AllowDeactivate = false;
            this.TopMost = false;

            ToolStripItem item = sender as ToolStripItem;
            bool nameCancelled = false;

                #region assume name

                // The branch is chosen by the clicked item's text, so a Name entry takes this path
                // only if its label equals GlobalStrings.Name.
                if (item.Text == GlobalStrings.Name)
                    {
                        using (PersonNameInputDialog dialog = new PersonNameInputDialog(GlobalStrings.NameHasErrors))
                        {
                            dialog.ParseName(_scrapedFact.Text);

                            IPersonName personName = null;
                            // The correction dialog appears only when parsing failed. Cancelling
                            // it leaves personName null, so the stored FactData stays unchanged.
                            if (dialog.ParseError != null)
                            {
                                dialog.ShowDialog();
                                if (dialog.Result != DialogResult.Cancel)
                                {
                                    personName = dialog.PersonName;
                                    _nameFixes = dialog.Fixes;
                                }
                                else
                                    nameCancelled = true;
                            }
                            else
                            {
                                personName = dialog.PersonName;
                            }

                            //if still ok
                            if (personName != null)
                            {
                                // Replaces the entry's FactData instead of editing it, which gives
                                // a Name fact holding only text.
                                FactData factData = new FactData(new FactTypeData(FactTypeID.Name), new Text(dialog.PersonName.Text), null, null);

                                _facts[item.Tag] = factData;
                            }
                        }
                    }
                #endregion
                else if (item.Text == GlobalStrings.Date)
                    {
                        // The control turns the scraped text into a Date. If its Text is empty
                        // afterward, clearing the item's tag makes the click end as Cancel, or
                        // skips the event under the last entry.
                        DateWithIconControl dateControl = new DateWithIconControl();
                        dateControl.Text = _scrapedFact.Text;

                        if (string.IsNullOrEmpty(dateControl.Text))
                        {
                            //Fix for MAN-3910: Crash when user click on first item Edit Fact in Find drop down (no date).
                            item.Tag = null;
                        }
                        else
                        {
                            // The Info bits record which parts have been filled, and OR keeps
                            // earlier ones. For example, choosing Date and then Place on the same
                            // entry leaves both HasDateSet and HasPlaceSet.
                            _facts[item.Tag].Date = dateControl.Date;

                            //add date bit
                            _facts[item.Tag].Type.Info = _facts[item.Tag].Type.Info | FactTypeInfo.HasDateSet;
                        }
                        
                    }
                    else if (item.Text == GlobalStrings.Place)
                    {
                        // The place name comes from the scraped text after DecodePlaceName.
                        IPlace place = new Place()
                        {
                            Name = _scrapedFact.Text.DecodePlaceName()  //2022.12.22 - Added for AP-1391
                        };
                        _facts[item.Tag].Place = place;

                        //add place bit
                        _facts[item.Tag].Type.Info = _facts[item.Tag].Type.Info | FactTypeInfo.HasPlaceSet;
                    }
                    else if (item.Text == GlobalStrings.FactTypeDesc)
                    {
                        // The description stores the scraped text as it is.
                        _facts[item.Tag].Text = new Text(_scrapedFact.Text);

                        //add text bit
                        _facts[item.Tag].Type.Info = _facts[item.Tag].Type.Info | FactTypeInfo.HasMoreInfoHeaderSet;
                    }

            //user chooses "Other" which means I don't know what fact I am so just pass it back as a temp
            //fact and let the calling code figure it out later
            if (item.OwnerItem == contextMenuStrip1.Items[contextMenuStrip1.Items.Count-1])
            {
                // With no subscriber or a null tag nothing is raised, but the popup still closes
                // with OK.
                if (otherClickedEvent != null && item.Tag != null)
                {
                    // The Fact is built with no owner from the entry's FactData, and its citations
                    // are then replaced by ResultCitation.
                    Fact fact = new Fact(null, _facts[item.Tag]);

                    //Fix for MAN-3496: Exception in Scraping v19.0.3.7
                    AttachCitation(fact, this.ResultCitation);

                    otherClickedEvent(fact);
                }

                // This is reset here because the early return skips the reset at the end of the
                // method.
                AllowDeactivate = true;

                this.DialogResult = DialogResult.OK;
                this.Visible = false;
                return;
            }
            // The form's Tag tells the caller which entry was chosen, alongside ResultFact.
            if (item.Tag != null && !nameCancelled)
            {
                this.Tag = item.Tag;
                _resultFact = _facts[item.Tag];
                this.DialogResult = DialogResult.OK;
            }
            else
                this.DialogResult = DialogResult.Cancel;   //user cancelled

            this.Visible = false;

            //Must explicitly set to true because it was left as false above
            AllowDeactivate = true;
        }

        /// <summary>
        /// Ends the popup with OK, the same way as note_Click.
        /// </summary>
        private void tsbNote_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Visible = false;
        }

        /// <summary>
        /// When the control looses focus we drop off the stage - 
        /// only if AllowDeactivate is true
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScrapePopup_Deactivate(object sender, EventArgs e)
        {
            if (AllowDeactivate)
            {
                // Close the popup form and return control to the calling function.
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        #endregion

        
    }
}
