/*
 * Provides the research window's button strip. It wraps a shared ButtonPanel, hides the add,
 * colour and delete buttons, and wires the print and share buttons to drop-down menus whose items
 * call into ResearchButtonPanelPresenter. The presenter is injected through the Presenter setter,
 * which links it back as the view. From then on the presenter pushes connection state,
 * colour-preference changes and print requests into this control through IResearchButtonPanel.
 * Print requests from either the print menu or the ShowPrintOptions command end in the presenter
 * raising the same print event.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using FTM.Connectivity;
using FTM.Shared;
using FTM.Shared.Controls;
using FTM.Shared.Services;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;
using FTM.UI.Common;
using ConnectionState = FTM.Connectivity.ConnectionState;

namespace FTM.Research
{
    /// <summary>
    /// ResearchButtonPanel for all buttons within the ResearchWindow.
    /// </summary>

    [ToolboxItem(false)]
    [SmartPart]
    public partial class ResearchButtonPanel : UserControl, IResearchButtonPanel
    {
        #region Fields

        /// <summary>
        /// Set only by the Presenter setter; every menu handler and the share menu's Opening
        /// handler dereference it, so it must be injected before the control is used.
        /// </summary>
        private ResearchButtonPanelPresenter _presenter;
        private ToolTip toolTip;

        #endregion

        #region Constructors


        /// <summary>
        /// Constructor
        /// </summary>
        public ResearchButtonPanel()
        {
            // Must run first: every control touched below, including _ResearchButtonPanel and both
            // context menus, is created here.
            InitializeComponent();

            _ResearchButtonPanel.RemoveShareButton(true);
            this.BackColor = FTM.Shared.Settings.Default.BackgroundPanel;
            this._ResearchButtonPanel.BackColor = FTM.Shared.Settings.Default.BackgroundPanel;
            // Add button click event handlers.
            _ResearchButtonPanel.buttonAdd.Click += new EventHandler(buttonAdd_Click);
            _ResearchButtonPanel.buttonDelete.Click += new EventHandler(buttonDelete_Click);
            _ResearchButtonPanel.buttonPrint.Click += new EventHandler(buttonPrint_Click);
            _ResearchButtonPanel.buttonShare.Click += new EventHandler(buttonShare_Click);

            // Only print and share stay visible.
            _ResearchButtonPanel.buttonAdd.Visible = false;
            _ResearchButtonPanel.buttonColors.Visible = false;
            _ResearchButtonPanel.buttonDelete.Visible = false;

            //Build tool tips
            toolTip = new ToolTip(this.components);
            toolTip.Active = true;
            toolTip.AutoPopDelay = 5000;
            toolTip.AutomaticDelay = 1000;
            toolTip.ReshowDelay = 500;
            toolTip.ShowAlways = true;
            // Add a tool tip to each button, using the text from the Resources.
            toolTip.SetToolTip(this._ResearchButtonPanel.buttonAdd, GlobalStrings.Add);
            toolTip.SetToolTip(this._ResearchButtonPanel.buttonDelete, GlobalStrings.Delete);
            toolTip.SetToolTip(this._ResearchButtonPanel.buttonPrint, GlobalStrings.Print);
            toolTip.SetToolTip(this._ResearchButtonPanel.buttonShare, GlobalStrings.Share);


            // Add the Button Images to the control, using the images in the Resources.
            _ResearchButtonPanel.imageListButtonPanel.Images.Add(GlobalResources.artifact_add);// 0
            _ResearchButtonPanel.imageListButtonPanel.Images.Add(GlobalResources.artifact_delete);// 1
            _ResearchButtonPanel.imageListButtonPanel.Images.Add(GlobalResources.tb_print);// 2
            _ResearchButtonPanel.imageListButtonPanel.Images.Add(GlobalResources.tb_share);// 3
            _ResearchButtonPanel.imageListButtonPanel.Images.Add(GlobalResources.lpane_index);// 4
            _ResearchButtonPanel.imageListButtonPanel.Images.Add(GlobalResources.tb_print_disabled);// 5
            _ResearchButtonPanel.imageListButtonPanel.Images.Add(GlobalResources.tb_share_disabled);// 6
            _ResearchButtonPanel.buttonAdd.ImageIndex = 0;
            _ResearchButtonPanel.buttonDelete.ImageIndex = 1;
            // The click handlers read the menu back through buttonPrint.ContextMenuStrip and
            // buttonShare.ContextMenuStrip, so these assignments must happen before any click.
            _ResearchButtonPanel.buttonPrint.ContextMenuStrip = contextMenuStripPrint;
            _ResearchButtonPanel.buttonShare.ContextMenuStrip = contextMenuStripShare;
            uploadToAncestryToolStripMenuItem.Visible = false;
        }


        #endregion

        #region Presenter

        /// <summary>
        /// ResearchButtonPanelPresenter that works closely with this class.
        /// </summary>
        [CreateNew]
        public ResearchButtonPanelPresenter Presenter
        {
            // Setting View on the presenter runs its OnViewSet, which immediately writes the
            // current connection state into ConnectionState, so the panel starts with the right
            // enabled state.
            set
            {
                _presenter = value;
                _presenter.View = this;
            }
        }

        public ConnectionState ConnectionState
        {
            set
            {
                // Any state other than Good disables the whole control, and with it every child
                // button and its menu.
                Enabled = value == ConnectionState.Good;
            }
        }

        #endregion

        #region Private Methods

        void IResearchButtonPanel.PreferencesChanged(ProgramSettingsInfoChanged.SettingsChanged info)
        {
            // Bit-flag test: for info = Colors combined with another flag, the mask leaves Colors
            // and the panel recolours; a change without the Colors bit is ignored.
            if (
                (info & ProgramSettingsInfoChanged.SettingsChanged.Colors) ==
                ProgramSettingsInfoChanged.SettingsChanged.Colors)
            {
                this.SetDisplayColors();
                                
            }
        }

        /// <summary>
        /// Reached from the presenter's ShowPrintOptions command handler; it calls straight back
        /// into the presenter, so the command and the print menu item raise the same event.
        /// </summary>
        void IResearchButtonPanel.ShowPrintOptions()
        {
            // Publish printOptions
            this._presenter.PrintSearchResults();      
        }

        /// <summary>
        /// Rereads the panel colour from settings on each call; unlike the constructor, it also
        /// recolours the four buttons.
        /// </summary>
        private void SetDisplayColors()
        {
            this.BackColor = FTM.Shared.Settings.Default.BackgroundPanel;
            this._ResearchButtonPanel.BackColor = FTM.Shared.Settings.Default.BackgroundPanel;
            _ResearchButtonPanel.buttonAdd.BackColor = FTM.Shared.Settings.Default.BackgroundPanel;
            _ResearchButtonPanel.buttonDelete.BackColor = FTM.Shared.Settings.Default.BackgroundPanel;
            _ResearchButtonPanel.buttonPrint.BackColor = FTM.Shared.Settings.Default.BackgroundPanel;
            _ResearchButtonPanel.buttonShare.BackColor = FTM.Shared.Settings.Default.BackgroundPanel;
        }      

        #endregion

        #region Event Handlers

        private void buttonAdd_Click(object sender, EventArgs e)
        {
        }

        private void buttonDelete_Click(object sender, EventArgs e)
        {
        }

        
        private void buttonPrint_Click(object sender, EventArgs e)
        {
            // The button's click always anchors the menu under the button, not at the mouse
            // pointer.
            ShowPrintContextMenu(false);
        }

        /// <summary>
        /// With true the menu opens at the pointer's screen position; with false it opens at the
        /// print button's bottom-left corner, taking the button's Left and Bottom as coordinates
        /// inside _ResearchButtonPanel, and drops down to the right.
        /// </summary>
        private void ShowPrintContextMenu(bool showAtCursor)
        {
            if (showAtCursor)
            {
                this._ResearchButtonPanel.buttonPrint.ContextMenuStrip.Show(Cursor.Position);
            }
            else
            {
                this._ResearchButtonPanel.buttonPrint.ContextMenuStrip.Show(this._ResearchButtonPanel, 
                    new Point(this._ResearchButtonPanel.buttonPrint.Left, 
                    this._ResearchButtonPanel.buttonPrint.Bottom),
                    ToolStripDropDownDirection.BelowRight);

            }

        }

        private void buttonShare_Click(object sender, EventArgs e)
        {
            this._ResearchButtonPanel.buttonShare.ContextMenuStrip.Show(this._ResearchButtonPanel, 
                new Point(this._ResearchButtonPanel.buttonShare.Left, 
                this._ResearchButtonPanel.buttonShare.Bottom),
                ToolStripDropDownDirection.BelowRight);
        }
        
        #endregion

        /// <summary>
        /// Chooses enabled or disabled artwork from each button's Enabled value at the moment the
        /// inner panel loads; nothing in this class swaps the image later.
        /// </summary>
        private void _ResearchButtonPanel_Load(object sender, EventArgs e)
        {
            if (this._ResearchButtonPanel.buttonPrint.Enabled == true)
                this._ResearchButtonPanel.buttonPrint.ImageIndex = 2;
            else
                this._ResearchButtonPanel.buttonPrint.ImageIndex = 5;

            if (this._ResearchButtonPanel.buttonShare.Enabled == true)
                this._ResearchButtonPanel.buttonShare.ImageIndex = 3;
            else
                this._ResearchButtonPanel.buttonShare.ImageIndex = 6;

        }

        private void printSearchResultsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this._presenter.PrintSearchResults();
        }

        private void uploadToAncestryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this._presenter.UploadToAncestry();
        }

        private void contextMenuStripShare_Opening(object sender, CancelEventArgs e)
        {
            // Checked each time the menu opens, so the item reflects the sync state at that
            // moment; a non-null state means a sync is in progress and disables the upload item.
            // The true argument asks for the service to be required rather than optional.
            var syncState = _presenter.WorkItem.RootWorkItem.Services.Get<ISyncService>(true).GetCurrentState();
            var syncing = syncState != null;
            this.uploadToAncestryToolStripMenuItem.Enabled = !syncing;
        }
    }
}
