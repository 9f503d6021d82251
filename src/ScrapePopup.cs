/*
 * Shows a borderless popup whose menu lets the user file text scraped from a record as a name, or
 * as a fact's date, place or description. The caller builds the menu with AddFactMenu, where each
 * entry's tag maps to a FactData in _facts. The caller may swap the toolbar for a single note
 * button, then shows the form and may call ShowDropDown. item_Click cleans the scraped text and
 * writes it into the tagged FactData. It then either exposes that FactData through ResultFact or,
 * for entries under the last menu item, wraps it in a Fact carrying the record's citation and
 * raises otherClickedEvent. Losing focus closes the popup with Cancel unless a choice is being
 * handled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;
using FTM.Shared;
using FTM.Shared.Controls;
using FTM.UI.Common;
using FTM.UI.PersonNameEditing;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public class ScrapePopup : Form
    {
        /// <summary>
        /// Maps each caller-supplied menu tag to the FactData that clicks on that entry fill in;
        /// the same objects persist, so later choices on one tag add to earlier ones.
        /// </summary>
        private readonly Dictionary<object, FactData> _facts = new Dictionary<object, FactData>();
        private IFact _scrapedFact;
        private FactData _resultFact;
        private Dictionary<FactTypeID, string> _nameFixes = new Dictionary<FactTypeID, string>();
        /// <summary>
        /// Cleared by item_Click while it works, so that a modal name dialog taking focus does not
        /// make the Deactivate handler cancel and hide the popup.
        /// </summary>
        private bool AllowDeactivate = true;

        private IContainer components;
        private ContextMenuStrip contextMenuStrip1;
        private ToolStripMenuItem nameToolStripMenuItem;
        private ToolStripMenuItem nameToolStripMenuItem1;
        private ToolStripMenuItem birthToolStripMenuItem1;
        private ToolStripMenuItem deathToolStripMenuItem1;
        private ToolStrip toolStrip1;
        private ToolStripDropDownButton toolStripDropDownButton1;

        public ScrapePopup(IFact scrapedFact)
        {
            InitializeComponent();
            _scrapedFact = scrapedFact;
            // The scraped fact must implement ICitationContainer, or this line throws;
            // FirstOrDefault leaves ResultCitation null when it has no citations.
            ResultCitation = (scrapedFact as ICitationContainer).Citations.GetAll().FirstOrDefault();
            // Removes the designer's placeholder items, since ContextMenuStrip is
            // contextMenuStrip1, so only entries added by AddFactMenu remain.
            ContextMenuStrip.Items.Clear();
            // The same menu now opens both on right-click and from the toolbar button.
            toolStripDropDownButton1.DropDown = contextMenuStrip1;
            var profRender = new ToolStripProfessionalRenderer(new BottomViewProfessionalColorTable());
            profRender.RoundedEdges = false;
            toolStrip1.Renderer = profRender;
        }
        public void ShowDropDown() {
            toolStripDropDownButton1.ShowDropDown();
        }

        public FactData ResultFact { get { return _resultFact; } }
        public ICitation ResultCitation { get; private set; }

        /// <summary>
        /// Clearing the toolbar removes the drop-down button as well, so the popup then offers only
        /// this note button, which closes it with OK.
        /// </summary>
        public void AddNoteMenu(string label)
        {
            toolStrip1.Items.Clear();
            var newButton = new ToolStripButton(label);
            newButton.Name = label + "_toolStripButton";
            newButton.DisplayStyle = ToolStripItemDisplayStyle.Text;
            newButton.Click += note_Click;
            toolStrip1.Items.Add(newButton);
        }

        private void note_Click(object sender, EventArgs e) {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Visible = false;
        }

        public void AddFactMenu(string label, IFactType ft, object tag)
        {
            var factData = new FactData(new FactTypeData(ft));
            AddFactMenu(label, factData, tag);
        }

        /// <summary>
        /// Dictionary.Add throws on a null or repeated tag, so each entry needs its own non-null
        /// tag. A null factData adds nothing.
        /// </summary>
        public void AddFactMenu(string label, FactData factData, object tag)
        {
            if (factData != null)
            {
                var menuItem = new ToolStripMenuItem(label);
                menuItem.Name = label + "_toolStripMenuItem";
                menuItem.Tag = tag;
                _facts.Add(tag, factData);
                contextMenuStrip1.Items.Add(menuItem);
                // Name facts get one clickable item. Every other type gets Date, Place and
                // Description sub-items that share the parent's tag, so the click handler finds
                // the same FactData.
                if (factData.Type.ID == FactTypeID.Name)
                {
                    menuItem.Click += item_Click;
                }
                else
                {
                    var subMenuItem0 = new ToolStripMenuItem(GlobalStrings.Date);
                    subMenuItem0.Name = label + "Date_toolStripMenuItem";
                    subMenuItem0.Tag = tag;
                    subMenuItem0.Click += item_Click;
                    menuItem.DropDownItems.Add(subMenuItem0);

                    var subMenuItem1 = new ToolStripMenuItem(GlobalStrings.Place);
                    subMenuItem1.Name = label + "Place_toolStripMenuItem";
                    subMenuItem1.Tag = tag;
                    subMenuItem1.Click += item_Click;
                    menuItem.DropDownItems.Add(subMenuItem1);

                    var subMenuItem2 = new ToolStripMenuItem(GlobalStrings.FactTypeDesc);
                    subMenuItem2.Name = label + "Desc_toolStripMenuItem";
                    subMenuItem2.Tag = tag;
                    subMenuItem2.Click += item_Click;
                    menuItem.DropDownItems.Add(subMenuItem2);
                }
            }
        }

        /// <summary>
        /// Replaces every citation on the fact with the given one and returns the same fact.
        /// </summary>
        private IFact AttachCitation(IFact destFact, ICitation sourceCitation)
        {
            if (destFact != null)
            {
                var newContainer = destFact as ICitationContainer;
                foreach (var citation in newContainer.Citations.GetAll())
                {
                    newContainer.Citations.Delete(citation);
                }
                newContainer.Citations.Attach(sourceCitation);
            }
            return destFact;
        }

        /// <summary>
        /// item_Click replaces the dictionary rather than merging into it, so a reference taken
        /// earlier does not see later fixes.
        /// </summary>
        public Dictionary<FactTypeID, string> NameFixes { get { return _nameFixes; } }
        private void item_Click(object sender, EventArgs e)
        {
            AllowDeactivate = false;
            TopMost = false;
            var dropDownItem = sender as ToolStripItem;
            // Drops empty tab-separated pieces and joins the rest with single spaces; for example
            // "John\t\tSmith\t" becomes "John Smith".
            string dateIndicatedText = string.Join(" ", _scrapedFact.Text.Split(new char[]{'\t'}).Where(b=> b.Length > 0));
            bool nameCancelled = false;
            // The branch is picked by the clicked item's display text, so a top-level name entry
            // reaches this branch only when its label equals GlobalStrings.Name.
            if (dropDownItem.Text == GlobalStrings.Name)
            {
                var pneDlg = new PersonNameInputDialog();
                var pneVM = new PersonNameInputViewModel(GlobalStrings.NameHasErrors, result => {
                    // Maps the view model's WinForms result onto the WPF dialog's nullable result:
                    // Cancel gives false, OK gives true, anything else gives null.
                    pneDlg.DialogResult = result == System.Windows.Forms.DialogResult.Cancel ? (System.Nullable<System.Boolean>)false: result == System.Windows.Forms.DialogResult.OK ? (System.Nullable<System.Boolean>)true : null;
                });
                pneDlg.DataContext = pneVM;
                pneVM.ParseName(dateIndicatedText);
                IPersonName persName = null;
                // The dialog is shown only when parsing failed. A clean parse is taken as it is,
                // and a cancelled dialog leaves persName null.
                if (pneVM.ParseError != null) {
                    pneDlg.ShowDialog();
                    if (pneVM.Result != System.Windows.Forms.DialogResult.Cancel) {
                        persName = pneVM.PersonName;
                        _nameFixes = pneVM.Fixes;
                    }
                    else
                    {
                        nameCancelled = true;
                    }
                }
                else
                {
                    persName = pneVM.PersonName;
                }
                if (persName != null)
                {
                    // Replaces the tagged entry with a fresh Name fact built from the parsed
                    // name's text.
                    var factData = new FactData(new FactTypeData(FactTypeID.Name), new Text(pneVM.PersonName.Text), null, null);
                    _facts[dropDownItem.Tag] = factData;
                }

            }
            else if (dropDownItem.Text == GlobalStrings.Date)
            {
                var dlg = new DateWithIconControl();
                dlg.Text = dateIndicatedText;
                // When the control reads no date from the text, the item's tag is cleared, which
                // makes the popup close with Cancel below.
                if (string.IsNullOrEmpty(dlg.Text))
                {
                    dropDownItem.Tag = null;
                }
                else
                {
                    _facts[dropDownItem.Tag].Date = dlg.Date;
                    // Each branch also sets the matching applicable flag, so the filled-in part is
                    // marked as used on the fact type.
                    _facts[dropDownItem.Tag].Type.Info = _facts[dropDownItem.Tag].Type.Info | FactTypeInfo.IsDateApplicable;
                }
            }
            else if (dropDownItem.Text == GlobalStrings.Place)
            {
                var place = new Place()
                {
                    Name = dateIndicatedText.DecodePlaceName()
                };
                _facts[dropDownItem.Tag].Place = place;
                _facts[dropDownItem.Tag].Type.Info = _facts[dropDownItem.Tag].Type.Info | FactTypeInfo.IsPlaceApplicable;
            }
            else if (dropDownItem.Text == GlobalStrings.FactTypeDesc)
            {
                _facts[dropDownItem.Tag].Text = new Text(dateIndicatedText);
                _facts[dropDownItem.Tag].Type.Info = _facts[dropDownItem.Tag].Type.Info | FactTypeInfo.IsTextApplicable;
            }
            // Check the menu item selected..
            if (dropDownItem.OwnerItem == contextMenuStrip1.Items[contextMenuStrip1.Items.Count - 1])
            {
                // Last item in the list..
                if (otherClickedEvent != null && dropDownItem.Tag != null)
                {
                    // Wraps the FactData in a new Fact and gives it the record's citation before
                    // handing it to subscribers.
                    var person = new TaldaTor.Shared.Data.Fact(null, _facts[dropDownItem.Tag]);
                    AttachCitation(person, ResultCitation);
                    otherClickedEvent(person);
                }
                // This path closes with OK even when no event was raised, and it leaves ResultFact
                // unchanged.
                AllowDeactivate = true;
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Visible = false;
                return;
            }
            if (dropDownItem.Tag != null && !nameCancelled)
            {
                // The form's Tag reports which menu entry was chosen, next to ResultFact.
                this.Tag = dropDownItem.Tag;
                _resultFact = _facts[dropDownItem.Tag];
                DialogResult = System.Windows.Forms.DialogResult.OK;
            }
            else
            {
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
            }
            Visible = false;
            AllowDeactivate = true;
        }

        private void tsbNote_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
            Visible = false;
        }
        /// <summary>
        /// Raised with a new fact carrying ResultCitation when a sub-item of the last menu entry is
        /// chosen.
        /// </summary>
        public delegate void otherClicked(IFact fact);
        public event otherClicked otherClickedEvent;

        /// <summary>
        /// Clicking outside the popup closes it with Cancel, except while item_Click is handling a
        /// choice.
        /// </summary>
        private void ScrapePopup_Deactivate(object sender, EventArgs e) {
            if (AllowDeactivate) {
                DialogResult = System.Windows.Forms.DialogResult.Cancel;
                Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a placeholder menu that the constructor clears, and a grip-less toolbar with one
        /// drop-down button that never overflows. The form has no border, is kept out of the
        /// taskbar and closes on Deactivate.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(ScrapePopup));
            contextMenuStrip1 = new ContextMenuStrip(components);
            nameToolStripMenuItem = new ToolStripMenuItem();
            nameToolStripMenuItem1 = new ToolStripMenuItem();
            birthToolStripMenuItem1 = new ToolStripMenuItem();
            deathToolStripMenuItem1 = new ToolStripMenuItem();
            toolStrip1 = new ToolStrip();
            toolStripDropDownButton1 = new ToolStripDropDownButton();
            contextMenuStrip1.SuspendLayout();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            //
            // contextMenuStrip1
            //
            resources.ApplyResources(contextMenuStrip1, "contextMenuStrip1");
            contextMenuStrip1.Items.AddRange(new ToolStripItem[] { nameToolStripMenuItem });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.ShowImageMargin = false;
            //
            // nameToolStripMenuItem
            //
            resources.ApplyResources(nameToolStripMenuItem, "nameToolStripMenuItem");
            nameToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { nameToolStripMenuItem1, birthToolStripMenuItem1, deathToolStripMenuItem1 });
            nameToolStripMenuItem.Name = "nameToolStripMenuItem";
            //
            // nameToolStripMenuItem1
            //
            resources.ApplyResources(nameToolStripMenuItem1, "nameToolStripMenuItem1");
            nameToolStripMenuItem1.Name = "nameToolStripMenuItem1";
            //
            // birthToolStripMenuItem1
            //
            resources.ApplyResources(birthToolStripMenuItem1, "birthToolStripMenuItem1");
            birthToolStripMenuItem1.Name = "birthToolStripMenuItem1";
            //
            // deathToolStripMenuItem1
            //
            resources.ApplyResources(deathToolStripMenuItem1, "deathToolStripMenuItem1");
            deathToolStripMenuItem1.Name = "deathToolStripMenuItem1";
            //
            // toolStrip1
            //
            resources.ApplyResources(toolStrip1, "toolStrip1");
            toolStrip1.CanOverflow = false;
            toolStrip1.Items.AddRange(new ToolStripItem[] { toolStripDropDownButton1 });
            toolStrip1.Name = "toolStrip1";
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            //
            // toolStripDropDownButton1
            //
            resources.ApplyResources(toolStripDropDownButton1, "toolStripDropDownButton1");
            toolStripDropDownButton1.DisplayStyle = ToolStripItemDisplayStyle.Text;
            toolStripDropDownButton1.Name = "toolStripDropDownButton1";
            toolStripDropDownButton1.Overflow = ToolStripItemOverflow.Never;
            //
            // ScrapePopup
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Inherit;
            ContextMenuStrip = contextMenuStrip1;
            ControlBox = false;
            Controls.Add(toolStrip1);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ScrapePopup";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            Deactivate += ScrapePopup_Deactivate;
            contextMenuStrip1.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
