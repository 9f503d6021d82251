namespace FTM.Research
{
    partial class IndividualMerge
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IndividualMerge));
            this.labelHeader = new System.Windows.Forms.Label();
            this.dataGridViewFacts = new System.Windows.Forms.DataGridView();
            this.columnFactType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnDestination = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnSource = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.columnChoice = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.flowLayoutPanelNotes = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonMerge = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFacts)).BeginInit();
            this.flowLayoutPanelButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelHeader
            // 
            resources.ApplyResources(this.labelHeader, "labelHeader");
            this.labelHeader.Name = "labelHeader";
            // 
            // dataGridViewFacts
            // 
            resources.ApplyResources(this.dataGridViewFacts, "dataGridViewFacts");
            this.dataGridViewFacts.AllowUserToAddRows = false;
            this.dataGridViewFacts.AllowUserToDeleteRows = false;
            this.dataGridViewFacts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewFacts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.columnFactType,
            this.columnDestination,
            this.columnSource,
            this.columnChoice});
            this.dataGridViewFacts.Name = "dataGridViewFacts";
            this.dataGridViewFacts.RowHeadersVisible = false;
            // 
            // columnFactType
            // 
            this.columnFactType.Name = "columnFactType";
            this.columnFactType.ReadOnly = true;
            // 
            // columnDestination
            // 
            this.columnDestination.Name = "columnDestination";
            this.columnDestination.ReadOnly = true;
            // 
            // columnSource
            // 
            this.columnSource.Name = "columnSource";
            this.columnSource.ReadOnly = true;
            // 
            // columnChoice
            // 
            this.columnChoice.Items.AddRange(new object[] {
            resources.GetString("columnChoice.Items"),
            resources.GetString("columnChoice.Items1"),
            resources.GetString("columnChoice.Items2"),
            resources.GetString("columnChoice.Items3")});
            this.columnChoice.Name = "columnChoice";
            // 
            // flowLayoutPanelNotes
            // 
            resources.ApplyResources(this.flowLayoutPanelNotes, "flowLayoutPanelNotes");
            this.flowLayoutPanelNotes.Name = "flowLayoutPanelNotes";
            // 
            // flowLayoutPanelButtons
            // 
            resources.ApplyResources(this.flowLayoutPanelButtons, "flowLayoutPanelButtons");
            this.flowLayoutPanelButtons.Controls.Add(this.buttonCancel);
            this.flowLayoutPanelButtons.Controls.Add(this.buttonMerge);
            this.flowLayoutPanelButtons.Name = "flowLayoutPanelButtons";
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            // 
            // buttonMerge
            // 
            resources.ApplyResources(this.buttonMerge, "buttonMerge");
            this.buttonMerge.Name = "buttonMerge";
            this.buttonMerge.Click += new System.EventHandler(this.buttonMerge_Click);
            // 
            // IndividualMerge
            // 
            this.AcceptButton = this.buttonMerge;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.dataGridViewFacts);
            this.Controls.Add(this.flowLayoutPanelNotes);
            this.Controls.Add(this.flowLayoutPanelButtons);
            this.Controls.Add(this.labelHeader);
            this.MinimizeBox = false;
            this.Name = "IndividualMerge";
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFacts)).EndInit();
            this.flowLayoutPanelButtons.ResumeLayout(false);
            this.flowLayoutPanelButtons.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.DataGridView dataGridViewFacts;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnFactType;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnDestination;
        private System.Windows.Forms.DataGridViewTextBoxColumn columnSource;
        private System.Windows.Forms.DataGridViewComboBoxColumn columnChoice;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelNotes;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelButtons;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonMerge;
    }
}
