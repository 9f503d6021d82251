/*
 * Lets the user edit the list of favourite sites: add one (optionally the current site), edit,
 * delete and reorder them. The list starts as the stored favourites; GetFavorites hands back the
 * edited list once the dialog closes with OK, and the caller stores it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using FTM.Shared;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class ManageFavorites : Form
    {
        /// <summary>
        /// Working copy of the favourites that every edit changes; FillList rebuilds the list box
        /// from it in order, so a list box index is always the same index here.
        /// </summary>
        private readonly List<FavoriteSite> _favorites;
        private FavoriteSite _currentSite;

        public ManageFavorites()
        {
            InitializeComponent();
            // A null result from the stored settings becomes an empty list, so the rest of the
            // dialog never has to check for null.
            _favorites = Properties.Settings.Default.GetPersonalFavoriteSites() ?? new List<FavoriteSite>();

            Text = GlobalStrings.WebSearchFavoriteSites;
            buttonNew.Text = GlobalStrings.New;
            buttonDelete.Text = GlobalStrings.Delete;
            buttonCancel.Text = GlobalStrings.Cancel;

            // Selects the first site when there is one; with none, no item is selected and
            // UpdateButtons disables every button but New, OK and Cancel.
            FillList(0);
        }

        /// <summary>
        /// The site offered to the new-favourite dialog as the current one.
        /// </summary>
        public FavoriteSite CurrentSite
        {
            // Write-only; it is passed to the dialog both when adding and when editing a site.
            set { _currentSite = value; }
        }

        public List<FavoriteSite> GetFavorites()
        {
            // Hands back a new list holding the same site objects, so changes the caller makes to
            // the list itself do not reach this dialog's copy.
            return new List<FavoriteSite>(_favorites);
        }

        private void listFavorites_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void listFavorites_DoubleClick(object sender, EventArgs e)
        {
            EditSelected();
        }

        private void buttonNew_Click(object sender, EventArgs e)
        {
            AddFavorite();
        }

        private void buttonEdit_Click(object sender, EventArgs e)
        {
            EditSelected();
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
            DeleteSelected();
        }

        private void buttonMoveUp_Click(object sender, EventArgs e)
        {
            MoveSelected(-1);
        }

        private void buttonMoveDown_Click(object sender, EventArgs e)
        {
            MoveSelected(1);
        }

        private void FillList(int selected)
        {
            listFavorites.BeginUpdate();
            listFavorites.Items.Clear();
            foreach (var site in _favorites)
                listFavorites.Items.Add(site.Name + " - " + site.URL);
            listFavorites.EndUpdate();

            // Clamps the requested selection into range: after deleting the last of three sites,
            // FillList(2) runs with two left and selects Math.Min(2, 1) = 1, the new last one.
            if (_favorites.Count > 0)
                listFavorites.SelectedIndex = Math.Max(0, Math.Min(selected, _favorites.Count - 1));
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            int index = listFavorites.SelectedIndex;
            buttonEdit.Enabled = buttonDelete.Enabled = index >= 0;
            buttonMoveUp.Enabled = index > 0;
            // With three sites and the last one selected (index 2), 2 < 2 is false, so Move down
            // is disabled; Move up is likewise disabled at index 0.
            buttonMoveDown.Enabled = index >= 0 && index < _favorites.Count - 1;
        }

        private void AddFavorite()
        {
            using (var dialog = new NewEditFavorite())
            {
                dialog.CurrentSite = _currentSite;
                dialog.ToggleEditMode(false);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _favorites.Add(dialog.GetFavorite());
                    // The new site is appended, so the last row is selected to show it.
                    FillList(_favorites.Count - 1);
                }
            }
        }

        private void EditSelected()
        {
            int index = listFavorites.SelectedIndex;
            if (index < 0)
                return;

            using (var dialog = new NewEditFavorite())
            {
                dialog.CurrentSite = _currentSite;
                dialog.ToggleEditMode(true);
                dialog.SetName(_favorites[index].Name);
                dialog.SetURL(_favorites[index].URL);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // Replaces the entry at the same index, so the edited site keeps its position
                    // in the order.
                    _favorites[index] = dialog.GetFavorite();
                    FillList(index);
                }
            }
        }

        private void DeleteSelected()
        {
            int index = listFavorites.SelectedIndex;
            if (index < 0)
                return;

            _favorites.RemoveAt(index);
            // Asking for the deleted index selects the site that moved into its slot, or the new
            // last site if the deleted one was last.
            FillList(index);
        }

        private void MoveSelected(int offset)
        {
            int index = listFavorites.SelectedIndex;
            int target = index + offset;
            // Ignores the move when nothing is selected or the move would pass either end: index 0
            // with offset -1 gives target -1 and returns.
            if (index < 0 || target < 0 || target >= _favorites.Count)
                return;

            var site = _favorites[index];
            _favorites[index] = _favorites[target];
            _favorites[target] = site;
            // Selecting the target keeps the moved site selected, so repeated clicks keep moving
            // the same site.
            FillList(target);
        }
    }
}
