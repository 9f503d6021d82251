/*
 * Shows a grouped, owner-drawn list of search providers and the user's favourite sites, and
 * reports the picked entry to its presenter. UpdateProviders merges the presenter's provider array
 * into the list, rebuilds the favourites group from the stored settings, and falls back to the
 * saved provider ID when nothing ends up selected. Selection changes call the presenter. The
 * _provider field remembers the choice across refreshes, either as a provider ID string or as a
 * favourite URL. The New and Manage buttons edit the stored favourites list and then rebuild that
 * group.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Practices.CompositeUI.SmartParts;
using System.ComponentModel;
using FTM.UI.Common;
using WebServiceProxies.SearchService;
using FTM.Shared;
using FTM.Research.BusinessEntities;
using Microsoft.Practices.ObjectBuilder;
using FTM.Connectivity;
using System.Linq;
using Microsoft.Practices.CompositeUI.Utility;
using System.Collections.Generic;
using FTM.Shared.Controls;

namespace FTM.Research
{
    [ToolboxItem(false)]
    [SmartPart]
	public class SearchLocationsView : UserControl, ISearchLocationsView
	{
        /// <summary>
        /// Key of the last selected entry: a SearchProvider ID as text, or a favourite's URL. The
        /// refresh methods compare against it to restore the selection after rebuilding items.
        /// </summary>
        private string _provider;
        private SearchLocationsViewPresenter _presenter = null;

        private System.ComponentModel.IContainer components;
        private CaptionPanel captionPanel1;
        private ThemedListView listView1;
        private Button buttonManage;
        private ColumnHeader colName;
        private Button buttonNew;

		public SearchLocationsView()
		{
			InitializeComponent();
            // Group keys are provider type names, so UpdateProvidersListView can find a group from
            // provider.Type.ToString(). Favourites use the Personal key instead.
            listView1.Groups.Add(BusinessEntities.SearchProvider.ProviderType.TaldaTor.ToString(), GlobalStrings.WebSearchSOLMEROSites);
            listView1.Groups.Add(BusinessEntities.SearchProvider.ProviderType.Other.ToString(), GlobalStrings.WebSearchOtherSites);
            listView1.Groups.Add(GlobalStrings.Personal, GlobalStrings.WebSearchFavoriteSites); 
            this.captionPanel1.BackColor = Shared.Settings.Default.ControlColor;
            this.SetDisplayColors();
 		}


        /// <summary>
        /// Only an appearance change reapplies the colours; other setting changes are ignored here.
        /// </summary>
        void ISearchLocationsView.PreferencesChanged(FTM.UI.Common.ProgramSettingsInfoChanged.SettingsChanged info)
        {
            if ((info & FTM.UI.Common.ProgramSettingsInfoChanged.SettingsChanged.AppearanceChanged) != 0)
                this.SetDisplayColors();
        }

        private void SetDisplayColors()
        {
            this.BackColor = Shared.Settings.Default.ControlLightColor;
            this.captionPanel1.BackColor = Shared.Settings.Default.ControlColor;
            this.captionPanel1.BorderColor = Shared.Settings.Default.GrayTextColor;
            this.captionPanel1.CaptionGradientBegin = Shared.Settings.Default.ControlDarkColor;
            this.captionPanel1.CaptionGradientEnd = Shared.Settings.Default.ControlDarkDarkColor;
            this.captionPanel1.CaptionForeColor = Shared.Settings.Default.GrayTextColorDark;
        }

        /// <summary>
        /// ObjectBuilder creates a new presenter for this view at injection, and the setter links
        /// it back so the presenter can call the view. The view disposes it in Dispose.
        /// </summary>
        [CreateNew]
        public SearchLocationsViewPresenter Presenter
        {
            set
            {
                this._presenter = value;
                this._presenter.View = this;
            }
        }

        public FTM.Connectivity.ConnectionState ConnectionState
        {
            set 
            {
                // Any state other than Connected disables the whole panel, buttons included.
                this.Enabled = value == FTM.Connectivity.ConnectionState.Connected;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Sizes the only column to the client width less the scroll bar and a 4-pixel margin,
            // so text fills the row without horizontal scrolling. For example, a 200-pixel client
            // and a 17-pixel scroll bar give a column 179 wide.
            colName.Width = ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 4;
            base.OnSizeChanged(e);
        }

        public void UpdateProviders(SearchProvider[] providers)
        {
            // Records the current selection before the list is rebuilt so it can be restored.
            // Favourite items carry their URL string as Tag, provider items a SearchProvider.
            if (listView1.SelectedItems.Count != 0)
            {
                BusinessEntities.SearchProvider cur = listView1.SelectedItems[0].Tag as BusinessEntities.SearchProvider;
                if (cur != null) 
                    _provider = cur.ID.ToString();
                else
                    _provider = (string)listView1.SelectedItems[0].Tag;
            }

            UpdateProvidersListView(providers);
            UpdateFavorites();
            // Runs only when neither refresh restored a selection, for instance on first load.
            if (listView1.SelectedItems.Count <= 0)
            {
                // providers must hold at least one entry here, as Max and Min throw on an empty
                // sequence. A saved ID outside the range of known IDs is reset to 1.
                int max = providers.Max(p => p.ID), min = providers.Min(p => p.ID);
                if (Settings.Default.SelectedWebSearchProviderID < min || Settings.Default.SelectedWebSearchProviderID > max)
                    Settings.Default.SelectedWebSearchProviderID = 1;
                // The position found in providers is reused as a list item position. A saved ID
                // with no match leaves it at 0, the first item.
                int index = 0;
                for (int i = 0; i < providers.Length; i++)
                {
                    if (providers[i].ID == Settings.Default.SelectedWebSearchProviderID)
                    {
                        index = i;
                        break;
                    }
                }

                if(index < 0 || index >= listView1.Items.Count)
                    index = 0;
                listView1.Items[index].Selected = true;
                listView1.FocusedItem = listView1.Items[index];
            }
        }

        /// <summary>
        /// Updates the list in place rather than clearing it: items whose provider is gone are
        /// removed and new ones appended, so unchanged items keep their place. The set difference
        /// relies on SearchProvider's equality. Providers that are null or have an empty label are
        /// never shown.
        /// </summary>
        private void UpdateProvidersListView(SearchProvider[] providers)
        {
            List<SearchProvider> displayedProviders = listView1.Items.Cast<ListViewItem>().Select(x => x.Tag).OfType<SearchProvider>().ToList();
            List<SearchProvider> updatedProviders = providers.Where(x => x != null && x.Label != "").ToList();

            foreach (SearchProvider provider in displayedProviders.Except(updatedProviders).ToList())
                listView1.Items.Remove(listView1.Items.Cast<ListViewItem>().First(x => provider.Equals(x.Tag)));

            List<SearchProvider> addedProviders = updatedProviders.Except(displayedProviders).ToList();
            listView1.Items.AddRange(addedProviders.Select(provider => new ListViewItem() { Tag = provider, Text = provider.Label, Group = listView1.Groups[provider.Type.ToString()] }).ToArray());

            // Reselects and focuses the item whose provider ID matches _provider. Favourites carry
            // no SearchProvider tag, so they are matched in UpdateFavorites instead.
            ListViewItem item = listView1.Items.Cast<ListViewItem>().FirstOrDefault(x => (x.Tag as SearchProvider)?.ID.ToString() == _provider);
            if (item != null)
            {
                if (!item.Selected)
                    item.Selected = true;
                if (listView1.FocusedItem != item)
                    listView1.FocusedItem = item;
            }
        }

		/// <summary>
		/// Rebuilds the favourites group from the stored settings each time. Every stored entry is
		/// a string turned into a FavoriteSite by FavoriteSiteConverter. Entries with an empty name
		/// or URL are skipped, and the one whose URL equals _provider is selected again.
		/// </summary>
		public void UpdateFavorites()
		{
            // Clears the existing favourites before re-adding them from settings.
            while (listView1.Groups[GlobalStrings.Personal].Items.Count > 0)
                listView1.Groups[GlobalStrings.Personal].Items[0].Remove();

            ArrayList favoriteSites = Properties.Settings.Default.PersonalFavoriteSites;
            // The stored list is sorted only when SortFavorites is on. An unset setting yields no
            // favourites at all.
            if (favoriteSites != null && Properties.Settings.Default.SortFavorites)
                favoriteSites.Sort();

            if (favoriteSites != null)
            {
                FavoriteSiteConverter s = new FavoriteSiteConverter();
                foreach (object o in favoriteSites)
                {
                    FavoriteSite f = (FavoriteSite)s.ConvertFrom(o);
                    if ( f.Name != "" && f.URL != "")
                    {
                        ListViewItem lvi = new ListViewItem();
                        lvi.Group = listView1.Groups[GlobalStrings.Personal];
                        lvi.Text = f.Name;
                        lvi.Tag = f.URL;
                        listView1.Items.Add(lvi);
                        if(f.URL == _provider)
						{
                            lvi.Selected = true;
                            listView1.FocusedItem = lvi;
						}
                    }

                }
            }
        }

        /// <summary>
        /// True only for a well-formed absolute URL whose local path contains the temporary folder
        /// where search HTML pages are written. Relative or malformed strings return false.
        /// </summary>
        private bool IsLocalSearchURL(string url)
        {
            if(Uri.IsWellFormedUriString(url, System.UriKind.Absolute))
            {
                string folder = SearchHTMLCreator.Instance.TempHTMLPageFolderPath();
                Uri u = new Uri(url);
                return u.LocalPath.Contains(folder);
            }
            return false;
        }

        /// <summary>
        /// With single selection, the first selected item is the one picked. Provider items pass
        /// the provider and store its ID. Favourite items clear the provider, hand over the URL and
        /// store the URL, which is what UpdateProviders later reads back.
        /// </summary>
        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
            if(listView1.SelectedItems.Count != 0)
            {
                BusinessEntities.SearchProvider sp = listView1.SelectedItems[0].Tag as BusinessEntities.SearchProvider;
                if(sp != null)
                {
                    _presenter.SetProvider(listView1.SelectedItems[0].Tag as BusinessEntities.SearchProvider);
                    _provider = (sp.ID).ToString();
                }
                else
                {
                    string url = listView1.SelectedItems[0].Tag.ToString();
                    _presenter.SetProvider(null);
                    _presenter.SelectFavorite(url);
                    _provider = url;
                }
            }
        }

        /// <summary>
        /// Owner-draws each row as a background fill plus text, in a rectangle narrowed by the
        /// scroll bar width and shifted right.
        /// </summary>
        private void listView1_DrawListItem(object sender, DrawThemedListViewItemEventArgs e)
        {
            Rectangle rItem = e.Bounds;
            rItem.Width -= SystemInformation.VerticalScrollBarWidth;
            rItem.X += 5;

            listView1.FillRectangle(e.Graphics, rItem, e.BackColor);
            listView1.DrawText(e.Graphics, rItem, e.ForeColor, e.Item.Text);
        }

        private void buttonNew_Click(object sender, EventArgs e)
        {
            using (NewEditFavorite dlg = new NewEditFavorite())
            {
                // do not pass solmero saved search pages to new site
                if (!IsLocalSearchURL(_presenter.CurrentSite.URL))
                    dlg.CurrentSite = _presenter.CurrentSite;

                DialogResult ret = dlg.ShowDialog(this);
                if (ret == DialogResult.OK)
                {
                    // The new favourite is stored as its converter string. It is appended to the
                    // saved list, or to a new list when none exists, and then the group is rebuilt
                    // to show it.
                    FavoriteSiteConverter f = new FavoriteSiteConverter();
                    string s = f.ConvertToString(dlg.GetFavorite());
                    if (Properties.Settings.Default.PersonalFavoriteSites != null)
                        Properties.Settings.Default.PersonalFavoriteSites.Add(s);
                    else
                    {
                        ArrayList newFavorites = new ArrayList();
                        newFavorites.Add(s);
                        Properties.Settings.Default.PersonalFavoriteSites = newFavorites;
                    }
                    this.UpdateFavorites();
                }
            }
        }

        private void buttonManage_Click(object sender, EventArgs e)
        {
            using (ManageFavorites dlg = new ManageFavorites())
            {
                // do no pass solmero saved search pages to manage sites
                if (!IsLocalSearchURL(_presenter.CurrentSite.URL))
                    dlg.CurrentSite = _presenter.CurrentSite;

                DialogResult ret = dlg.ShowDialog(this);
                if (ret == DialogResult.OK)
                {
                    // On OK the dialog's list replaces the stored favourites entirely, so
                    // deletions and reordering made in the dialog take effect.
                    ArrayList favs = new ArrayList();
                    foreach (FavoriteSite f in dlg.GetFavorites())
                    {
                        FavoriteSiteConverter s = new FavoriteSiteConverter();
                        string str = s.ConvertToString(f);
                        favs.Add(str);
                    }
                    Properties.Settings.Default.PersonalFavoriteSites = favs;
                    this.UpdateFavorites();
                }
            }
        }

        void ISearchLocationsView.ReceiveFocus()
        {
            // Moves focus to the next tab stop after the first control in the caption panel,
            // searching nested controls and wrapping around.
            this.SelectNextControl( captionPanel1.Controls[0], true, true, true, true);
        }

        void ISearchLocationsView.SelectProvider(int index)
        {
            // Indexes at or past the item count are ignored.
            if (listView1.Items.Count > index)
            {
                listView1.Items[index].Selected = true;
                listView1.FocusedItem = listView1.Items[index];
            }
        }

        void ISearchLocationsView.SelectProviderWithID(int providerID) 
        {
            // Selects every matching provider item; with MultiSelect off, the list keeps only one
            // selection. Favourite items have no SearchProvider tag and are skipped.
            foreach (ListViewItem i in listView1.Items)
            {
                BusinessEntities.SearchProvider p = i.Tag as BusinessEntities.SearchProvider;
                if (p != null)
                {
                    if (p.ID == providerID)
                    {
                        i.Selected = true;
                        listView1.FocusedItem = i;
                    }
                }
            }
        }

        #region IDispose implementation

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
                // The view disposes the presenter it was given, alongside the designer components.
                if (_presenter != null)
                {
                    _presenter.Dispose();
                }
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code

		/// <summary>
		/// Designer layout: a caption panel holding the two buttons and a single-column,
		/// header-less, owner-drawn list. The list allows one selection and keeps it highlighted
		/// when focus leaves. Colours set here are replaced at runtime by SetDisplayColors.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchLocationsView));
            this.captionPanel1 = new FTM.UI.Common.CaptionPanel();
            this.buttonManage = new System.Windows.Forms.Button();
            this.buttonNew = new System.Windows.Forms.Button();
            this.listView1 = new FTM.Shared.Controls.ThemedListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.captionPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // captionPanel1
            // 
            resources.ApplyResources(this.captionPanel1, "captionPanel1");
            this.captionPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(242)))), ((int)(((byte)(245)))), ((int)(((byte)(249)))));
            this.captionPanel1.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(178)))), ((int)(((byte)(201)))));
            this.captionPanel1.BorderRoundedBottom = false;
            this.captionPanel1.BorderRoundedTop = true;
            this.captionPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.captionPanel1.CaptionFont = null;
            this.captionPanel1.CaptionForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(32)))), ((int)(((byte)(64)))), ((int)(((byte)(96)))));
            this.captionPanel1.CaptionGradientBegin = System.Drawing.Color.FromArgb(((int)(((byte)(158)))), ((int)(((byte)(178)))), ((int)(((byte)(201)))));
            this.captionPanel1.CaptionGradientEnd = System.Drawing.Color.FromArgb(((int)(((byte)(96)))), ((int)(((byte)(116)))), ((int)(((byte)(160)))));
            this.captionPanel1.CaptionGradientPaint = false;
            this.captionPanel1.CaptionHeight = 27;
            this.captionPanel1.CaptionTextWidth = -1;
            this.captionPanel1.CaptionVisible = true;
            this.captionPanel1.Controls.Add(this.buttonManage);
            this.captionPanel1.Controls.Add(this.buttonNew);
            this.captionPanel1.Controls.Add(this.listView1);
            this.captionPanel1.FixResize = false;
            this.captionPanel1.Name = "captionPanel1";
            this.captionPanel1.PanelGradientPaint = false;
            // 
            // buttonManage
            // 
            resources.ApplyResources(this.buttonManage, "buttonManage");
            this.buttonManage.Name = "buttonManage";
            this.buttonManage.UseVisualStyleBackColor = true;
            this.buttonManage.Click += new System.EventHandler(this.buttonManage_Click);
            // 
            // buttonNew
            // 
            resources.ApplyResources(this.buttonNew, "buttonNew");
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.UseVisualStyleBackColor = true;
            this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
            // 
            // listView1
            // 
            resources.ApplyResources(this.listView1, "listView1");
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName});
            this.listView1.FullRowSelect = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.listView1.HideSelection = false;
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.OwnerDraw = true;
            this.listView1.ShowItemToolTips = true;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.UseThemedColor = true;
            this.listView1.View = System.Windows.Forms.View.Details;
            this.listView1.DrawListItem += new System.EventHandler<FTM.Shared.Controls.DrawThemedListViewItemEventArgs>(this.listView1_DrawListItem);
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // colName
            // 
            resources.ApplyResources(this.colName, "colName");
            // 
            // SearchLocationsView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.captionPanel1);
            this.Name = "SearchLocationsView";
            this.captionPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}

		#endregion

        #endregion
	}
}
