namespace FTM.Research
{
    partial class ResearchFactsView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResearchFactsView));
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tlpScrapedData = new System.Windows.Forms.TableLayoutPanel();
            this.ctlError = new FTM.Research.Views.ErrorControl();
            this.ctlWait = new FTM.UI.Common.WaitControl();
            this.lblCopyrightIcon = new System.Windows.Forms.Label();
            this.lblCopyrightWarning = new System.Windows.Forms.Label();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tlpProjectPersonData = new System.Windows.Forms.TableLayoutPanel();
            this.labelDivider = new System.Windows.Forms.Label();
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.helpProvider.SetHelpKeyword(this.splitContainer1, resources.GetString("splitContainer1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.splitContainer1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("splitContainer1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.splitContainer1, resources.GetString("splitContainer1.HelpString"));
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.panel1);
            this.helpProvider.SetHelpKeyword(this.splitContainer1.Panel1, resources.GetString("splitContainer1.Panel1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.splitContainer1.Panel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("splitContainer1.Panel1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.splitContainer1.Panel1, resources.GetString("splitContainer1.Panel1.HelpString"));
            this.helpProvider.SetShowHelp(this.splitContainer1.Panel1, ((bool)(resources.GetObject("splitContainer1.Panel1.ShowHelp"))));
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.Controls.Add(this.lblCopyrightIcon);
            this.splitContainer1.Panel2.Controls.Add(this.lblCopyrightWarning);
            this.helpProvider.SetHelpKeyword(this.splitContainer1.Panel2, resources.GetString("splitContainer1.Panel2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.splitContainer1.Panel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("splitContainer1.Panel2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.splitContainer1.Panel2, resources.GetString("splitContainer1.Panel2.HelpString"));
            this.helpProvider.SetShowHelp(this.splitContainer1.Panel2, ((bool)(resources.GetObject("splitContainer1.Panel2.ShowHelp"))));
            this.helpProvider.SetShowHelp(this.splitContainer1, ((bool)(resources.GetObject("splitContainer1.ShowHelp"))));
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.tlpScrapedData);
            this.panel1.Controls.Add(this.ctlError);
            this.panel1.Controls.Add(this.ctlWait);
            this.helpProvider.SetHelpKeyword(this.panel1, resources.GetString("panel1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.panel1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.panel1, resources.GetString("panel1.HelpString"));
            this.panel1.Name = "panel1";
            this.helpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
            // 
            // tlpScrapedData
            // 
            resources.ApplyResources(this.tlpScrapedData, "tlpScrapedData");
            this.helpProvider.SetHelpKeyword(this.tlpScrapedData, resources.GetString("tlpScrapedData.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tlpScrapedData, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tlpScrapedData.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tlpScrapedData, resources.GetString("tlpScrapedData.HelpString"));
            this.tlpScrapedData.Name = "tlpScrapedData";
            this.helpProvider.SetShowHelp(this.tlpScrapedData, ((bool)(resources.GetObject("tlpScrapedData.ShowHelp"))));
            // 
            // ctlError
            // 
            resources.ApplyResources(this.ctlError, "ctlError");
            this.ctlError.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.ctlError.CausesValidation = false;
            this.helpProvider.SetHelpKeyword(this.ctlError, resources.GetString("ctlError.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.ctlError, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("ctlError.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.ctlError, resources.GetString("ctlError.HelpString"));
            this.ctlError.Name = "ctlError";
            this.helpProvider.SetShowHelp(this.ctlError, ((bool)(resources.GetObject("ctlError.ShowHelp"))));
            // 
            // ctlWait
            // 
            resources.ApplyResources(this.ctlWait, "ctlWait");
            this.ctlWait.AutoValidate = System.Windows.Forms.AutoValidate.Disable;
            this.ctlWait.CausesValidation = false;
            this.helpProvider.SetHelpKeyword(this.ctlWait, resources.GetString("ctlWait.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.ctlWait, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("ctlWait.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.ctlWait, resources.GetString("ctlWait.HelpString"));
            this.ctlWait.Name = "ctlWait";
            this.helpProvider.SetShowHelp(this.ctlWait, ((bool)(resources.GetObject("ctlWait.ShowHelp"))));
            // 
            // lblCopyrightIcon
            // 
            resources.ApplyResources(this.lblCopyrightIcon, "lblCopyrightIcon");
            this.helpProvider.SetHelpKeyword(this.lblCopyrightIcon, resources.GetString("lblCopyrightIcon.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.lblCopyrightIcon, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lblCopyrightIcon.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.lblCopyrightIcon, resources.GetString("lblCopyrightIcon.HelpString"));
            this.lblCopyrightIcon.Name = "lblCopyrightIcon";
            this.helpProvider.SetShowHelp(this.lblCopyrightIcon, ((bool)(resources.GetObject("lblCopyrightIcon.ShowHelp"))));
            // 
            // lblCopyrightWarning
            // 
            resources.ApplyResources(this.lblCopyrightWarning, "lblCopyrightWarning");
            this.lblCopyrightWarning.AutoEllipsis = true;
            this.helpProvider.SetHelpKeyword(this.lblCopyrightWarning, resources.GetString("lblCopyrightWarning.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.lblCopyrightWarning, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lblCopyrightWarning.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.lblCopyrightWarning, resources.GetString("lblCopyrightWarning.HelpString"));
            this.lblCopyrightWarning.Name = "lblCopyrightWarning";
            this.helpProvider.SetShowHelp(this.lblCopyrightWarning, ((bool)(resources.GetObject("lblCopyrightWarning.ShowHelp"))));
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.BackColor = System.Drawing.SystemColors.Window;
            this.tableLayoutPanel2.Controls.Add(this.splitContainer1, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel2, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.labelDivider, 1, 0);
            this.helpProvider.SetHelpKeyword(this.tableLayoutPanel2, resources.GetString("tableLayoutPanel2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tableLayoutPanel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tableLayoutPanel2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tableLayoutPanel2, resources.GetString("tableLayoutPanel2.HelpString"));
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.helpProvider.SetShowHelp(this.tableLayoutPanel2, ((bool)(resources.GetObject("tableLayoutPanel2.ShowHelp"))));
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.tlpProjectPersonData);
            this.helpProvider.SetHelpKeyword(this.panel2, resources.GetString("panel2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.panel2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("panel2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.panel2, resources.GetString("panel2.HelpString"));
            this.panel2.Name = "panel2";
            this.helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
            // 
            // tlpProjectPersonData
            // 
            resources.ApplyResources(this.tlpProjectPersonData, "tlpProjectPersonData");
            this.helpProvider.SetHelpKeyword(this.tlpProjectPersonData, resources.GetString("tlpProjectPersonData.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.tlpProjectPersonData, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("tlpProjectPersonData.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.tlpProjectPersonData, resources.GetString("tlpProjectPersonData.HelpString"));
            this.tlpProjectPersonData.Name = "tlpProjectPersonData";
            this.helpProvider.SetShowHelp(this.tlpProjectPersonData, ((bool)(resources.GetObject("tlpProjectPersonData.ShowHelp"))));
            // 
            // labelDivider
            // 
            resources.ApplyResources(this.labelDivider, "labelDivider");
            this.labelDivider.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.labelDivider.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.helpProvider.SetHelpKeyword(this.labelDivider, resources.GetString("labelDivider.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelDivider, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelDivider.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelDivider, resources.GetString("labelDivider.HelpString"));
            this.labelDivider.Name = "labelDivider";
            this.helpProvider.SetShowHelp(this.labelDivider, ((bool)(resources.GetObject("labelDivider.ShowHelp"))));
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // ResearchFactsView
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.tableLayoutPanel2);
            this.FixResize = true;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "ResearchFactsView";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tlpProjectPersonData;
        private System.Windows.Forms.TableLayoutPanel tlpScrapedData;
        private System.Windows.Forms.Label labelDivider;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private FTM.UI.Common.WaitControl ctlWait;
        private FTM.Research.Views.ErrorControl ctlError;
        private System.Windows.Forms.HelpProvider helpProvider;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.Label lblCopyrightIcon;
        private System.Windows.Forms.Label lblCopyrightWarning;
    }
}
