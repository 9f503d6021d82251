/*
 * Builds and runs a research workspace: it creates a collection view and several child views and
 * shows them in named workspaces. It enables the view according to the connection state and drives
 * two splitters, a vertical one for a left panel and a horizontal one for a bottom panel. Each
 * splitter can be clicked at one end to open or close its panel, double-clicked on its grip to
 * reset to a default size, or dragged; the open flags and sizes are kept in application settings,
 * with -1 meaning no saved size. Shared flags stop the code's own splitter moves from being stored
 * as user sizes. A type converter maps FavoriteSite values to and from a "Name ; URL" string.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FTM.Connectivity;
using FTM.Research.Views.ResearchCollectionView;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared.Interfaces;
using FTM.Shared;
using FTM.UI.Common;
using IConnectionManager = FTM.Connectivity.IConnectionManager;
using FTM.Research.Properties;
using Settings = FTM.Research.Properties.Settings;

namespace FTM.Research
{
    /// <summary>
    /// Represents the controller of the search workspace commands.
    /// </summary>
    public class CollectionController : WorkItemController
    {
        //delclarations
        private IDataService _dataManager;
        /// <summary>
        /// Created in AddViews, which Run calls before subscribing any splitter or activation
        /// handler; those handlers all dereference it.
        /// </summary>
        private CollectionView _view;

        #region Tooltips
        /// <summary>
        /// One ToolTip serves both splitters. tooltipType records which hint is showing so
        /// MouseMove does not show it again on every pixel, and _tooltipShowing blocks another Show
        /// until a Hide clears it.
        /// </summary>
        private ToolTip tooltip = new ToolTip();
        private SliderTooltipType tooltipType = SliderTooltipType.NONE;
        private bool _tooltipShowing = false;
        #endregion

        /// <summary>
        /// Set while the code itself moves a splitter (toggle, snap or tab press), so the
        /// SplitterMoved handlers skip those moves instead of saving them as user sizes.
        /// </summary>
        private bool _bSlamming = false;
        /// <summary>
        /// Becomes true only at the end of WorkItem_Activated; until then splitter moves are not
        /// saved. This keeps the layout applied during start-up from being stored as a user size.
        /// </summary>
        private bool _splitter3Initialized;
        /// <summary>
        /// Set when the user presses on a splitter to drag it, and cleared by the grip double-click
        /// reset. The SplitterMoved handlers use these flags to choose between saving the new size
        /// and restoring the saved one.
        /// </summary>
        private bool _userChangedBottom;
        private bool _userChangedLeft;
        /// <summary>
        /// Guards splitContainer1_SplitterMoved against re-entry, because it may set
        /// SplitterDistance itself.
        /// </summary>
        private bool _handlingSplitterMoved;

        #region ServiceDependency

        /// <summary>
        /// The data service is injected by the CompositeUI builder through the ServiceDependency
        /// attribute.
        /// </summary>
        public CollectionController([ServiceDependency] IDataService dataManager)
        {
            _dataManager = dataManager;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs the controller.
        /// </summary>
        public override void Run()
        {
            // Must come first: the handlers subscribed below and the help setup all use the view
            // created here.
            AddViews();
            WorkItem.Activated += WorkItem_Activated;
            WorkItem.Deactivated += WorkItem_Deactivated;
            // Ties help requests on the view to this help topic path through HelpUtility.
            HelpUtility.SetHelpKeyword(_view, "z_CS_Help\\the_web_search_workspace.htm");
            _view.HelpRequested += HelpUtility.HandleHelpRequested;
        }

        #endregion

        #region Main Window event handlers

        /// <summary>
        /// Hides and disables the view only when workspace handling is off; otherwise the view is
        /// left as it is.
        /// </summary>
        private void WorkItem_Deactivated(object sender, EventArgs e)
        {
            /* [ALERT] Multiple Workspace Handling - Tiled Workspace Search */
            if (!FTMApplicationContext.IsUsingWorkspaceEnabled)
            {
                _view.Enabled = false;
                _view.Visible = false;
            }
        }

        private void WorkItem_Activated(object sender, EventArgs e)
        {
            // The deck workspaces stay hidden while both splitters are repositioned and are shown
            // again at the end of the method, so the child views are not drawn in a half-restored
            // layout.
            _view.deckWorkspaceLeft.Visible = false;
            _view.deckWorkspaceCenter.Visible = false;
            _view.deckWorkspaceCenterBottom.Visible = false;

            /* [ALERT] Multiple Workspace Handling - Tiled Workspace Search */
            if (!FTMApplicationContext.IsUsingWorkspaceEnabled)
            {
                // The view is enabled only when a connection manager exists and reports Connected;
                // a missing service leaves it disabled.
                var connectionManager = WorkItem.Services.Get<IConnectionManager>();
                _view.Enabled = connectionManager != null && connectionManager.ConnectionState == ConnectionState.Connected;
                _view.Visible = true;
            }
            else
                WorkItem.Workspaces["MainWorkspace"].Show(_view);

            _view.Focus();

            // Restores the left panel. Closed means a distance of 0. Open restores the saved
            // width, but -1 keeps the current distance and leaves the default to
            // splitContainer1_SizeChanged.
            if (!Settings.Default.IsLocationIndexOpen)
            {
                if (_view.splitContainer1.SplitterDistance != 0)
                {
                    _view.splitContainer1.SplitterDistance = 0;
                }
            }
            else
            {
                if (Settings.Default.LocationIndexSplitDistance != -1)
                {
                    _view.splitContainer1.SplitterDistance = Settings.Default.LocationIndexSplitDistance;
                }
            }

            // SplitterDistance is measured from the top, so a bottom panel of height h needs a
            // distance of Height - h. For example, Height 600 and a saved size of 200 give 400.
            // Closed leaves only Panel2MinSize (24). The > -1 checks skip a distance that would be
            // negative when the container is shorter than the panel.
            if (!Settings.Default.IsBottomPanelOpen)
            {
                if ((_view.splitContainer3.Height - _view.splitContainer3.Panel2MinSize) > -1)
                {
                    _view.splitContainer3.SplitterDistance = _view.splitContainer3.Height - _view.splitContainer3.Panel2MinSize;
                }
            }
            else
            {
                if (Settings.Default.BottomPanelPanelSize > -1)
                {
                    if ((_view.splitContainer3.Height - Settings.Default.BottomPanelPanelSize) > -1)
                    {
                        _view.splitContainer3.SplitterDistance = _view.splitContainer3.Height - Settings.Default.BottomPanelPanelSize;
                    }
                }
                else
                {
                    // No saved bottom size (-1), so the height-based default is used.
                    this.SetBottomPanelToDefaultSize();
                }
            }

            // Looked up by the same key AddViews registered it under, its type name. The
            // null-conditional call skips the check when no such view is found.
            var view = WorkItem.SmartParts.Get<SearchView>(typeof(SearchView).ToString());
            view?.CheckUsageAvailabilityOfUsingBrowserType(); 

            // From here on, splitter moves count as real layout changes and may be saved.
            _splitter3Initialized = true;

            _view.deckWorkspaceLeft.Visible = true;
            _view.deckWorkspaceCenter.Visible = true;
            _view.deckWorkspaceCenterBottom.Visible = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds the views in the workspaces 
        /// </summary>
        private void AddViews()
        {
            // The collection view must be shown before the child views below, because they are
            // placed into deck workspaces by name.
            _view = WorkItem.SmartParts.AddNew<ResearchCollectionView>();
            WorkItem.Workspaces["MainWorkspace"].Show(_view);

            // Only the primary tab is shown; the secondary tab is hidden and splitContainer2's
            // second panel is collapsed.
            _view._TabButtonPrimary.Text = Properties.Resources.CollectionTabLabel;
            _view._TabButtonSecondary.Text = Properties.Resources.DetailsTabLabel;
            _view._TabButtonSecondary.Visible = false;
            _view.splitContainer2.Panel2Collapsed = true;

            // Add views to the workspaces
            WorkItem.Workspaces["DeckWorkspaceCenter"].Show(WorkItem.SmartParts.AddNew<SearchView>(typeof(SearchView).ToString()));
            WorkItem.Workspaces["DeckWorkspaceTopCenter"].Show(WorkItem.SmartParts.AddNew<PeopleMiniNavView>());
            WorkItem.Workspaces["DeckWorkspaceTopRight"].Show(WorkItem.SmartParts.AddNew<ResearchButtonPanel>());
            WorkItem.Workspaces["DeckWorkspaceLeft"].Show(WorkItem.SmartParts.AddNew<SearchLocationsView>());
            WorkItem.Workspaces["DeckWorkspaceCenterBottom"].Show(WorkItem.SmartParts.AddNew<ResearchBottomView>());

            // splitContainer1 holds the left panel and splitContainer3 the bottom panel. Their
            // handlers do the toggling, hints, custom painting and size saving.
            this._view.splitContainer1.MouseDown += splitContainer1_MouseDown;
            this._view.splitContainer1.MouseMove += splitContainer1_MouseMove;
            this._view.splitContainer1.MouseLeave += splitContainer1_MouseLeave;
            this._view.splitContainer1.Paint += splitContainer1_Paint;
            this._view.splitContainer1.SizeChanged += splitContainer1_SizeChanged;
            this._view.splitContainer1.SplitterMoved += splitContainer1_SplitterMoved;
            this._view.splitContainer1.MouseDoubleClick += splitContainer1_MouseDoubleClick;
            this._view.splitContainer3.Paint += splitContainer3_Paint;
            this._view.splitContainer3.MouseDown += splitContainer3_MouseDown;
            this._view.splitContainer3.MouseMove += splitContainer3_MouseMove;
            this._view.splitContainer3.SplitterMoved += splitContainer3_SplitterMoved;
            this._view.splitContainer3.MouseLeave += splitContainer3_MouseLeave;
            this._view.splitContainer3.SizeChanged += splitContainer3_SizeChanged;
            this._view.splitContainer3.MouseDoubleClick += splitContainer3_MouseDoubleClick;

            // A closed bottom panel keeps these 24 px; every close position is computed as Height
            // minus this value.
            _view.splitContainer3.Panel2MinSize = 24;

            _view.deckWorkspaceCenter.Margin = new Padding(0, 0, 0, 0);
            _view.deckWorkspaceCenterBottom.Margin = new Padding(0, 0, 0, 0);
            _view.splitContainer2.Panel1.Padding = new Padding(0, 0, 0, 0);

            // Search providers are requested only while connected; OnConnectivityChanged requests
            // them again when a connection comes up later.
            var connectionManager = WorkItem.Services.Get<IConnectionManager>();
            if (connectionManager.ConnectionState == ConnectionState.Connected)
            {
                WorkItem.Commands["GetSearchProviders"].Execute();
            }

            if (connectionManager.ConnectionState == ConnectionState.Connected)
            {
                _view.Enabled = true;                
            }
            else
            {
                _view.Enabled = false;
            }
        }

        #region Vertical Splitter

        /// <summary>
        /// Any press on the left splitter marks a user change. A press inside the top strip, as
        /// tall as the hide image, toggles the panel instead of starting a drag.
        /// </summary>
        void splitContainer1_MouseDown(object sender, MouseEventArgs e)
        {
            _userChangedLeft = true;
            if (e.Y <= GlobalResources.vertical_splitter_hide.Height)
            {
                _bSlamming = true;

                // Closing saves the current width before collapsing to 0, so reopening returns to
                // it. Opening applies the saved width. _bSlamming keeps SplitterMoved from
                // recording either move.
                if (Settings.Default.IsLocationIndexOpen)
                {
                    Settings.Default.LocationIndexSplitDistance = _view.splitContainer1.SplitterDistance;
                    if (_view.splitContainer1.SplitterDistance != 0)
                    {
                        _view.splitContainer1.SplitterDistance = 0;
                    }
                }
                else
                {
                    _view.splitContainer1.SplitterDistance = Settings.Default.LocationIndexSplitDistance;
                }

                // Requests a repaint, so the toggle image drawn in splitContainer1_Paint matches
                // the flag flipped below.
                _view.splitContainer1.Invalidate();

                // toggle the setting
                Settings.Default.IsLocationIndexOpen = !Settings.Default.IsLocationIndexOpen;

                _bSlamming = false;
            }
        }

        /// <summary>
        /// Draws the toggle image at the top of the splitter, 1 px in from its left edge: the hide
        /// image when the panel is open, the show image when it is closed. This matches the strip
        /// that MouseDown reacts to.
        /// </summary>
        void splitContainer1_Paint(object sender, PaintEventArgs e)
        {
            Image image = Settings.Default.IsLocationIndexOpen ? GlobalResources.vertical_splitter_hide : GlobalResources.vertical_splitter_show;
            Rectangle destPoint = this._view.splitContainer1.SplitterRectangle;
            destPoint.X += 1;
            destPoint.Width = image.Width;
            destPoint.Height = image.Height;
            e.Graphics.DrawImage(image, destPoint);

            Image image2 = GlobalResources.vertical_split_grip;
            // The grip is drawn centred only when the splitter is taller than five grip heights.
            // For example, a 20 px grip needs more than 100 px.
            if (this._view.splitContainer1.SplitterRectangle.Height > (image2.Height * 5))
            {
                Rectangle destPoint2 = this._view.splitContainer1.SplitterRectangle;
                destPoint2.X += (this._view.splitContainer1.SplitterRectangle.Width - image2.Width) / 2;
                destPoint2.Y += (this._view.splitContainer1.SplitterRectangle.Height - image2.Height) / 2;
                destPoint2.Width = image2.Width;
                destPoint2.Height = image2.Height;
                e.Graphics.DrawImage(image2, destPoint2);
            }
        }

        /// <summary>
        /// Over the toggle strip the cursor becomes a hand and the open/close hint appears right of
        /// the splitter. Elsewhere the cursor is reset and any hint is hidden.
        /// </summary>
        void splitContainer1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Y <= GlobalResources.vertical_splitter_hide.Height)
            {
                _view.splitContainer1.Cursor = Cursors.Hand;
                Rectangle destPoint = this._view.splitContainer1.SplitterRectangle;
                // Shows the hint once per entry; tooltipType stays VERT_HIDE_SHOW until a hide
                // resets it.
                if (SliderTooltipType.VERT_HIDE_SHOW != this.tooltipType && !_tooltipShowing)
                {
                    _tooltipShowing = true;
                    this.tooltip.Show(GlobalStrings.TT_OpenCloseLeftPanel, this._view.splitContainer1, destPoint.X + destPoint.Width, destPoint.Y);
                    this.tooltipType = SliderTooltipType.VERT_HIDE_SHOW;
                }
            }
            else
            {
                this._view.splitContainer1.Cursor = Cursors.Default;
                if (this.tooltipType != SliderTooltipType.NONE)
                {
                    _tooltipShowing = false;
                    this.tooltip.Hide(this._view.splitContainer1);
                    this.tooltipType = SliderTooltipType.NONE;
                }
            }
        }

        void splitContainer1_MouseLeave(object sender, EventArgs e)
        {
            this._view.splitContainer1.Cursor = Cursors.Default;
            if (this.tooltipType != SliderTooltipType.NONE)
            {
                _tooltipShowing = false;
                this.tooltip.Hide(this._view.splitContainer1);
                this.tooltipType = SliderTooltipType.NONE;
            }
        }

        /// <summary>
        /// When the panel is open with no saved width (-1), the width defaults to a quarter of the
        /// view width capped at 200. For example, 600 gives 150 and 1000 gives 250, capped to 200.
        /// Nothing is set while the view width is 0.
        /// </summary>
        void splitContainer1_SizeChanged(object sender, EventArgs e)
        {
            if (-1 == Settings.Default.LocationIndexSplitDistance 
                && Settings.Default.IsLocationIndexOpen)
            {
                double val = 0;
                if (Settings.Default.LocationIndexSplitDistance == -1)
                {
                    val = _view.Width * 0.25;

                }
                else
                {
                    val = Settings.Default.LocationIndexSplitDistance;
                }


                if (val > 200) val = 200;
                if (Settings.Default.IsLocationIndexOpen && _view.Width > 0)
                {
                    _view.splitContainer1.SplitterDistance = (int)val;
                }
            }
            // Both splitters are repainted because resizing moves their custom images.
            _view.splitContainer1.Invalidate();
            this._view.splitContainer3.Invalidate();
        }

        /// <summary>
        /// Ignored during toggles and before first activation. If the user pressed the splitter,
        /// the new distance is saved. Otherwise a saved width is re-applied, and _userChangedLeft
        /// is set so later moves are saved.
        /// </summary>
        void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (!_bSlamming)
            {
                if (!_handlingSplitterMoved)
                {
                    _handlingSplitterMoved = true;

                    try
                    {
                        if (!_bSlamming && _splitter3Initialized)
                        {
                            if (_splitter3Initialized && _userChangedLeft)
                            {
                                Settings.Default.LocationIndexSplitDistance = _view.splitContainer1.SplitterDistance;
                            }
                            else if (Settings.Default.LocationIndexSplitDistance > -1)
                            {
                                _userChangedLeft = true;
                                // Cleared while the saved width is re-applied, so any move raised
                                // by that assignment is not stored.
                                _splitter3Initialized = false;
                                _view.splitContainer1.SplitterDistance = Settings.Default.LocationIndexSplitDistance;
                                _splitter3Initialized = true;
                            }
                        }
                        // Any real move hides the vertical-splitter hint.
                        _tooltipShowing = false;
                        this.tooltip.Hide(this._view.splitContainer1);
                        this.tooltipType = SliderTooltipType.NONE;
                    }
                    finally
                    {
                        // Runs in finally, so the guard is released even if setting the distance
                        // throws.
                        _handlingSplitterMoved = false;
                    }
                }
            }

        }

        /// <summary>
        /// A double-click near the grip resets the panel to its default width: it clears the saved
        /// width to -1 and the user flag, then applies a quarter of the view width capped at 200.
        /// The band is uneven: for a splitter 400 tall with a 20 px grip, midY is 200 and only 180
        /// &lt; Y &lt; 210 counts.
        /// </summary>
        void splitContainer1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            double val = 0;
            int midY = this._view.splitContainer1.SplitterRectangle.Height / 2;
            if (e.Y < (midY + GlobalResources.vertical_split_grip.Height / 2) && e.Y > (midY - GlobalResources.vertical_split_grip.Height))
            {
                _userChangedLeft = false;
                Settings.Default.LocationIndexSplitDistance = -1;

                val = _view.Width * 0.25;
                if (val > 200)
                {
                    val = 200;
                }

                // The else branch flips the open flag before applying the default width.
                if (Settings.Default.IsLocationIndexOpen && _view.Width > 0)
                {
                    _view.splitContainer1.SplitterDistance = (int)val;
                }
                else
                {
                    Settings.Default.IsLocationIndexOpen = !Settings.Default.IsLocationIndexOpen;
                    _view.splitContainer1.SplitterDistance = (int)val;
                }

                _view.splitContainer1.Invalidate();
            }
        }

        #endregion Vertical Splitter

        #region Horizontal Splitter

        /// <summary>
        /// A press within the hide image width plus 1 px from the left end toggles the bottom
        /// panel; a press elsewhere marks a user resize.
        /// </summary>
        void splitContainer3_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.X <= GlobalResources.horizontal_splitter_hide.Width + 1)
            {
                _bSlamming = true;

                if (Settings.Default.IsBottomPanelOpen)
                {
                    // On close, the current panel height is saved only if a size was already
                    // saved. A -1 stays -1, so reopening still uses the default.
                    if (Settings.Default.BottomPanelPanelSize > -1)
                    {
                        Settings.Default.BottomPanelPanelSize = this._view.splitContainer3.Panel2.Height;
                    }
                    // The closed position leaves Panel2MinSize (24 px) of the bottom panel.
                    this._view.splitContainer3.SplitterDistance = _view.splitContainer3.Height - _view.splitContainer3.Panel2MinSize;
                    _view.Invalidate();
                }
                else
                {
                    // Opening applies the saved height when one exists and the container is tall
                    // enough, otherwise the height-based default.
                    if (Settings.Default.BottomPanelPanelSize > -1)
                    {
                        int val = _view.splitContainer3.Height - Settings.Default.BottomPanelPanelSize;

                        if (val > -1)
                        {
                            _view.splitContainer3.SplitterDistance = val;
                        }
                    }
                    else
                    {
                        this.SetBottomPanelToDefaultSize();
                    }
                }

                _view.splitContainer3.Invalidate();

                // toggle the setting
                Settings.Default.IsBottomPanelOpen = !Settings.Default.IsBottomPanelOpen;

                _bSlamming = false;
            }
            else
            {
                _userChangedBottom = true;
            }
        }

        /// <summary>
        /// Draws the toggle image 6 px in from the splitter's left edge and centred vertically,
        /// then the grip image centred. The grip's X is taken from the splitter width alone.
        /// </summary>
        void splitContainer3_Paint(object sender, PaintEventArgs e)
        {
            Image image = Settings.Default.IsBottomPanelOpen ? GlobalResources.horizontal_splitter_hide : GlobalResources.horizontal_splitter_show;
            Rectangle destPoint = this._view.splitContainer3.SplitterRectangle;
            destPoint.X += 6;
            destPoint.Y += (destPoint.Height - image.Height) / 2;
            destPoint.Width = image.Width;
            destPoint.Height = image.Height;

            e.Graphics.DrawImage(image, destPoint);

            Image image2 = GlobalResources.split_grip;
            Rectangle destPoint2 = this._view.splitContainer3.SplitterRectangle;
            destPoint2.X = (destPoint2.Width - image2.Width) / 2;
            destPoint2.Y += (this._view.splitContainer3.SplitterRectangle.Height - image2.Height) / 2;
            destPoint2.Width = image2.Width;
            destPoint2.Height = image2.Height;
            e.Graphics.DrawImage(image2, destPoint2);
        }

        /// <summary>
        /// The hand strip here reaches the image width plus 6 px, wider than MouseDown's plus 1. It
        /// shows the open/close hint 25 px above the splitter (-5, then -20). Elsewhere the cursor
        /// is HSplit, and the resize hint appears only while X is within the grip's centred span.
        /// </summary>
        void splitContainer3_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.X <= GlobalResources.horizontal_splitter_hide.Width + 6)
            {
                _view.splitContainer3.Cursor = Cursors.Hand;
                Rectangle destPoint = this._view.splitContainer3.SplitterRectangle;
                destPoint.Y = destPoint.Y - 5;
                if (SliderTooltipType.HORIZ_HIDE_SHOW != this.tooltipType && !_tooltipShowing)
                {
                    _tooltipShowing = true;
                    this.tooltip.Show(GlobalStrings.TT_OpenCloseBottomPanel, this._view.splitContainer3, destPoint.X, destPoint.Y - 20);
                    this.tooltipType = SliderTooltipType.HORIZ_HIDE_SHOW;
                }
            }
            else
            {
                this._view.splitContainer3.Cursor = Cursors.HSplit;
                Rectangle destPoint = this._view.splitContainer3.SplitterRectangle;
                destPoint.Y = destPoint.Y - 5;
                destPoint.X += (destPoint.Width - GlobalResources.split_grip.Width) / 2;
                destPoint.Width = GlobalResources.split_grip.Width;
                if (destPoint.X <= e.X 
                    && e.X <= (destPoint.X + destPoint.Width ) 
                    && this.tooltipType != SliderTooltipType.HORIZ_RESIZE && !_tooltipShowing)
                {
                    _tooltipShowing = true;
                    this.tooltip.Show(GlobalStrings.TT_SizeBottomPanel, this._view.splitContainer3, destPoint.X, destPoint.Y - 20);
                    this.tooltipType = SliderTooltipType.HORIZ_RESIZE;
                }
            }
        }

        /// <summary>
        /// Leaving the splitter restores the default cursor and hides any hint.
        /// </summary>
        void splitContainer3_MouseLeave(object sender, EventArgs e)
        {
            this._view.splitContainer3.Cursor = Cursors.Default;
            if (this.tooltipType != SliderTooltipType.NONE) 
            {
                _tooltipShowing = false;
                this.tooltip.Hide(this._view.splitContainer3);
                this.tooltipType = SliderTooltipType.NONE;
            }
        }

        /// <summary>
        /// After first activation, a user move that leaves the bottom panel under 45 px snaps it
        /// closed. For example, with Height 600 the distance becomes 576. _bSlamming is set around
        /// the snap so it is not handled again. A larger panel marks the flag open.
        /// </summary>
        void splitContainer3_SplitterMoved(object sender, SplitterEventArgs e)
        {
            if (!_bSlamming)
            {
                if (_splitter3Initialized)
                {
                    if (this._view.splitContainer3.Panel2.Height < 45)
                    {
                        _bSlamming = true;
                        this._view.splitContainer3.SplitterDistance = _view.splitContainer3.Height - _view.splitContainer3.Panel2MinSize;
                        _view.Invalidate();
                        Settings.Default.IsBottomPanelOpen = false;
                        _bSlamming = false;
                    }
                    else
                    {
                        Settings.Default.IsBottomPanelOpen = true;
                    }
                    this._view.splitContainer3.Invalidate();

                    // A user drag saves heights above 46 px. Otherwise, with the panel open and a
                    // saved size, that size is re-applied.
                    if (_splitter3Initialized && _userChangedBottom)
                    {
                        if (this._view.splitContainer3.Panel2.Height > 46)
                        {
                            Settings.Default.BottomPanelPanelSize = this._view.splitContainer3.Panel2.Height;
                        }
                    }
                    else if(Settings.Default.IsBottomPanelOpen 
                    && Settings.Default.BottomPanelPanelSize > -1)
                    {
                        int val = _view.splitContainer3.Height - Settings.Default.BottomPanelPanelSize;

                        if (val > -1)
                        {
                            _view.splitContainer3.SplitterDistance = val;
                        }
                    }
                }
            }
            // The hint is hidden after every move, including moves the code makes itself.
            _tooltipShowing = false;
            this.tooltip.Hide(this._view.splitContainer3);
            this.tooltipType = SliderTooltipType.NONE;
        }

        /// <summary>
        /// When the container resizes while open with no saved size, the default proportion is
        /// re-applied; saved sizes are not re-applied here. Both splitters are repainted.
        /// </summary>
        void splitContainer3_SizeChanged(object sender, EventArgs e)
        {
            if (-1 == Settings.Default.BottomPanelPanelSize
            && Settings.Default.IsBottomPanelOpen)
            {
                SetBottomPanelToDefaultSize();
            }

            _view.splitContainer1.Invalidate();
            this._view.splitContainer3.Invalidate();
        }

        /// <summary>
        /// A double-click within the grip's span, centred on the splitter width, clears the saved
        /// height and user flag and applies the default. The open flag is not changed.
        /// </summary>
        void splitContainer3_MouseDoubleClick(object sender, MouseEventArgs e)
        {   
            int midX = this._view.splitContainer3.SplitterRectangle.Width / 2;
            if (e.X < (midX + GlobalResources.split_grip.Width / 2) && e.X > (midX - GlobalResources.split_grip.Width / 2))
            {
                Settings.Default.BottomPanelPanelSize = -1;
                _userChangedBottom = false;
                SetBottomPanelToDefaultSize();
            }
        }

        /// <summary>
        /// The divisor grows with the container height, and the distance is Height - Height/d + 20,
        /// so taller containers give the bottom panel a smaller share. For example, Height 400 uses
        /// 1.75 and gives a distance of 191; Height 900 uses 2.75 and gives 592.
        /// </summary>
        private void SetBottomPanelToDefaultSize()
        {
            int val = 0;
            int height = _view.splitContainer3.Height;
            if (height < 300)
            {
                val = (int)(height - (height / 1.5));
            }
            else if (height < 500)
            {
                val = (int)(height - (height / 1.75));
            }
            else if (height < 600)
            {
                val = (int)(height - (height / 2.0));
            }
            else if (height < 700)
            {
                val = (int)(height - (height / 2.25));
            }
            else if (height < 800)
            {
                val = (int)(height - (height / 2.5));
            }
            else 
            {
                val = (int)(height - (height / 2.75));
            }

            this._view.splitContainer3.SplitterDistance = val + 20;
            _view.splitContainer3.Invalidate();
        }

        #endregion Horizontal Splitter

        #endregion

        #region EventBroker Handler Methods

        /// <summary>
        /// Runs on the UI thread through the event broker. Connecting enables the view and
        /// refreshes search providers; any other state disables the view.
        /// </summary>
        [EventSubscription("ConnectivityChanged", ThreadOption.UserInterface)]
        public void OnConnectivityChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            if (e.CurrentState == ConnectionState.Connected)
            {
                _view.Enabled = true;
                WorkItem.Commands["GetSearchProviders"].Execute();
            }
            else 
            {
                _view.Enabled = false;
            }
        }

        /// <summary>
        /// Only opens the bottom panel and never closes it, using the saved height or the default.
        /// _bSlamming wraps the whole body so these moves are not saved as user drags.
        /// </summary>
        [EventSubscription("ResearchDetailsBottomPanelTabPressed", ThreadOption.UserInterface)]
        public void OnResearchDetailsBottomPanelTabPressed(object sender, EventArgs eventArgs)
        {
            _bSlamming = true;
            if (!Settings.Default.IsBottomPanelOpen)
            {
                if (Settings.Default.BottomPanelPanelSize > -1)
                {
                    int val = _view.splitContainer3.Height - Settings.Default.BottomPanelPanelSize;

                    if (val > -1)
                    {
                        _view.splitContainer3.SplitterDistance = val;
                    }
                }
                else
                {
                    this.SetBottomPanelToDefaultSize();
                }
                _view.splitContainer3.Invalidate();

                // toggle the setting
                Settings.Default.IsBottomPanelOpen = !Settings.Default.IsBottomPanelOpen;
            }
            _bSlamming = false;
        }
        #endregion

        #region EventBroker Handler Methods		

        /// <summary>
        /// Program settings changes are passed straight to the view.
        /// </summary>
        [EventSubscription("ProgramSettingsChanged", ThreadOption.UserInterface)]
        public void OnProgramSettingsChanged(object sender, EventArgs<ProgramSettingsInfoChanged.SettingsChanged> e)
        {
            _view.PreferencesChanged(e.Data);
        }

        #endregion
    }

    #region TypeConverter

    /// <summary>
    /// FavoriteSite values are written as Name, " ; ", URL. They are read back by splitting on that
    /// exact separator, spaces included, and taking the first two parts.
    /// </summary>
    class FavoriteSiteConverter : TypeConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            object ret;

            if (destinationType == typeof(string)
                && value is FavoriteSite)
            {
                try
                {
                    var favSite = (FavoriteSite)value;
                    // String concatenation treats a null Name or URL as empty, so this yields a
                    // string even then.
                    ret = favSite.Name + " ; " + favSite.URL;
                }
                catch
                {
                    ret = base.ConvertTo(context, culture, value, destinationType);
                }
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            return ret;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            object ret;

            if (value is string)
            {
                try
                {
                    // Input without the separator fails on the index and falls back to the base
                    // ConvertFrom in the catch below. For example, "A ; B" becomes
                    // FavoriteSite("A", "B"), and any further " ; " parts are dropped.
                    var splitVals = value.ToString().Split(new string[] { " ; " }, StringSplitOptions.None);
                    ret = new FavoriteSite(splitVals[0], splitVals[1]);
                }
                catch
                {
                    ret = base.ConvertFrom(context, culture, value);
                }
            }
            else
            {
                return base.ConvertFrom(context, culture, value);
            }

            return ret;
        }
    }

    #endregion
}
