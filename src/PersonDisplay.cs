/*
 * Draws a bordered, top-docked panel of one-per-line labels. It shows either a person's facts in
 * date order or a family summary of a new or existing family: a header, then father, mother and
 * children. When built as selectable, a click on the panel or on any label highlights it and
 * raises ControlClicked with the panel, and the listener decides what the selection means. Person
 * is set only by the fact constructor, and Relationship only by the family constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Data;
using Sync.ATM.Event;
using System.Drawing;

namespace FTM.Research
{
    /// <summary>
    /// Panel shown for one person or one family in the merge view.
    /// </summary>
    internal class PersonDisplay : FlowLayoutPanel
    {
        bool _selectable;
        bool _selected;
        IPerson _person;
        IRelationship _relationship = null;

        public delegate void OnControlClicked(PersonDisplay display);
        public event OnControlClicked ControlClicked;

        /// <summary>
        /// Shared layout for both constructors. The panel grows but never shrinks below 40 pixels,
        /// and the 10-pixel bottom margin separates stacked displays.
        /// </summary>
        private void Initialize()
        {
            this.Dock = DockStyle.Top;
            this.Size = new Size(200, 40);
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
            this.MinimumSize = new System.Drawing.Size(0, 40);
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Margin = new Padding(0, 0, 0, 10);
        }

        /// <summary>
        /// Labels do not pass their clicks to the parent, so each label gets the click handler as
        /// well when selectable.
        /// </summary>
        public PersonDisplay(IPerson person, bool selectable)
        {
            Initialize();
            _person = person;
            _selectable = selectable;
            if (selectable)
            {
                this.Click += new EventHandler(flowLayoutPanel1_Click);
            }
            IList<IFact> facts;
            // The exact Person type shows all facts, and any other IPerson, subclasses included,
            // shows only preferred facts. The sort that follows casts to List<IFact>, so GetAll
            // and GetPreferred must return that concrete type or the cast throws.
            if (person.GetType().Equals(typeof(TaldaTor.Shared.Data.Person)))
                facts = person.Facts.GetAll();
            else facts = person.Facts.GetPreferred();
            ((List<IFact>)facts).Sort(new ChronologicalFactComparer());
            foreach (var fact in facts)
            {
                // Media references are skipped, so they never become a label.
                if (fact.Type.ID != FactTypeID.MediaReference)
                {
                    Label infoLabel = new Label();
                    infoLabel.Text = fact.Type.Label + ": " + fact.ToString();
                    infoLabel.AutoSize = true;
                    infoLabel.AutoEllipsis = true;
                    // Turning off mnemonics keeps an ampersand in fact text from being read as an
                    // accelerator key.
                    infoLabel.UseMnemonic = false;
                    infoLabel.Padding = new Padding(1);
                    // Name facts, matched by the type's string form, are drawn in bold.
                    if ((fact.Type.ToString()) == "Name")
                    {
                        infoLabel.Font = new Font(infoLabel.Font, FontStyle.Bold);
                    }
                    if (selectable)
                        infoLabel.Click += new EventHandler(flowLayoutPanel1_Click);
                    this.Controls.Add(infoLabel);
                    // A flow break after every label puts each fact on its own line.
                    SetFlowBreak(infoLabel, true);
                }
            }
        }

        /// <summary>
        /// Starts from "no father", "no mother" and "no children" texts and replaces each one it
        /// can fill.
        /// </summary>
        public PersonDisplay(IPerson ftmFocusPerson, Sex focusPersonSex, IRelationship relationship, string mergePersonRole, bool selectable)
        {
            Initialize();
            _relationship = relationship;
            _selectable = selectable;
            string father = string.Format(FTM.Shared.GlobalStrings.FatherLabel, FTM.Shared.GlobalStrings.NoFatherLabel);
            string mother = string.Format(FTM.Shared.GlobalStrings.MotherLabel, FTM.Shared.GlobalStrings.NoMotherLabel);
            string children = string.Format(FTM.Shared.GlobalStrings.ChildrenLabel, FTM.Shared.GlobalStrings.NoChildrenLabel);
            if (relationship != null)
            {
                // An exact Relationship is headed as a new family. In it, an unnamed Primary takes
                // the focus person's name only when the focus person is male, and an unnamed
                // Secondary takes it only when female. Otherwise the slot keeps its placeholder.
                if (relationship.GetType().Equals(typeof(TaldaTor.Shared.Data.Relationship)))
                {
                    this.AddNewLabel(FTM.Shared.GlobalStrings.NewFamilyLabel, true);
                    if (relationship.Primary != null)
                    {
                        if (string.IsNullOrEmpty(relationship.Primary.Name.Text))
                        {
                            // Case when primary is unnamed, focus person is male
                            if (focusPersonSex == Sex.Male)
                                father = string.Format(FTM.Shared.GlobalStrings.FatherLabel, ftmFocusPerson.Name.ToString());
                        }
                        else
                        {
                            // Case when primary is known
                            father = string.Format(FTM.Shared.GlobalStrings.FatherLabel, relationship.Primary.Name.ToString());
                        }
                    }
                    if (relationship.Secondary != null)
                    {
                        if (string.IsNullOrEmpty(relationship.Secondary.Name.Text))
                        {
                            // Case when secondary is unnamed, focus person is female
                            if (focusPersonSex == Sex.Female)
                                mother = string.Format(FTM.Shared.GlobalStrings.MotherLabel, ftmFocusPerson.Name.ToString());
                        }
                        else
                        {
                            // Case when secondary is known
                            mother = string.Format(FTM.Shared.GlobalStrings.MotherLabel, relationship.Secondary.Name.ToString());
                        }
                    }
                }
                else
                {
                    // Any other relationship type is headed as an existing family, and each
                    // partner present is named even if the name is empty.
                    this.AddNewLabel(FTM.Shared.GlobalStrings.ExistingFamilyLabel, true);
                    if (relationship.Primary != null)
                        father = string.Format(FTM.Shared.GlobalStrings.FatherLabel, relationship.Primary.Name.ToString());
                    if (relationship.Secondary != null)
                        mother = string.Format(FTM.Shared.GlobalStrings.MotherLabel, relationship.Secondary.Name.ToString());
                }

                StringBuilder sbChildren = new StringBuilder();
                // Children without a Person are skipped. Names are joined with ", " and the
                // trailing separator is trimmed, so "Ann, Bob, " becomes "Ann, Bob".
                foreach (var child in relationship.GetChildren(true))
                {
                    if (child.Person != null)
                    {
                        sbChildren.AppendFormat("{0}, ", child.Person.Name.ToString());
                    }
                }
                if (sbChildren.Length > 0)
                    children = string.Format(FTM.Shared.GlobalStrings.ChildrenLabel, sbChildren.ToString().TrimEnd(new char[] { ',', ' ' }));
            }
            else
            {
                // With no relationship the role code picks the slot. With "F" or "M" the focus
                // person is the child. With "E" or "C" the focus person is father if male and
                // mother otherwise. A null role throws here, and any other code leaves all
                // placeholders.
                this.AddNewLabel(FTM.Shared.GlobalStrings.NewFamilyLabel, true);
                if (mergePersonRole.Equals("F") || mergePersonRole.Equals("M"))
                {
                    children = string.Format(FTM.Shared.GlobalStrings.ChildrenLabel, ftmFocusPerson);
                }
                else if (mergePersonRole.Equals("E"))
                {
                    if (focusPersonSex == Sex.Male)
                    {
                        father = string.Format(FTM.Shared.GlobalStrings.FatherLabel, ftmFocusPerson);
                    }
                    else
                    {
                        mother = string.Format(FTM.Shared.GlobalStrings.MotherLabel, ftmFocusPerson);
                    }
                }
                else if (mergePersonRole.Equals("C"))
                {
                    if (focusPersonSex == Sex.Male)
                    {
                        father = string.Format(FTM.Shared.GlobalStrings.FatherLabel, ftmFocusPerson);
                    }
                    else
                    {
                        mother = string.Format(FTM.Shared.GlobalStrings.MotherLabel, ftmFocusPerson);
                    }
                }
            }
            this.AddNewLabel(father, false);
            this.AddNewLabel(mother, false);
            this.AddNewLabel(children, false);
            // Wiring runs after all labels are added, so every child label gets the click handler.
            if (selectable)
            {
                this.Click += new EventHandler(flowLayoutPanel1_Click);
                // if we have child controls, set their click too.
                foreach (var t in this.Controls)
                {
                    ((Control)t).Click += new EventHandler(flowLayoutPanel1_Click);
                }
            }
        }

        private Label AddNewLabel(string text, bool bold)
        {
            Label infoLabel = new Label();
            if (bold)
                infoLabel.Font = new Font(infoLabel.Font, FontStyle.Bold);
            infoLabel.AutoSize = true;
            infoLabel.AutoEllipsis = true;
            infoLabel.UseMnemonic = false;
            infoLabel.Padding = new Padding(1);
            infoLabel.Text = text;
            this.Controls.Add(infoLabel);
            SetFlowBreak(infoLabel, true);
            return infoLabel;
        }

        /// <summary>
        /// Write-only. It gates the click handler, but handlers are attached only if the
        /// constructor received true, so setting it later does not make an unwired display
        /// clickable.
        /// </summary>
        public bool Selectable
        {
            set { _selectable = value; }
        }

        /// <summary>
        /// Selection swaps the panel to the system highlight colours, and clearing it restores the
        /// control colours.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                if (value)
                {
                    this.BackColor = System.Drawing.SystemColors.Highlight;
                    this.ForeColor = System.Drawing.SystemColors.HighlightText;
                }
                else
                {
                    this.BackColor = System.Drawing.SystemColors.Control;
                    this.ForeColor = System.Drawing.SystemColors.ControlText;
                }
            }
        }

        /// <summary>
        /// Null for displays built from a relationship.
        /// </summary>
        public IPerson Person { get { return _person; } }

        public IRelationship Relationship
        {
            get { return _relationship; }
            set {_relationship = value;}
        }

        /// <summary>
        /// A click only ever sets Selected to true, so any deselecting of other displays is left to
        /// the ControlClicked listener.
        /// </summary>
        private void flowLayoutPanel1_Click(object sender, EventArgs e)
        {
            if ((_selectable))
            {
                this.Selected = true;
                if (ControlClicked != null)
                    ControlClicked(this);
            }
        }
    }
}
