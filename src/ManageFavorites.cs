/*
 * Lets the user edit the list of favourite sites: add one (optionally the current site), edit,
 * delete and reorder them. The list starts as the stored favourites; GetFavorites hands back the
 * edited list once the dialog closes with OK, and the caller stores it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FTM.Shared;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public class ManageFavorites : Form
    {
        private readonly List<FavoriteSite> _favorites;
        private readonly ListBox _list;
        private readonly Button _editButton;
        private readonly Button _deleteButton;
        private readonly Button _upButton;
        private readonly Button _downButton;
        private FavoriteSite _currentSite;

        public ManageFavorites()
        {
            _favorites = Properties.Settings.Default.GetPersonalFavoriteSites() ?? new List<FavoriteSite>();

            Text = GlobalStrings.WebSearchFavoriteSites;
            Size = new Size(480, 360);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            _list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
            _list.SelectedIndexChanged += (s, e) => UpdateButtons();
            _list.DoubleClick += (s, e) => EditSelected();

            var newButton = CreateButton(GlobalStrings.New, (s, e) => AddFavorite());
            _editButton = CreateButton("Edit...", (s, e) => EditSelected());
            _deleteButton = CreateButton(GlobalStrings.Delete, (s, e) => DeleteSelected());
            _upButton = CreateButton("Move up", (s, e) => MoveSelected(-1));
            _downButton = CreateButton("Move down", (s, e) => MoveSelected(1));
            var ok = CreateButton("OK", null);
            ok.DialogResult = DialogResult.OK;
            var cancel = CreateButton(GlobalStrings.Cancel, null);
            cancel.DialogResult = DialogResult.Cancel;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Right, FlowDirection = FlowDirection.TopDown, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { newButton, _editButton, _deleteButton, _upButton, _downButton, ok, cancel });

            Controls.Add(_list);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            FillList(0);
        }

        /// <summary>
        /// The site offered to the new-favourite dialog as the current one.
        /// </summary>
        public FavoriteSite CurrentSite
        {
            set { _currentSite = value; }
        }

        public List<FavoriteSite> GetFavorites()
        {
            return new List<FavoriteSite>(_favorites);
        }

        private static Button CreateButton(string text, EventHandler click)
        {
            var button = new Button { Text = text, Width = 100 };
            if (click != null)
                button.Click += click;
            return button;
        }

        private void FillList(int selected)
        {
            _list.BeginUpdate();
            _list.Items.Clear();
            foreach (var site in _favorites)
                _list.Items.Add(site.Name + " - " + site.URL);
            _list.EndUpdate();

            if (_favorites.Count > 0)
                _list.SelectedIndex = Math.Max(0, Math.Min(selected, _favorites.Count - 1));
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            int index = _list.SelectedIndex;
            _editButton.Enabled = _deleteButton.Enabled = index >= 0;
            _upButton.Enabled = index > 0;
            _downButton.Enabled = index >= 0 && index < _favorites.Count - 1;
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
                    FillList(_favorites.Count - 1);
                }
            }
        }

        private void EditSelected()
        {
            int index = _list.SelectedIndex;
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
                    _favorites[index] = dialog.GetFavorite();
                    FillList(index);
                }
            }
        }

        private void DeleteSelected()
        {
            int index = _list.SelectedIndex;
            if (index < 0)
                return;

            _favorites.RemoveAt(index);
            FillList(index);
        }

        private void MoveSelected(int offset)
        {
            int index = _list.SelectedIndex;
            int target = index + offset;
            if (index < 0 || target < 0 || target >= _favorites.Count)
                return;

            var site = _favorites[index];
            _favorites[index] = _favorites[target];
            _favorites[target] = site;
            FillList(target);
        }
    }
}
