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
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using FTM.Shared;
using FTM.UI.Common.PeopleCollection.Views;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public class PeopleFilterDialog : Form
    {
        private readonly CheckedListBox _people;
        private Func<Task<IEnumerable>> _loadPeople;

        public PeopleFilterDialog()
        {
            Text = "Choose People to Merge";
            Size = new Size(420, 520);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            _people = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };

            var selectAll = new Button { Text = "Select all", AutoSize = true };
            selectAll.Click += (s, e) => SetAllChecked(true);
            var clearAll = new Button { Text = "Clear all", AutoSize = true };
            clearAll.Click += (s, e) => SetAllChecked(false);
            var ok = new Button { Text = "OK", AutoSize = true };
            ok.Click += (s, e) =>
            {
                FilterList = _people.CheckedItems.Cast<PersonItem>().Select(p => p.ID).ToList();
                DialogResult = DialogResult.OK;
            };
            var cancel = new Button { Text = GlobalStrings.Cancel, AutoSize = true, DialogResult = DialogResult.Cancel };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok, clearAll, selectAll });

            Controls.Add(_people);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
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
            _people.BeginUpdate();
            _people.Items.Clear();
            foreach (var person in people)
            {
                var item = new PersonItem((int)person.ID, person.ToString());
                _people.Items.Add(item, chosen.Contains(item.ID));
            }
            _people.EndUpdate();
        }

        private void SetAllChecked(bool check)
        {
            for (int i = 0; i < _people.Items.Count; i++)
                _people.SetItemChecked(i, check);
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
