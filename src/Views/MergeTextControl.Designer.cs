namespace FTM.Research.Views
{
    partial class MergeTextControl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeTextControl));
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.rbHost = new System.Windows.Forms.RadioButton();
            this.rbImport = new System.Windows.Forms.RadioButton();
            this.richTextBoxHost = new System.Windows.Forms.RichTextBox();
            this.richTextBoxImport = new System.Windows.Forms.RichTextBox();
            this.rbBoth = new System.Windows.Forms.RadioButton();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
            this.tableLayoutPanel.Controls.Add(this.rbHost, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.rbImport, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.richTextBoxHost, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.richTextBoxImport, 1, 1);
            this.tableLayoutPanel.Controls.Add(this.rbBoth, 0, 2);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            // 
            // rbHost
            // 
            resources.ApplyResources(this.rbHost, "rbHost");
            this.rbHost.Name = "rbHost";
            this.rbHost.CheckedChanged += new System.EventHandler(this.rbHost_CheckedChanged);
            // 
            // rbImport
            // 
            resources.ApplyResources(this.rbImport, "rbImport");
            this.rbImport.Name = "rbImport";
            this.rbImport.CheckedChanged += new System.EventHandler(this.rbImport_CheckedChanged);
            // 
            // richTextBoxHost
            // 
            resources.ApplyResources(this.richTextBoxHost, "richTextBoxHost");
            this.richTextBoxHost.Name = "richTextBoxHost";
            this.richTextBoxHost.ReadOnly = true;
            // 
            // richTextBoxImport
            // 
            resources.ApplyResources(this.richTextBoxImport, "richTextBoxImport");
            this.richTextBoxImport.Name = "richTextBoxImport";
            this.richTextBoxImport.ReadOnly = true;
            // 
            // rbBoth
            // 
            resources.ApplyResources(this.rbBoth, "rbBoth");
            this.tableLayoutPanel.SetColumnSpan(this.rbBoth, 2);
            this.rbBoth.Name = "rbBoth";
            this.rbBoth.CheckedChanged += new System.EventHandler(this.rbBoth_CheckedChanged);
            // 
            // MergeTextControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "MergeTextControl";
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.RadioButton rbHost;
        private System.Windows.Forms.RadioButton rbImport;
        private System.Windows.Forms.RichTextBox richTextBoxHost;
        private System.Windows.Forms.RichTextBox richTextBoxImport;
        private System.Windows.Forms.RadioButton rbBoth;
    }
}
