namespace FTM.Research
{
    partial class SourceDisplayControl
    {
        private System.ComponentModel.IContainer components = null;

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SourceDisplayControl));
            this.lblText = new System.Windows.Forms.Label();
            this.divider = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblText
            // 
            resources.ApplyResources(this.lblText, "lblText");
            this.lblText.Name = "lblText";
            this.toolTip.SetToolTip(this.lblText, resources.GetString("lblText.ToolTip"));
            this.lblText.UseMnemonic = false;
            this.lblText.Click += new System.EventHandler(this.Control_Click);
            this.lblText.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Control_DoubleClick);
            // 
            // divider
            // 
            resources.ApplyResources(this.divider, "divider");
            this.divider.BackColor = System.Drawing.Color.Silver;
            this.divider.Name = "divider";
            this.toolTip.SetToolTip(this.divider, resources.GetString("divider.ToolTip"));
            this.divider.Click += new System.EventHandler(this.Control_Click);
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 0;
            this.toolTip.ReshowDelay = 0;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.lblText, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.toolTip.SetToolTip(this.tableLayoutPanel1, resources.GetString("tableLayoutPanel1.ToolTip"));
            this.tableLayoutPanel1.Click += new System.EventHandler(this.Control_Click);
            this.tableLayoutPanel1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Control_DoubleClick);
            this.tableLayoutPanel1.MouseLeave += new System.EventHandler(this.Control_MouseLeave);
            // 
            // SourceDisplayControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.tableLayoutPanel1);
            this.Controls.Add(this.divider);
            this.Name = "SourceDisplayControl";
            this.toolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.Click += new System.EventHandler(this.Control_Click);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.Control_DoubleClick);
            this.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.SourceDisplayControl_PreviewKeyDown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblText;
        private System.Windows.Forms.Label divider;
        private System.Windows.Forms.ToolTip toolTip;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
    }
}
