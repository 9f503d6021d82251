/*
 * Shows one merge choice as two side-by-side panes, the existing (host) fact on the left and the
 * incoming fact from the base class's _resultFact on the right, each with a radio button and a
 * tool strip. The chosen outcome is stored only as the MergeFlag bits in _resultFact.flag. Every
 * handler first rewrites that flag, then calls UpdateButtons to rebuild the radio, tool strip and
 * colour state from it, and then calls OnOptionChanged. While UpdateButtons runs, _updatingButtons
 * is set, so the radio buttons it checks do not re-enter their handlers and overwrite the flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TaldaTor.Shared.Interfaces;
using FTM.Services.DataContracts;
using FTM.Shared;

namespace FTM.Research.Views
{
	public class FileMergeFSIDFactCtrl : MergeDisplayItem
	{
		private System.ComponentModel.IContainer components;
		private SplitContainer splitContainer1;
		private RadioButton rbHostFact;
		private ToolStrip toolStripHost;
		private ToolStripLabel toolStripLabelFactType;
		private ToolStripLabel toolStripLabelPreferred;
		private FlowLayoutPanel flowLayoutPanelHost;
		private Label labelHostAttachments;
		private ToolStrip toolStripImport;
		private ToolStripSplitButton toolStripSplitButtonAltDiscard;
		private FlowLayoutPanel flowLayoutPanelImport;
		private RadioButton rbImportFact;
		private Label labelImportAttachments;
		private FlowLayoutPanel flPanelKeep;
		private Label labelKeep;
		private CheckBox checkBoxSources;
		private CheckBox checkBoxMedia;
		private CheckBox checkBoxNotes;
		/// <summary>
		/// A null host fact means there is no existing match, and the constructor and
		/// rbImportFact_CheckedChanged both branch on that.
		/// </summary>
		private IFact _hostFact = null;
		/// <summary>
		/// Holds the full, untruncated label, so that ResizeFactLabel can truncate it again from
		/// the start whenever the width grows.
		/// </summary>
		private string _factTypeLabel = "";
		/// <summary>
		/// Set only for the duration of UpdateButtons. The CheckedChanged handlers ignore events
		/// while it is true.
		/// </summary>
		private bool _updatingButtons = false;
		private ToolStripMenuItem discardToolStripMenuItem;
		private ToolStripMenuItem alternateToolStripMenuItem;
		private bool _allowAlternateCreation = true;
		private ToolTip toolTip1;

		/// <summary>
		/// InitializeComponent must run before anything else here, because every later step reads
		/// or sizes its controls. Both SetRadiobutton calls rely on the panels already having their
		/// laid-out widths. UpdateButtons runs last, so the controls start out matching the flag
		/// that was passed in.
		/// </summary>
		public FileMergeFSIDFactCtrl(IFact hostFact, MergeFact mFact, PersonID focusPersonID) :
			base(mFact)
		{
			_hostFact = hostFact;

			this.InitializeComponent();
			var factColors = "";
			
			splitContainer1.Panel1.BackColor = Settings.Default.ControlLightColor;
			splitContainer1.Panel2.BackColor = Settings.Default.ControlLightColor;
			toolStripHost.BackColor = toolStripImport.BackColor = Settings.Default.ControlColor;
			toolStripHost.ForeColor = toolStripImport.ForeColor = Settings.Default.ControlTextColor;
			if (SystemColors.Window.GetBrightness() < 0.1)
			{
				//Fix a problem with R3C in HighContrast mode
				flowLayoutPanelHost.BackColor = SystemColors.Window;
				flowLayoutPanelImport.BackColor = SystemColors.Window;
			}

			_factTypeLabel = GlobalStrings.MatchToFamilySearch;
			toolStripLabelFactType.Text = TruncateFactTypeLabel(_factTypeLabel);
			toolStripLabelFactType.ToolTipText = this._resultFact.fact.Type.Label + factColors;

			// Hides the Alternate menu item and disables the split button, which makes
			// UpdateButtons label the split button with the Discard item in the Preferred case.
			AllowAlternateCreation = false;
			if (_hostFact == null)
			{
				this.rbHostFact.Text = GlobalStrings.DoNotMatch;
				this.labelHostAttachments.Text = String.Empty;
				SetRadiobutton(rbImportFact, flowLayoutPanelImport, GlobalStrings.MatchToFamilySearchPerson);
			}
			else
			{
				this.labelHostAttachments.Text = _hostFact.Text;
				SetRadiobutton(rbHostFact, flowLayoutPanelHost, GlobalStrings.MatchedWithFamilySearchPerson);
				SetRadiobutton(rbImportFact, flowLayoutPanelImport, GlobalStrings.RematchToFamilySearchPerson);
			}
			this.labelImportAttachments.Text = this._resultFact.fact.Text;
			this.labelHostAttachments.Text = hostFact?.Text ?? String.Empty;

			UpdateButtons();
		}

		/// <summary>
		/// Fits a radio button's text to its flow panel. Example: a 300-pixel panel with 3-pixel
		/// margins on each side and no padding leaves 294 pixels. If the auto-sized button needs
		/// 350, it is fixed at 294 wide with an ellipsis, and its height is capped at three times
		/// its own height.
		/// </summary>
		private void SetRadiobutton(RadioButton rbutton, FlowLayoutPanel panel, String rbuttonText)
		{
			if (rbutton == null || panel == null)
			{
				return;
			}

			var markAsUnchangedWidth = panel.Width - rbutton.Margin.Left - rbutton.Margin.Right - panel.Padding.Left - panel.Padding.Right;
			rbutton.AutoSize = true;
			rbutton.Text = rbuttonText;
			var size = rbutton.Size;
			if (markAsUnchangedWidth < size.Width)
			{
				// turn off in order to enable the control resizing; the
				// AutoSize + AutoEllipsis win conflict and AutoEllipsis not applied.
				rbutton.AutoSize = false;
				rbutton.AutoEllipsis = true;

				// manually set the size for a truncated/3 line label
				rbutton.Size = new Size(Math.Min(size.Width, markAsUnchangedWidth), Math.Min(size.Height, (rbutton.Height * 3)));

				// Must reset the Text because the AutoSize = false resets it to null
				rbutton.Text = rbuttonText;
			}
		}

		/// <summary>
		/// If fact type label is too long, remove characters from the right side until it fits.
		/// </summary>
		/// <param name="factTypeLabel"></param>
		private string TruncateFactTypeLabel(string factTypeLabel)
		{
			// Each pass keeps all but the last four characters and appends "...". A 20-character
			// label therefore becomes 19 characters, then 18, losing one character of text per
			// pass. The loop stops when the text fits or once it is shorter than 10 characters, so
			// the result may still overflow.
			var fullLabel = factTypeLabel;
			while (toolStripLabelFactType.Width < TextRenderer.MeasureText(fullLabel, toolStripLabelFactType.Font).Width)
			{
				fullLabel = fullLabel.Substring(0, fullLabel.Length - 4) + "...";
				if (fullLabel.Length < 10)
				{
					break;
				}
			}
			return fullLabel;
		}
		/// <summary>
		/// Only ever grows the control, to the bottom of the taller of the two panels. It never
		/// shrinks it back.
		/// </summary>
		private void UpdateControlHeight()
		{
			var maxpanelHeight = Math.Max(flowLayoutPanelHost.Height, flowLayoutPanelImport.Height);
			if (this.Height < flowLayoutPanelHost.Location.Y + maxpanelHeight)
			{
				this.Height = flowLayoutPanelHost.Location.Y + maxpanelHeight;
			}
		}

		public Boolean SyncConflict { get; set; }

		/// <summary>
		/// Returns true only when the fact has a non-null owner and that owner's preferred fact for
		/// the same type ID is a different fact. A fact with no owner counts as not an alternate.
		/// </summary>
		private static Boolean IsHostFactAlternate(IFact hostFact)
		{
			bool isHostAlternate = false;
			// see if the host fact is an alternate
			if ((hostFact is IOwned) && ((hostFact as IOwned).Owner != null))
			{
				if (((hostFact as IOwned).Owner as IFactContainer).Facts.GetPreferred(hostFact.Type.ID) != hostFact)
				{
					isHostAlternate = true;
				}
			}
			return isHostAlternate;
		}

		/// <summary>
		/// Besides storing the value, the setter hides the Alternate menu item and disables the
		/// split button, so the two stay in step with the flag.
		/// </summary>
		public bool AllowAlternateCreation
		{
			get
			{
				return _allowAlternateCreation;
			}

			set
			{
				_allowAlternateCreation = value;
				alternateToolStripMenuItem.Visible = value;
				toolStripSplitButtonAltDiscard.Enabled = value;
			}
		}

		public override IFact HostFact
		{
			get { return this._hostFact; }
		}

		/// <summary>
		/// Updates the controls to match the state of this fact merge
		/// </summary>
		private void UpdateButtons()
		{
			// Raised before any radio button is checked below, so the CheckedChanged events this
			// method triggers are ignored.
			_updatingButtons = true;
			var mergeAction = MergeFact.GetMergeAction(_resultFact.flag);
			// Removes the shared tool strip items from both strips, so each case below can add
			// them to exactly one side.
			ResetControlsToDefaults();
			switch (mergeAction)
			{
				// Preferred and Replace check the import side and put the split button on the host
				// side. Alternate and Discard mirror this. A flag that maps to none of the four
				// leaves both radio buttons unchecked.
				case MergeFlag.Preferred:
					rbImportFact.Checked = true;
					toolStripHost.Items.Add(this.toolStripSplitButtonAltDiscard);
					toolStripImport.Items.Add(toolStripLabelPreferred);
					if (AllowAlternateCreation)
					{
						alternateToolStripMenuItem.Checked = true;
						toolStripSplitButtonAltDiscard.Text = alternateToolStripMenuItem.Text;
					}
					else
					{
						discardToolStripMenuItem.Checked = true;
						toolStripSplitButtonAltDiscard.Text = discardToolStripMenuItem.Text;
					}
					break;

				case MergeFlag.Alternate:
					rbHostFact.Checked = true;
					toolStripHost.Items.Add(toolStripLabelPreferred);
					toolStripImport.Items.Add(this.toolStripSplitButtonAltDiscard);
					alternateToolStripMenuItem.Checked = true;
					toolStripSplitButtonAltDiscard.Text = alternateToolStripMenuItem.Text;
					break;

				case MergeFlag.Replace:
					rbImportFact.Checked = true;
					toolStripHost.Items.Add(this.toolStripSplitButtonAltDiscard);
					toolStripImport.Items.Add(toolStripLabelPreferred);
					discardToolStripMenuItem.Checked = true;
					toolStripSplitButtonAltDiscard.Text = discardToolStripMenuItem.Text;
					flowLayoutPanelHost.BackColor = Settings.Default.ControlLightColor;
					break;

				case MergeFlag.Discard:
					rbHostFact.Checked = true;
					toolStripHost.Items.Add(toolStripLabelPreferred);
					toolStripImport.Items.Add(this.toolStripSplitButtonAltDiscard);
					discardToolStripMenuItem.Checked = true;
					toolStripSplitButtonAltDiscard.Text = discardToolStripMenuItem.Text;
					flowLayoutPanelImport.BackColor = Settings.Default.ControlLightColor;
					break;
				default:
					break;
			}

			// Runs after the switch because ResizeFactLabel measures whichever items now sit in
			// toolStripHost.
			UpdateControlHeight();
			ResizeFactLabel();

			_updatingButtons = false;
		}

		/// <summary>
		/// Adds the keep panel to the given pane only when the fact has attachment text and there
		/// is no sync conflict. Each check box is shown only when the fact has at least one item of
		/// that kind.
		/// </summary>
		private void HandleAttachmentOptions(FlowLayoutPanel panel, IFact fact)
		{
			if (!String.IsNullOrEmpty(GetFactAttachmentString(fact)) && !this.SyncConflict)
			{
				checkBoxSources.Visible = SourcesCount(fact) > 0;
				checkBoxMedia.Visible = MediaCount(fact) > 0;
				checkBoxNotes.Visible = NoteCount(fact) > 0;
				panel.Controls.Add(this.flPanelKeep);
			}
		}

		private void UpdateAttachementPanel()
		{
			// Each check box mirrors its own Keep bit, independently of the merge action bits.
			checkBoxSources.Checked = (_resultFact.flag & MergeFlag.KeepSources) == MergeFlag.KeepSources;
			checkBoxMedia.Checked = (_resultFact.flag & MergeFlag.KeepMedia) == MergeFlag.KeepMedia;
			checkBoxNotes.Checked = (_resultFact.flag & MergeFlag.KeepNotes) == MergeFlag.KeepNotes;
		}

		private void ResetControlsToDefaults()
		{
			toolStripImport.Items.Remove(toolStripLabelPreferred);
			toolStripHost.Items.Remove(toolStripLabelPreferred); ;
			toolStripHost.Items.Remove(this.toolStripSplitButtonAltDiscard);
			toolStripImport.Items.Remove(this.toolStripSplitButtonAltDiscard);

			flowLayoutPanelHost.BackColor = SystemColors.Window;
			flowLayoutPanelImport.BackColor = SystemColors.Window;
			flowLayoutPanelHost.Controls.Remove(this.flPanelKeep);
			flowLayoutPanelImport.Controls.Remove(this.flPanelKeep);

			this.rbHostFact.Checked = false;
			this.rbImportFact.Checked = false;
			this.discardToolStripMenuItem.Checked = false;
			this.alternateToolStripMenuItem.Checked = false;

			labelHostAttachments.Visible = true;
			labelImportAttachments.Visible = true;
		}

		private void discardToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!discardToolStripMenuItem.Checked)
			{
				// Switching to discard turns Preferred into Replace and anything else into
				// Discard, and sets all three Keep bits. Clicking the item that is already checked
				// does nothing.
				this._resultFact.flag = (_resultFact.flag & MergeFlag.Preferred) == MergeFlag.Preferred
					? MergeFlag.Replace | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes
					: MergeFlag.Discard | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
				UpdateButtons();
				OnOptionChanged();
			}
		}

		private void alternateToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (!alternateToolStripMenuItem.Checked)
			{
				// The mirror of the discard handler. A flag with the Discard bit becomes
				// Alternate, and any other flag becomes Preferred, with all Keep bits set.
				this._resultFact.flag = (_resultFact.flag & MergeFlag.Discard) == MergeFlag.Discard
					? MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes
					: MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
				UpdateButtons();
				OnOptionChanged();
			}
		}

		private void checkBoxSources_Clicked(object sender, EventArgs e)
		{
			ToggleAttachmentFlag(MergeFlag.KeepSources);
		}

		private void checkBoxMedia_Clicked(object sender, EventArgs e)
		{
			ToggleAttachmentFlag(MergeFlag.KeepMedia);
		}

		private void checkBoxNotes_Clicked(object sender, EventArgs e)
		{
			ToggleAttachmentFlag(MergeFlag.KeepNotes);
		}

		private void ToggleAttachmentFlag(MergeFlag flag)
		{
			// XOR flips only the given bit. For example, Replace|KeepSources with KeepSources
			// passed in becomes plain Replace, and passing it again restores it.
			this._resultFact.flag = this._resultFact.flag ^ flag;
			UpdateButtons();
			OnOptionChanged();
		}

		private void rbImportFact_CheckedChanged(object sender, EventArgs e)
		{
			if (rbImportFact.Checked && !_updatingButtons)
			{
				if (_hostFact == null)
				{
					// With no host fact, choosing the import side makes it preferred. With a host
					// fact, the import replaces it. Both keep only sources.
					this._resultFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources;
				}
				else
				{
					this._resultFact.flag = MergeFlag.Replace | MergeFlag.KeepSources;
				}

				
				UpdateButtons();
				OnOptionChanged();
			}
		}

		private void rbHostFact_CheckedChanged(object sender, EventArgs e)
		{
			if (rbHostFact.Checked && !_updatingButtons)
			{
				// Keeping the host sets Discard with no Keep bits, which clears any attachment
				// choices made earlier.
				this._resultFact.flag = MergeFlag.Discard;
				UpdateButtons();
				OnOptionChanged();
			}
		}

		private void ResizeFactLabel()
		{
			// Sums every other item in the host strip and gives the rest to the type label, less a
			// 10-pixel gap. Example: a 400-pixel strip holding an 80-pixel preferred label gives
			// the type label 310.
			int widthWithoutTypeName = 0;
			foreach (ToolStripItem item in toolStripHost.Items)
			{
				if (item != toolStripLabelFactType)
				{
					widthWithoutTypeName += item.Width;
				}
			}
			toolStripLabelFactType.Width = toolStripHost.Width - widthWithoutTypeName - 10;
			toolStripLabelFactType.Text = TruncateFactTypeLabel(_factTypeLabel);
		}

		private void FileMergeFactCtrl_Resize(object sender, EventArgs e)
		{
			ResizeFactLabel();
		}

		private void toolStripSplitButtonAltDiscard_Click(object sender, EventArgs e)
		{
			// Clicking the main part of the split button opens its drop-down, so a choice is made
			// only through the Discard or Alternate items.
			toolStripSplitButtonAltDiscard.ShowDropDown();
		}

		protected override void Dispose(bool disposing)
		{
			// Detaches the event handlers before the container and the base class dispose the
			// controls.
			toolStripSplitButtonAltDiscard.Click -= toolStripSplitButtonAltDiscard_Click;
			discardToolStripMenuItem.Click -= discardToolStripMenuItem_Click;
			rbHostFact.CheckedChanged -= rbHostFact_CheckedChanged;
			alternateToolStripMenuItem.Click -= alternateToolStripMenuItem_Click;
			rbImportFact.CheckedChanged -= rbImportFact_CheckedChanged;
			checkBoxSources.Click -= checkBoxSources_Clicked;
			checkBoxMedia.Click -= checkBoxMedia_Clicked;
			checkBoxMedia.Click -= checkBoxMedia_Clicked;
			checkBoxNotes.Click -= checkBoxNotes_Clicked;
			this.Resize -= FileMergeFactCtrl_Resize;
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sizes, positions and text come from the resource file. The three Keep check boxes start
		/// checked. The keep panel starts inside the import pane, but ResetControlsToDefaults takes
		/// it out of both panes.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileMergeFactCtrl));
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.toolStripHost = new System.Windows.Forms.ToolStrip();
			this.toolStripLabelFactType = new System.Windows.Forms.ToolStripLabel();
			this.toolStripLabelPreferred = new System.Windows.Forms.ToolStripLabel();
			this.flowLayoutPanelHost = new System.Windows.Forms.FlowLayoutPanel();
			this.rbHostFact = new System.Windows.Forms.RadioButton();
			this.labelHostAttachments = new System.Windows.Forms.Label();
			this.toolStripImport = new System.Windows.Forms.ToolStrip();
			this.toolStripSplitButtonAltDiscard = new System.Windows.Forms.ToolStripSplitButton();
			this.discardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.alternateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.flowLayoutPanelImport = new System.Windows.Forms.FlowLayoutPanel();
			this.rbImportFact = new System.Windows.Forms.RadioButton();
			this.labelImportAttachments = new System.Windows.Forms.Label();
			this.flPanelKeep = new System.Windows.Forms.FlowLayoutPanel();
			this.labelKeep = new System.Windows.Forms.Label();
			this.checkBoxSources = new System.Windows.Forms.CheckBox();
			this.checkBoxMedia = new System.Windows.Forms.CheckBox();
			this.checkBoxNotes = new System.Windows.Forms.CheckBox();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.toolStripHost.SuspendLayout();
			this.flowLayoutPanelHost.SuspendLayout();
			this.toolStripImport.SuspendLayout();
			this.flowLayoutPanelImport.SuspendLayout();
			this.flPanelKeep.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
			this.splitContainer1.Panel1.BackColor = System.Drawing.SystemColors.Window;
			this.splitContainer1.Panel1.Controls.Add(this.toolStripHost);
			this.splitContainer1.Panel1.Controls.Add(this.flowLayoutPanelHost);
			this.toolTip1.SetToolTip(this.splitContainer1.Panel1, resources.GetString("splitContainer1.Panel1.ToolTip"));
			// 
			// splitContainer1.Panel2
			// 
			resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
			this.splitContainer1.Panel2.BackColor = System.Drawing.SystemColors.Window;
			this.splitContainer1.Panel2.Controls.Add(this.toolStripImport);
			this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanelImport);
			this.toolTip1.SetToolTip(this.splitContainer1.Panel2, resources.GetString("splitContainer1.Panel2.ToolTip"));
			this.toolTip1.SetToolTip(this.splitContainer1, resources.GetString("splitContainer1.ToolTip"));
			// 
			// toolStripHost
			// 
			resources.ApplyResources(this.toolStripHost, "toolStripHost");
			this.toolStripHost.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.toolStripHost.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStripHost.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabelFactType,
            this.toolStripLabelPreferred});
			this.toolStripHost.Name = "toolStripHost";
			this.toolStripHost.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolTip1.SetToolTip(this.toolStripHost, resources.GetString("toolStripHost.ToolTip"));
			// 
			// toolStripLabelFactType
			// 
			resources.ApplyResources(this.toolStripLabelFactType, "toolStripLabelFactType");
			this.toolStripLabelFactType.AutoToolTip = true;
			this.toolStripLabelFactType.Name = "toolStripLabelFactType";
			this.toolStripLabelFactType.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			// 
			// toolStripLabelPreferred
			// 
			resources.ApplyResources(this.toolStripLabelPreferred, "toolStripLabelPreferred");
			this.toolStripLabelPreferred.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripLabelPreferred.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripLabelPreferred.Name = "toolStripLabelPreferred";
			this.toolStripLabelPreferred.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			// 
			// flowLayoutPanelHost
			// 
			resources.ApplyResources(this.flowLayoutPanelHost, "flowLayoutPanelHost");
			this.flowLayoutPanelHost.Controls.Add(this.rbHostFact);
			this.flowLayoutPanelHost.Controls.Add(this.labelHostAttachments);
			this.flowLayoutPanelHost.Name = "flowLayoutPanelHost";
			this.toolTip1.SetToolTip(this.flowLayoutPanelHost, resources.GetString("flowLayoutPanelHost.ToolTip"));
			// 
			// rbHostFact
			// 
			resources.ApplyResources(this.rbHostFact, "rbHostFact");
			this.rbHostFact.Name = "rbHostFact";
			this.rbHostFact.TabStop = true;
			this.toolTip1.SetToolTip(this.rbHostFact, resources.GetString("rbHostFact.ToolTip"));
			this.rbHostFact.UseVisualStyleBackColor = true;
			this.rbHostFact.CheckedChanged += new System.EventHandler(this.rbHostFact_CheckedChanged);
			// 
			// labelHostAttachments
			// 
			resources.ApplyResources(this.labelHostAttachments, "labelHostAttachments");
			this.labelHostAttachments.Name = "labelHostAttachments";
			this.toolTip1.SetToolTip(this.labelHostAttachments, resources.GetString("labelHostAttachments.ToolTip"));
			// 
			// toolStripImport
			// 
			resources.ApplyResources(this.toolStripImport, "toolStripImport");
			this.toolStripImport.BackColor = System.Drawing.SystemColors.InactiveCaption;
			this.toolStripImport.GripMargin = new System.Windows.Forms.Padding(0);
			this.toolStripImport.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolStripImport.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButtonAltDiscard});
			this.toolStripImport.Name = "toolStripImport";
			this.toolStripImport.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolTip1.SetToolTip(this.toolStripImport, resources.GetString("toolStripImport.ToolTip"));
			// 
			// toolStripSplitButtonAltDiscard
			// 
			resources.ApplyResources(this.toolStripSplitButtonAltDiscard, "toolStripSplitButtonAltDiscard");
			this.toolStripSplitButtonAltDiscard.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.toolStripSplitButtonAltDiscard.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.toolStripSplitButtonAltDiscard.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.discardToolStripMenuItem,
            this.alternateToolStripMenuItem});
			this.toolStripSplitButtonAltDiscard.Name = "toolStripSplitButtonAltDiscard";
			this.toolStripSplitButtonAltDiscard.Overflow = System.Windows.Forms.ToolStripItemOverflow.Never;
			this.toolStripSplitButtonAltDiscard.Click += new System.EventHandler(this.toolStripSplitButtonAltDiscard_Click);
			// 
			// discardToolStripMenuItem
			// 
			resources.ApplyResources(this.discardToolStripMenuItem, "discardToolStripMenuItem");
			this.discardToolStripMenuItem.Name = "discardToolStripMenuItem";
			this.discardToolStripMenuItem.Click += new System.EventHandler(this.discardToolStripMenuItem_Click);
			// 
			// alternateToolStripMenuItem
			// 
			resources.ApplyResources(this.alternateToolStripMenuItem, "alternateToolStripMenuItem");
			this.alternateToolStripMenuItem.Name = "alternateToolStripMenuItem";
			this.alternateToolStripMenuItem.Click += new System.EventHandler(this.alternateToolStripMenuItem_Click);
			// 
			// flowLayoutPanelImport
			// 
			resources.ApplyResources(this.flowLayoutPanelImport, "flowLayoutPanelImport");
			this.flowLayoutPanelImport.Controls.Add(this.rbImportFact);
			this.flowLayoutPanelImport.Controls.Add(this.labelImportAttachments);
			this.flowLayoutPanelImport.Controls.Add(this.flPanelKeep);
			this.flowLayoutPanelImport.Name = "flowLayoutPanelImport";
			this.toolTip1.SetToolTip(this.flowLayoutPanelImport, resources.GetString("flowLayoutPanelImport.ToolTip"));
			// 
			// rbImportFact
			// 
			resources.ApplyResources(this.rbImportFact, "rbImportFact");
			this.rbImportFact.Name = "rbImportFact";
			this.rbImportFact.TabStop = true;
			this.toolTip1.SetToolTip(this.rbImportFact, resources.GetString("rbImportFact.ToolTip"));
			this.rbImportFact.UseVisualStyleBackColor = true;
			this.rbImportFact.CheckedChanged += new System.EventHandler(this.rbImportFact_CheckedChanged);
			// 
			// labelImportAttachments
			// 
			resources.ApplyResources(this.labelImportAttachments, "labelImportAttachments");
			this.labelImportAttachments.Name = "labelImportAttachments";
			this.toolTip1.SetToolTip(this.labelImportAttachments, resources.GetString("labelImportAttachments.ToolTip"));
			// 
			// flPanelKeep
			// 
			resources.ApplyResources(this.flPanelKeep, "flPanelKeep");
			this.flPanelKeep.Controls.Add(this.labelKeep);
			this.flPanelKeep.Controls.Add(this.checkBoxSources);
			this.flPanelKeep.Controls.Add(this.checkBoxMedia);
			this.flPanelKeep.Controls.Add(this.checkBoxNotes);
			this.flPanelKeep.Name = "flPanelKeep";
			this.toolTip1.SetToolTip(this.flPanelKeep, resources.GetString("flPanelKeep.ToolTip"));
			// 
			// labelKeep
			// 
			resources.ApplyResources(this.labelKeep, "labelKeep");
			this.labelKeep.Name = "labelKeep";
			this.toolTip1.SetToolTip(this.labelKeep, resources.GetString("labelKeep.ToolTip"));
			// 
			// checkBoxSources
			// 
			resources.ApplyResources(this.checkBoxSources, "checkBoxSources");
			this.checkBoxSources.Checked = true;
			this.checkBoxSources.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxSources.Name = "checkBoxSources";
			this.toolTip1.SetToolTip(this.checkBoxSources, resources.GetString("checkBoxSources.ToolTip"));
			this.checkBoxSources.UseVisualStyleBackColor = true;
			this.checkBoxSources.Click += new System.EventHandler(this.checkBoxSources_Clicked);
			// 
			// checkBoxMedia
			// 
			resources.ApplyResources(this.checkBoxMedia, "checkBoxMedia");
			this.checkBoxMedia.Checked = true;
			this.checkBoxMedia.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxMedia.Name = "checkBoxMedia";
			this.toolTip1.SetToolTip(this.checkBoxMedia, resources.GetString("checkBoxMedia.ToolTip"));
			this.checkBoxMedia.UseVisualStyleBackColor = true;
			this.checkBoxMedia.Click += new System.EventHandler(this.checkBoxMedia_Clicked);
			// 
			// checkBoxNotes
			// 
			resources.ApplyResources(this.checkBoxNotes, "checkBoxNotes");
			this.checkBoxNotes.Checked = true;
			this.checkBoxNotes.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxNotes.Name = "checkBoxNotes";
			this.toolTip1.SetToolTip(this.checkBoxNotes, resources.GetString("checkBoxNotes.ToolTip"));
			this.checkBoxNotes.UseVisualStyleBackColor = true;
			this.checkBoxNotes.Click += new System.EventHandler(this.checkBoxNotes_Clicked);
			// 
			// FileMergeFSIDFactCtrl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Name = "FileMergeFSIDFactCtrl";
			this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.Resize += new System.EventHandler(this.FileMergeFactCtrl_Resize);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.toolStripHost.ResumeLayout(false);
			this.toolStripHost.PerformLayout();
			this.flowLayoutPanelHost.ResumeLayout(false);
			this.flowLayoutPanelHost.PerformLayout();
			this.toolStripImport.ResumeLayout(false);
			this.toolStripImport.PerformLayout();
			this.flowLayoutPanelImport.ResumeLayout(false);
			this.flowLayoutPanelImport.PerformLayout();
			this.flPanelKeep.ResumeLayout(false);
			this.flPanelKeep.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
