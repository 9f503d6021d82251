/*
 * Lets the user decide what to do with one person from an outside tree. That person is shown on
 * the right, and panel1 lists either the user's people (Ignore or Merge) or the focus person's
 * families (New), depending on the radio button checked in mergeOptions. The owner sets
 * AvailablePeople, AvailableRelationships and any preselected IDs or person before a choice is
 * made. Each option change rebuilds or reuses panel1 and selects one entry by calling the click
 * handler directly; that handler records the choice and raises MergeOptionChangedEvent, and the
 * owner reads the result back through the properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using FTM.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;


namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class SelectMergePerson : UserControl
    {
        private string _role;
        private IPerson _ftmFocusPerson;
        private Sex _focusPersonSex;
        /// <summary>
        /// Displays built for people are kept here by person ID for the control's lifetime, so
        /// refilling panel1 after New cleared it re-adds the same instances instead of creating new
        /// ones.
        /// </summary>
        private readonly Dictionary<PersonID, PersonDisplay> _personDisplayCache = new Dictionary<PersonID, PersonDisplay>();

        private RelationshipID _ftmRelationshipID;
        /// <summary>
        /// ID of a newly created relationship, held as an int and matched only against
        /// relationships whose type is exactly Relationship; 0 is stored here whenever another kind
        /// of relationship is clicked.
        /// </summary>
        private int _newRelationshipID;
        private List<IRelationship> _availableRelationships;

        private IPerson _selectedFtmPerson;
        private List<IPerson> _availablePeople;

        /// <summary>
        /// The option panel1 was last built for; displayPeople reads it before it is updated, to
        /// decide whether panel1 can be reused.
        /// </summary>
        private MergePersonOption _currentMergeOption = MergePersonOption.None;

        public delegate void MergeOptionChanged();
        public event MergeOptionChanged MergeOptionChangedEvent;

        /// <summary>
        /// The designer starts mergeOptions at None, so panel1 stays empty until a radio button is
        /// checked; the role's kinship is passed on to fill in the New and Merge button labels.
        /// </summary>
        public SelectMergePerson(IPerson ftmFocusPerson, Sex focusPersonSex, IPerson mergePerson, string mergePersonRole)
        {
            InitializeComponent();
            _focusPersonSex = focusPersonSex;
            _ftmFocusPerson = ftmFocusPerson;
            _role = mergePersonRole;
            panelMergePerson.Controls.Clear();
            var pd = new PersonDisplay(mergePerson, false);
            pd.Dock = DockStyle.Top;
            panelMergePerson.Controls.Add(pd);
            mergeOptions.Relationship = _role.ToKinship();
            mergeOptions.RadioButtonChangedEvent += mergeOptions_RadioButtonChangedEvent;
        }

        /// <summary>
        /// Lists the focus person's families and selects exactly one: a match on a valid
        /// FTMRelationshipID wins, then a match on NewRelationshipID, else Controls[0].
        /// AvailableRelationships must be set before this runs. For example, with no IDs preset and
        /// relationships A, B, C, the loop adds C first, so Controls[0] is C and C is selected.
        /// </summary>
        private void displayRelationships()
        {
            panel1.SuspendLayout();
            PersonDisplay selectedRelationshipPD = null;
            PersonDisplay newRelationshipPD = null;
            // Top-docked controls added later are laid out above earlier ones, so walking
            // backwards leaves the list's first entry at the top.
            for (int index = _availableRelationships.Count - 1; index >= 0; index--) 
            {
                var relationship = _availableRelationships[index];
                var pd = new PersonDisplay(_ftmFocusPerson, _focusPersonSex, relationship, _role, true);
                pd.Dock = DockStyle.Top;
                pd.ControlClicked += ftmPersonDisplay_ControlClicked;
                panel1.Controls.Add(pd);

                if (_ftmRelationshipID.IsValid && relationship.ID == _ftmRelationshipID)
                {
                    pd.Selected = true;
                    selectedRelationshipPD = pd;
                }
                else if (_newRelationshipID == (int)relationship.ID &&  relationship.GetType().Equals(typeof(Relationship)))
                {
                    pd.Selected = true;
                    newRelationshipPD = pd;
                    pd.Focus();
                }
            }

            PersonDisplay displaysToScrollTo = null;
            if (selectedRelationshipPD != null)
            {
                displaysToScrollTo = selectedRelationshipPD;
            }
            else if (newRelationshipPD != null)
            {
                displaysToScrollTo = newRelationshipPD;
            }

            if (displaysToScrollTo == null && panel1.Controls.Count > 0)
            {
                displaysToScrollTo = panel1.Controls[0] as PersonDisplay;
                displaysToScrollTo.Selected = true;
            }

            if (displaysToScrollTo != null)
            {
                // Calling the handler directly records the choice, unselects the other displays
                // and raises MergeOptionChangedEvent, just as a real click would.
                ftmPersonDisplay_ControlClicked(displaysToScrollTo);
            }

            panel1.ResumeLayout();
            panel1.ScrollControlIntoView(displaysToScrollTo);
        }

        /// <summary>
        /// If panel1 was last built for Ignore or Merge, its displays are kept and only their
        /// selectable state changes; otherwise it is emptied and refilled from the cache. Under
        /// Ignore nothing is selectable or selected and no click is simulated. Under Merge,
        /// FTMPerson's display is selected, else the first one. For example, switching from Merge
        /// to Ignore and back keeps FTMPerson, so the same person is selected again.
        /// </summary>
        private void displayPeople()
        {
            panel1.SuspendLayout();
            if (_currentMergeOption != MergePersonOption.Ignore && _currentMergeOption != MergePersonOption.Merge)
            {
                clearPanel();
            }
            PersonDisplay selectedPersonPD = null;

            if (panel1.Controls.Count > 0)
            {
                foreach (PersonDisplay pd in panel1.Controls)
                {
                    if (mergeOptions.SelectedOption == MergePersonOption.Ignore)
                    {
                        pd.Selectable = false;
                        pd.Selected = false;
                    }
                    else
                    {
                        if (_selectedFtmPerson != null && _selectedFtmPerson.ID == pd.Person.ID)
                        {
                            pd.Selected = true;
                            selectedPersonPD = pd;
                            pd.Focus();
                        }

                        pd.Selectable = true;
                        // Removing before adding keeps exactly one handler on a display that is
                        // shown again, so one click never runs the handler twice.
                        pd.ControlClicked -= ftmPersonDisplay_ControlClicked;
                        pd.ControlClicked += ftmPersonDisplay_ControlClicked;
                    }
                }
            }
            else
            {
                for (int index = _availablePeople.Count - 1; index >= 0; index--)
                {
                    var person = this._availablePeople[index];
                    PersonDisplay pd = null;
                    if (_personDisplayCache.ContainsKey(person.ID))
                    {
                        pd = _personDisplayCache[person.ID];
                    }
                    else
                    {
                        pd = new PersonDisplay(person, true);
                        _personDisplayCache.Add(person.ID, pd);
                    }
                    pd.Dock = DockStyle.Top;


                    if (mergeOptions.SelectedOption == MergePersonOption.Ignore)
                    {
                        pd.Selectable = false;
                        pd.Selected = false;
                    }
                    else
                    {
                        if (_selectedFtmPerson != null && _selectedFtmPerson.ID == person.ID)
                        {
                            pd.Selected = true;
                            selectedPersonPD = pd;
                            pd.Focus();
                        }
                        pd.Selectable = true;
                        pd.ControlClicked -= ftmPersonDisplay_ControlClicked;
                        pd.ControlClicked += ftmPersonDisplay_ControlClicked;
                    }

                    panel1.Controls.Add(pd);
                }
            }
            panel1.ResumeLayout();

            if (mergeOptions.SelectedOption != MergePersonOption.Ignore)
            {
                if (selectedPersonPD == null && panel1.Controls.Count > 0)
                {
                    selectedPersonPD = panel1.Controls[0] as PersonDisplay;
                    selectedPersonPD.Selected = true;
                }
                if (selectedPersonPD != null)
                {
                    ftmPersonDisplay_ControlClicked(selectedPersonPD);
                }
            }

            panel1.PerformLayout();
            panel1.ScrollControlIntoView(selectedPersonPD);
        }

        /// <summary>
        /// Setting this checks the matching radio button, which runs
        /// mergeOptions_RadioButtonChangedEvent and rebuilds panel1; setting None unchecks the
        /// buttons and reads back None, without a rebuild.
        /// </summary>
        public MergePersonOption MergeOption
        {
            get { return mergeOptions.SelectedOption; }
            set { mergeOptions.SelectedOption = value; }
        }

        public RelationshipID FTMRelationshipID
        {
            get { return _ftmRelationshipID; }
            set { _ftmRelationshipID = value; }
        }

        public int NewRelationshipID
        {
            get { return _newRelationshipID; }
            set { _newRelationshipID = value; }
        }
        public List<IRelationship> AvailableRelationships
        {
            set { _availableRelationships = value; }
        }

        public IPerson FTMPerson
        {
            get { return _selectedFtmPerson; }
            set { _selectedFtmPerson = value; }
        }

        /// <summary>
        /// Must be set before Ignore or Merge is chosen, because displayPeople reads the list; an
        /// empty list hides the Merge button.
        /// </summary>
        public List<IPerson> AvailablePeople
        {
            set
            {
                _availablePeople = value;
                if (_availablePeople.Count > 0)
                {
                    mergeOptions.MergeOptionVisible = true;
                }
                else
                {
                    mergeOptions.MergeOptionVisible = false;
                }
            }
        }
        /// <summary>
        /// Under New, a Relationship instance sets NewRelationshipID and zeroes FTMRelationshipID,
        /// and any other relationship does the reverse. Under Merge, the display's person becomes
        /// FTMPerson, and other options record nothing. Every other display is then unselected, so
        /// at most the clicked one stays selected.
        /// </summary>
        private void ftmPersonDisplay_ControlClicked(PersonDisplay display)
        {
            switch (mergeOptions.SelectedOption)
            {
                case MergePersonOption.New:
                    if (display.Relationship is Relationship)
                    {
                        _ftmRelationshipID = (RelationshipID)0;
                        _newRelationshipID = (int)display.Relationship.ID;
                    }
                    else
                    {
                        _newRelationshipID = 0;
                        _ftmRelationshipID = display.Relationship.ID;
                    }
                    break;

                case MergePersonOption.Merge:
                    _selectedFtmPerson = display.Person;
                    break;

                default:
                    break;
            }

            foreach (var control in panel1.Controls)
            {
                var pd = control as PersonDisplay;
                if (pd != null && pd != display)
                {
                    pd.Selected = false;
                }
            }

            if (MergeOptionChangedEvent != null)
            {
                MergeOptionChangedEvent();
            }
        }

        private void clearPanel()
        {
            var removed = new List<Control>();
            foreach (Control c in panel1.Controls)
            {
                removed.Add(c);
            }
            panel1.Controls.Clear();
            foreach (var c in removed)
            {
                var pd = c as PersonDisplay;
                if (pd == null || !_personDisplayCache.ContainsValue(pd))
                {
                    c.Dispose();
                }
            }
        }

        private void mergeOptions_RadioButtonChangedEvent(object sender, EventArgs e)
        {
            switch (mergeOptions.SelectedOption)
            {
                case MergePersonOption.Ignore:
                case MergePersonOption.Merge:
                    label9.Text = GlobalStrings.PersonFromMyTree;
                    displayPeople();
                    break;

                case MergePersonOption.New:
                    clearPanel();
                    label9.Text = GlobalStrings.FamilyToAddPersonTo;
                    displayRelationships();
                    break;
                default:
                    break;
            }
            // Only Ignore raises the event here, because no click is simulated under Ignore, while
            // Merge and New raise it through the click handler whenever any display exists.
            if (MergeOptionChangedEvent != null && mergeOptions.SelectedOption == MergePersonOption.Ignore)
            {
                MergeOptionChangedEvent();
            }

            // Stored last so that displayPeople, called above, still sees the previous option.
            _currentMergeOption = mergeOptions.SelectedOption;
        }
    }
}
