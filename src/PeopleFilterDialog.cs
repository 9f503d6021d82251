/*
 * Lets the user choose which people of a file take part in a merge. The people come from the
 * sorted list task given through SetPersonListTask (or, without one, from the file's people in
 * FilterList); the ones in FilterList start checked. On OK FilterList holds the IDs of the checked
 * people, in list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using FTM.Shared;
using FTM.UI.Common.PeopleCollection.Views;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class PeopleFilterDialog : Form
    {
        private Func<Task<IEnumerable>> _loadPeople;

        public PeopleFilterDialog()
        {
            InitializeComponent();
            buttonCancel.Text = GlobalStrings.Cancel;
        }

        /// <summary>
        /// The file whose people are listed.
        /// </summary>
        public IDataService DataManager { get; set; }

        /// <summary>
        /// IDs of the people taking part; null or empty when none are chosen.
        /// </summary>
        public IList<int> FilterList { get; set; }

        /// <summary>
        /// The saved-list entry that describes the current filter.
        /// </summary>
        public PeopleCollectionListView.ChangedFilterItem ViewModel { get; set; }

        /// <summary>
        /// The first task gives the people for the filter view, the second the complete sorted
        /// list; the dialog lists the complete one.
        /// </summary>
        public void SetPersonListTask<T>(Task<T> filterListTask, Task<T> completeListTask) where T : IEnumerable
        {
            var task = completeListTask ?? filterListTask;
            _loadPeople = task == null ? (Func<Task<IEnumerable>>)null : async () => await task;
        }

        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);

            IEnumerable<IPerson> people;
            if (_loadPeople != null)
            {
                people = (await _loadPeople()).OfType<IPerson>();
            }
            else
            {
                people = (FilterList ?? new List<int>()).Select(id => DataManager?.People.Get(id)).Where(p => p != null);
            }

            var chosen = new HashSet<int>(FilterList ?? new List<int>());
            checkedListBoxPeople.BeginUpdate();
            checkedListBoxPeople.Items.Clear();
            foreach (var person in people)
            {
                var item = new PersonItem((int)person.ID, person.ToString());
                checkedListBoxPeople.Items.Add(item, chosen.Contains(item.ID));
            }
            checkedListBoxPeople.EndUpdate();
        }

        private void buttonSelectAll_Click(object sender, EventArgs e)
        {
            SetAllChecked(true);
        }

        private void buttonClearAll_Click(object sender, EventArgs e)
        {
            SetAllChecked(false);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            FilterList = checkedListBoxPeople.CheckedItems.Cast<PersonItem>().Select(p => p.ID).ToList();
            DialogResult = DialogResult.OK;
        }

        private void SetAllChecked(bool check)
        {
            for (int i = 0; i < checkedListBoxPeople.Items.Count; i++)
                checkedListBoxPeople.SetItemChecked(i, check);
        }

        private sealed class PersonItem
        {
            public PersonItem(int id, string name)
            {
                ID = id;
                Name = name;
            }

            public int ID { get; }
            public string Name { get; }
            public override string ToString() => Name;
        }
    }
}
