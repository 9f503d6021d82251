/*
 * Shows web clipping instructions in a framed box under an image, and opens help when any part of
 * it is clicked. The constructor colours the labels and points the help provider at the program's
 * help file. Clicks on the labels and on the control itself all go to one handler, which uses
 * either this control or an assigned help buddy to look up the help topic.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FTM.Shared;
using InstallerLib;

namespace FTM.Research
{
	[ToolboxItem(false)]
	public class ScrapeInstructions : UserControl
	{
        #region Designer Variables

        private IContainer components;
        private HelpProvider helpProvider;
        #endregion

        public ScrapeInstructions()
		{
			InitializeComponent();
            lblTitle.BackColor = Shared.Settings.Default.ControlLightColor;
            lblDivider.BackColor = Shared.Settings.Default.ControlLightColor;
            lblInstructions.BackColor = Shared.Settings.Default.ControlLightColor;
            helpProvider.HelpNamespace = Utils.GetHelpFilePath();
		}

        /// <summary>
        /// Get/Set the help buddy.  This is used when the control is used outside of a parent.  Must force
        /// help to display the control help instead of the parent control help.
        /// </summary>
        private Control _helpControl = null;
        public Control HelpControl
        {
            get { return this._helpControl; }
            set { this._helpControl = value; }
        }

#region user interface event handlers

        /// <summary>
        /// Starter edition always gets its own help. Otherwise, this control's navigator and
        /// keyword registered with helpProvider choose the topic, shown for the help buddy, and
        /// this control is used when no buddy is set.
        /// </summary>
        private void ScrapeInstructions_Click(object sender, EventArgs e)
        {
            if (RegistryManager.IsStarterEdition)
                HelpUtility.ShowHelpStarter();
            else
            {
                Control ctrlHelpBuddy = (this._helpControl == null ? this : this._helpControl);
                Help.ShowHelp(ctrlHelpBuddy, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
            }
        }

        private void ScrapeInstructions_Paint(object sender, PaintEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
            // The frame spans the labels with a 10-pixel margin, from the title's top to 15 pixels
            // below the instructions. For example, Left 20, Width 200, title Top 90 and Bottom 150
            // give (10, 80, 220, 75).
            Rectangle r2 = new Rectangle(
                lblInstructions.Left - 10,
                lblTitle.Top - 10,
                lblInstructions.Width + 20,
                lblInstructions.Bottom - lblTitle.Top + 15);
            using (SolidBrush b = new SolidBrush(Shared.Settings.Default.ControlLightColor))
            {
                e.Graphics.FillRectangle(b, r2);
            }
            using (Pen pen = new Pen(Shared.Settings.Default.ControlDarkColor, 2))
            {
                e.Graphics.DrawRectangle(pen, r2);
            }

            // The image is drawn last, over the fills, at a fixed place and size.
            e.Graphics.DrawImage(Shared.GlobalResources.Web_clipping, 10, 2, 130, 80);
        }

		#endregion

		#region IDispose implementation

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScrapeInstructions));
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.lblTitle = new System.Windows.Forms.Label();
            this.lblDivider = new System.Windows.Forms.Label();
            this.lblInstructions = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.Name = "lblTitle";
            this.helpProvider.SetShowHelp(this.lblTitle, ((bool)(resources.GetObject("lblTitle.ShowHelp"))));
            this.lblTitle.Click += new System.EventHandler(this.ScrapeInstructions_Click);
            // 
            // lblDivider
            // 
            this.lblDivider.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.lblDivider, "lblDivider");
            this.lblDivider.Name = "lblDivider";
            this.helpProvider.SetShowHelp(this.lblDivider, ((bool)(resources.GetObject("lblDivider.ShowHelp"))));
            this.lblDivider.Click += new System.EventHandler(this.ScrapeInstructions_Click);
            // 
            // lblInstructions
            // 
            resources.ApplyResources(this.lblInstructions, "lblInstructions");
            this.lblInstructions.ForeColor = System.Drawing.SystemColors.GrayText;
            this.lblInstructions.Name = "lblInstructions";
            this.helpProvider.SetShowHelp(this.lblInstructions, ((bool)(resources.GetObject("lblInstructions.ShowHelp"))));
            this.lblInstructions.Click += new System.EventHandler(this.ScrapeInstructions_Click);
            // 
            // ScrapeInstructions
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblDivider);
            this.Controls.Add(this.lblInstructions);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "ScrapeInstructions";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Click += new System.EventHandler(this.ScrapeInstructions_Click);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ScrapeInstructions_Paint);
            this.ResumeLayout(false);

		}
        #endregion
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Label lblDivider;
        private System.Windows.Forms.Label lblInstructions;        
	}
}
