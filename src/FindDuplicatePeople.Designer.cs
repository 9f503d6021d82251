namespace FTM.Research
{
    partial class FindDuplicatePeople
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_presenter != null)
                {
                    _presenter.Dispose();
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FindDuplicatePeople));
            this.buttonClose = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.Person1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Person2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.MatchScore = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.goToPersonToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removeRowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.compareMergeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonMerge = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.labelTotalMatches = new System.Windows.Forms.Label();
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.helpBtn = new System.Windows.Forms.Button();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.helpProvider.SetHelpKeyword(this.buttonClose, resources.GetString("buttonClose.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonClose, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonClose.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonClose, resources.GetString("buttonClose.HelpString"));
            this.buttonClose.Name = "buttonClose";
            this.helpProvider.SetShowHelp(this.buttonClose, ((bool)(resources.GetObject("buttonClose.ShowHelp"))));
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // dataGridView1
            // 
            resources.ApplyResources(this.dataGridView1, "dataGridView1");
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeRows = false;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Person1,
            this.Person2,
            this.MatchScore});
            this.dataGridView1.ContextMenuStrip = this.contextMenuStrip1;
            this.helpProvider.SetHelpKeyword(this.dataGridView1, resources.GetString("dataGridView1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.dataGridView1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("dataGridView1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.dataGridView1, resources.GetString("dataGridView1.HelpString"));
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.helpProvider.SetShowHelp(this.dataGridView1, ((bool)(resources.GetObject("dataGridView1.ShowHelp"))));
            this.dataGridView1.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            this.dataGridView1.SelectionChanged += new System.EventHandler(this.dataGridView1_SelectionChanged);
            // 
            // Person1
            // 
            resources.ApplyResources(this.Person1, "Person1");
            this.Person1.Name = "Person1";
            this.Person1.ReadOnly = true;
            // 
            // Person2
            // 
            resources.ApplyResources(this.Person2, "Person2");
            this.Person2.Name = "Person2";
            this.Person2.ReadOnly = true;
            this.Person2.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // MatchScore
            // 
            this.MatchScore.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            resources.ApplyResources(this.MatchScore, "MatchScore");
            this.MatchScore.Name = "MatchScore";
            this.MatchScore.ReadOnly = true;
            this.MatchScore.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // contextMenuStrip1
            // 
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.helpProvider.SetHelpKeyword(this.contextMenuStrip1, resources.GetString("contextMenuStrip1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.contextMenuStrip1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("contextMenuStrip1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.contextMenuStrip1, resources.GetString("contextMenuStrip1.HelpString"));
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.goToPersonToolStripMenuItem,
            this.removeRowToolStripMenuItem,
            this.compareMergeToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.helpProvider.SetShowHelp(this.contextMenuStrip1, ((bool)(resources.GetObject("contextMenuStrip1.ShowHelp"))));
            this.contextMenuStrip1.ShowImageMargin = false;
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // goToPersonToolStripMenuItem
            // 
            resources.ApplyResources(this.goToPersonToolStripMenuItem, "goToPersonToolStripMenuItem");
            this.goToPersonToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.goToPersonToolStripMenuItem.Name = "goToPersonToolStripMenuItem";
            this.goToPersonToolStripMenuItem.Click += new System.EventHandler(this.button1_Click);
            // 
            // removeRowToolStripMenuItem
            // 
            resources.ApplyResources(this.removeRowToolStripMenuItem, "removeRowToolStripMenuItem");
            this.removeRowToolStripMenuItem.Name = "removeRowToolStripMenuItem";
            this.removeRowToolStripMenuItem.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // compareMergeToolStripMenuItem
            // 
            resources.ApplyResources(this.compareMergeToolStripMenuItem, "compareMergeToolStripMenuItem");
            this.compareMergeToolStripMenuItem.Name = "compareMergeToolStripMenuItem";
            this.compareMergeToolStripMenuItem.Click += new System.EventHandler(this.buttonMerge_Click);
            // 
            // buttonMerge
            // 
            resources.ApplyResources(this.buttonMerge, "buttonMerge");
            this.helpProvider.SetHelpKeyword(this.buttonMerge, resources.GetString("buttonMerge.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonMerge, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonMerge.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonMerge, resources.GetString("buttonMerge.HelpString"));
            this.buttonMerge.Name = "buttonMerge";
            this.helpProvider.SetShowHelp(this.buttonMerge, ((bool)(resources.GetObject("buttonMerge.ShowHelp"))));
            this.buttonMerge.UseVisualStyleBackColor = true;
            this.buttonMerge.Click += new System.EventHandler(this.buttonMerge_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.helpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // labelTotalMatches
            // 
            resources.ApplyResources(this.labelTotalMatches, "labelTotalMatches");
            this.helpProvider.SetHelpKeyword(this.labelTotalMatches, resources.GetString("labelTotalMatches.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelTotalMatches, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelTotalMatches.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelTotalMatches, resources.GetString("labelTotalMatches.HelpString"));
            this.labelTotalMatches.Name = "labelTotalMatches";
            this.helpProvider.SetShowHelp(this.labelTotalMatches, ((bool)(resources.GetObject("labelTotalMatches.ShowHelp"))));
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // helpBtn
            // 
            resources.ApplyResources(this.helpBtn, "helpBtn");
            this.helpProvider.SetHelpKeyword(this.helpBtn, resources.GetString("helpBtn.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.helpBtn, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("helpBtn.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.helpBtn, resources.GetString("helpBtn.HelpString"));
            this.helpBtn.Name = "helpBtn";
            this.helpProvider.SetShowHelp(this.helpBtn, ((bool)(resources.GetObject("helpBtn.ShowHelp"))));
            this.helpBtn.UseVisualStyleBackColor = true;
            this.helpBtn.Click += new System.EventHandler(this.helpBtn_Click);
            // 
            // buttonRemove
            // 
            resources.ApplyResources(this.buttonRemove, "buttonRemove");
            this.helpProvider.SetHelpKeyword(this.buttonRemove, resources.GetString("buttonRemove.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonRemove, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonRemove.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonRemove, resources.GetString("buttonRemove.HelpString"));
            this.buttonRemove.Name = "buttonRemove";
            this.helpProvider.SetShowHelp(this.buttonRemove, ((bool)(resources.GetObject("buttonRemove.ShowHelp"))));
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.helpProvider.SetHelpKeyword(this.button1, resources.GetString("button1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.button1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("button1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.button1, resources.GetString("button1.HelpString"));
            this.button1.Name = "button1";
            this.helpProvider.SetShowHelp(this.button1, ((bool)(resources.GetObject("button1.ShowHelp"))));
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // FindDuplicatePeople
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.labelTotalMatches);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.helpBtn);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.buttonMerge);
            this.Controls.Add(this.buttonClose);
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.Name = "FindDuplicatePeople";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FindDuplicatePeople_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.Button buttonMerge;
        private System.Windows.Forms.DataGridViewTextBoxColumn Person1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Person2;
        private System.Windows.Forms.DataGridViewTextBoxColumn MatchScore;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelTotalMatches;
        private System.Windows.Forms.HelpProvider helpProvider;
        private System.Windows.Forms.Button helpBtn;
        private System.Windows.Forms.Button buttonRemove;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem goToPersonToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removeRowToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem compareMergeToolStripMenuItem;
    }
}
