/*
 * Shows a read-only summary of a finished import: file name, record counts, errors, elapsed time
 * and records per second. SetData fills the labels before the window is shown. The log button is
 * enabled only when the log file exists and opens that file with the shell. Closing with OK
 * disposes an owning ImportDialog that is already hidden.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.ComponentModel;

using FTM.UI;
using FTM.UI.App;
using FTM.UI.Common;
using FTM.UI.Dialog;
using FTM.Shared;
using FTM.Shared.Controls;


namespace FTM.Research
{
	/// <summary>
	/// Summary description for ImportSummary.
	/// </summary>
	[ToolboxItem( false )]
	public class ImportSummary : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button okButton;
		private FTM.UI.Common.DividerLine dividerLine3;
		private FTM.Shared.Controls.PathLabel importFileLabel;
		private System.Windows.Forms.Button viewLogBtn;
		private System.Windows.Forms.Label labelNoticeSymbol;
		private System.Windows.Forms.Label labelPlaceInfo;
		private FTM.UI.Common.DividerLine dividerLine4;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label errorsLabel;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label timeLabel;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label recordsRateLabel;
		private System.Windows.Forms.Label recordsLabel;
		private System.Windows.Forms.Label sourcesLabel;
		private System.Windows.Forms.Label mediaLabel;
		private System.Windows.Forms.Label familiesLabel;
		private System.Windows.Forms.Label indsLabel;
		private FTM.UI.Common.DividerLine dividerLine2;
		private FTM.UI.Common.DividerLine dividerLine1;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label3;

		/// <summary>
		/// Kept from SetData so that the log button can open the file later.
		/// </summary>
		string logFilename;

		public ImportSummary()
		{
			InitializeComponent();
			labelNoticeSymbol.Image = GlobalResources.place_unknown;
		}

		public void SetData( string importFilename, string logFilename,
							 int numInds, int numFamilies, int numMedia, int numSources, int numRecords, int numErrors,
							 double importTime, TimeSpan timespan )
		{
			this.logFilename = logFilename;

			importFileLabel.Text = importFilename;
			indsLabel.Text = numInds.ToString("N0");
			familiesLabel.Text = numFamilies.ToString("N0");
			mediaLabel.Text = numMedia.ToString("N0");
			sourcesLabel.Text = numSources.ToString("N0");
			recordsLabel.Text = numRecords.ToString("N0");
			errorsLabel.Text = numErrors.ToString("N0");
			// The label's designer text is the format string, so this works only once per window;
			// for example, 12,000 records in 4.0 seconds shows as 3,000.
			recordsRateLabel.Text = String.Format( recordsRateLabel.Text, (importTime > 0 ? (int)(numRecords / importTime) : numRecords).ToString("N0") );

            // A day count goes first only when it is non-zero: 1 day, 2 h, 3 min, 4.005 s reads
            // 1.02:03:04.005, and without the day it reads 02:03:04.005.
            if (timespan.Days > 0)
            {
                timeLabel.Text = String.Format(@"{4}.{0:D2}:{1:D2}:{2:D2}.{3:D3}", timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds, timespan.Days);
            }
            else
            {
                timeLabel.Text = String.Format(@"{0:D2}:{1:D2}:{2:D2}.{3:D3}", timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
            }

			// The button stays in its designer state unless a log path is given and the file
			// exists.
			if( logFilename != null  &&  File.Exists( logFilename ) )
				viewLogBtn.Enabled = true;
		}

		void OnViewLogFile( object sender, EventArgs e )
		{
			if( logFilename != null )
			{
                // Opens the log with the application the shell associates with that file type.
                Process.Start(logFilename);
            }
		}

		void okButton_Click( object sender, System.EventArgs e )
		{
			// Only an owner that is an ImportDialog and no longer visible is disposed; other
			// owners are left alone.
			if( Owner != null  &&  !Owner.Visible )
			{
				ImportDialog dlg = Owner as ImportDialog;
				if( dlg != null ) dlg.Dispose();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportSummary));
            this.label1 = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.dividerLine3 = new FTM.UI.Common.DividerLine();
            this.importFileLabel = new FTM.Shared.Controls.PathLabel();
            this.viewLogBtn = new System.Windows.Forms.Button();
            this.labelNoticeSymbol = new System.Windows.Forms.Label();
            this.labelPlaceInfo = new System.Windows.Forms.Label();
            this.dividerLine4 = new FTM.UI.Common.DividerLine();
            this.label8 = new System.Windows.Forms.Label();
            this.errorsLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.timeLabel = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.recordsRateLabel = new System.Windows.Forms.Label();
            this.recordsLabel = new System.Windows.Forms.Label();
            this.sourcesLabel = new System.Windows.Forms.Label();
            this.mediaLabel = new System.Windows.Forms.Label();
            this.familiesLabel = new System.Windows.Forms.Label();
            this.indsLabel = new System.Windows.Forms.Label();
            this.dividerLine2 = new FTM.UI.Common.DividerLine();
            this.dividerLine1 = new FTM.UI.Common.DividerLine();
            this.label11 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.label1.UseMnemonic = false;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // dividerLine3
            // 
            resources.ApplyResources(this.dividerLine3, "dividerLine3");
            this.dividerLine3.BackColor = System.Drawing.Color.Transparent;
            this.dividerLine3.Name = "dividerLine3";
            this.dividerLine3.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(70)))), ((int)(((byte)(213)))));
            // 
            // importFileLabel
            // 
            resources.ApplyResources(this.importFileLabel, "importFileLabel");
            this.importFileLabel.AutoEllipsis = true;
            this.importFileLabel.Name = "importFileLabel";
            this.importFileLabel.UseMnemonic = false;
            // 
            // viewLogBtn
            // 
            resources.ApplyResources(this.viewLogBtn, "viewLogBtn");
            this.viewLogBtn.Name = "viewLogBtn";
            this.viewLogBtn.UseVisualStyleBackColor = true;
            this.viewLogBtn.Click += new System.EventHandler(this.OnViewLogFile);
            // 
            // labelNoticeSymbol
            // 
            resources.ApplyResources(this.labelNoticeSymbol, "labelNoticeSymbol");
            this.labelNoticeSymbol.Name = "labelNoticeSymbol";
            // 
            // labelPlaceInfo
            // 
            resources.ApplyResources(this.labelPlaceInfo, "labelPlaceInfo");
            this.labelPlaceInfo.Name = "labelPlaceInfo";
            // 
            // dividerLine4
            // 
            resources.ApplyResources(this.dividerLine4, "dividerLine4");
            this.dividerLine4.BackColor = System.Drawing.Color.Transparent;
            this.dividerLine4.Name = "dividerLine4";
            this.dividerLine4.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(70)))), ((int)(((byte)(213)))));
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // errorsLabel
            // 
            resources.ApplyResources(this.errorsLabel, "errorsLabel");
            this.errorsLabel.Name = "errorsLabel";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // timeLabel
            // 
            resources.ApplyResources(this.timeLabel, "timeLabel");
            this.timeLabel.Name = "timeLabel";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // recordsRateLabel
            // 
            resources.ApplyResources(this.recordsRateLabel, "recordsRateLabel");
            this.recordsRateLabel.Name = "recordsRateLabel";
            // 
            // recordsLabel
            // 
            resources.ApplyResources(this.recordsLabel, "recordsLabel");
            this.recordsLabel.Name = "recordsLabel";
            this.recordsLabel.UseMnemonic = false;
            // 
            // sourcesLabel
            // 
            resources.ApplyResources(this.sourcesLabel, "sourcesLabel");
            this.sourcesLabel.Name = "sourcesLabel";
            this.sourcesLabel.UseMnemonic = false;
            // 
            // mediaLabel
            // 
            resources.ApplyResources(this.mediaLabel, "mediaLabel");
            this.mediaLabel.Name = "mediaLabel";
            this.mediaLabel.UseMnemonic = false;
            // 
            // familiesLabel
            // 
            resources.ApplyResources(this.familiesLabel, "familiesLabel");
            this.familiesLabel.Name = "familiesLabel";
            this.familiesLabel.UseMnemonic = false;
            // 
            // indsLabel
            // 
            resources.ApplyResources(this.indsLabel, "indsLabel");
            this.indsLabel.Name = "indsLabel";
            this.indsLabel.UseMnemonic = false;
            // 
            // dividerLine2
            // 
            resources.ApplyResources(this.dividerLine2, "dividerLine2");
            this.dividerLine2.BackColor = System.Drawing.Color.Transparent;
            this.dividerLine2.Name = "dividerLine2";
            this.dividerLine2.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(70)))), ((int)(((byte)(213)))));
            // 
            // dividerLine1
            // 
            resources.ApplyResources(this.dividerLine1, "dividerLine1");
            this.dividerLine1.BackColor = System.Drawing.Color.Transparent;
            this.dividerLine1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.dividerLine1.Name = "dividerLine1";
            this.dividerLine1.TextColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(70)))), ((int)(((byte)(213)))));
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            this.label11.UseMnemonic = false;
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            this.label7.UseMnemonic = false;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            this.label6.UseMnemonic = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            this.label4.UseMnemonic = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            this.label3.UseMnemonic = false;
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.CausesValidation = false;
            this.Controls.Add(this.labelNoticeSymbol);
            this.Controls.Add(this.labelPlaceInfo);
            this.Controls.Add(this.dividerLine4);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.errorsLabel);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.timeLabel);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.recordsRateLabel);
            this.Controls.Add(this.recordsLabel);
            this.Controls.Add(this.sourcesLabel);
            this.Controls.Add(this.mediaLabel);
            this.Controls.Add(this.familiesLabel);
            this.Controls.Add(this.indsLabel);
            this.Controls.Add(this.dividerLine2);
            this.Controls.Add(this.dividerLine1);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.viewLogBtn);
            this.Controls.Add(this.importFileLabel);
            this.Controls.Add(this.dividerLine3);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportSummary";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
