namespace FTM.Research {
	partial class WebMergeWizard {
		private System.ComponentModel.IContainer components;

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebMergeWizard));
			this.btnMerge = new System.Windows.Forms.Button();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPageIntro = new System.Windows.Forms.TabPage();
			this.panel3 = new System.Windows.Forms.Panel();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.tabPagePeople = new System.Windows.Forms.TabPage();
			this.tlpRightPane = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.Panel();
			this.tabPageSummary = new System.Windows.Forms.TabPage();
			this.panelBrowser = new System.Windows.Forms.Panel();
			this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
			this.lblItemsToMerge = new System.Windows.Forms.Label();
			this.cbFacts = new System.Windows.Forms.CheckBox();
			this.cbMedia = new System.Windows.Forms.CheckBox();
			this.cbNotes = new System.Windows.Forms.CheckBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panelCitations = new System.Windows.Forms.Panel();
			this.label5 = new System.Windows.Forms.Label();
			this.btnEditSource = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.listViewMergePeople = new System.Windows.Forms.ListView();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnNext = new System.Windows.Forms.Button();
			this.btnBack = new System.Windows.Forms.Button();
			this.btnHelp = new System.Windows.Forms.Button();
			this.btnSummary = new System.Windows.Forms.Button();
			this.helpProvider = new System.Windows.Forms.HelpProvider();
			this.panel2 = new System.Windows.Forms.Panel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.panel4 = new System.Windows.Forms.Panel();
			this.wbIntro = new System.Windows.Forms.WebBrowser();
			this.wbSummary = new System.Windows.Forms.WebBrowser();
			this.tabControl1.SuspendLayout();
			this.tabPageIntro.SuspendLayout();
			this.panel3.SuspendLayout();
			this.tabPagePeople.SuspendLayout();
			this.tlpRightPane.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.tabPageSummary.SuspendLayout();
			this.panelBrowser.SuspendLayout();
			this.flowLayoutPanel3.SuspendLayout();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.panel4.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnMerge
			// 
			resources.ApplyResources(this.btnMerge, "btnMerge");
			this.btnMerge.Name = "btnMerge";
			this.helpProvider.SetShowHelp(this.btnMerge, ((bool)(resources.GetObject("btnMerge.ShowHelp"))));
			this.btnMerge.UseVisualStyleBackColor = true;
			this.btnMerge.Click += new System.EventHandler(this.btnMerge_Click);
			// 
			// tabControl1
			// 
			resources.ApplyResources(this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add(this.tabPageIntro);
			this.tabControl1.Controls.Add(this.tabPagePeople);
			this.tabControl1.Controls.Add(this.tabPageSummary);
			this.tabControl1.Multiline = true;
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.helpProvider.SetShowHelp(this.tabControl1, ((bool)(resources.GetObject("tabControl1.ShowHelp"))));
			this.tabControl1.SelectedIndexChanged += new System.EventHandler(this.tabControl1_SelectedIndexChanged);
			// 
			// tabPageIntro
			// 
			this.tabPageIntro.BackColor = System.Drawing.SystemColors.Control;
			this.tabPageIntro.Controls.Add(this.panel3);
			this.tabPageIntro.Controls.Add(this.wbIntro);
			resources.ApplyResources(this.tabPageIntro, "tabPageIntro");
			this.tabPageIntro.Name = "tabPageIntro";
			this.helpProvider.SetShowHelp(this.tabPageIntro, ((bool)(resources.GetObject("tabPageIntro.ShowHelp"))));
			// 
			// panel3
			// 
			resources.ApplyResources(this.panel3, "panel3");
			this.panel3.BackColor = System.Drawing.SystemColors.Control;
			this.panel3.Controls.Add(this.checkBox1);
			this.panel3.Name = "panel3";
			this.helpProvider.SetShowHelp(this.panel3, ((bool)(resources.GetObject("panel3.ShowHelp"))));
			// 
			// checkBox1
			// 
			resources.ApplyResources(this.checkBox1, "checkBox1");
			this.checkBox1.Name = "checkBox1";
			this.helpProvider.SetShowHelp(this.checkBox1, ((bool)(resources.GetObject("checkBox1.ShowHelp"))));
			this.checkBox1.UseVisualStyleBackColor = true;
			this.checkBox1.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
			// 
			// tabPagePeople
			// 
			this.tabPagePeople.BackColor = System.Drawing.Color.Transparent;
			this.tabPagePeople.Controls.Add(this.tlpRightPane);
			resources.ApplyResources(this.tabPagePeople, "tabPagePeople");
			this.tabPagePeople.Name = "tabPagePeople";
			this.helpProvider.SetShowHelp(this.tabPagePeople, ((bool)(resources.GetObject("tabPagePeople.ShowHelp"))));
			this.tabPagePeople.UseVisualStyleBackColor = true;
			// 
			// tlpRightPane
			// 
			resources.ApplyResources(this.tlpRightPane, "tlpRightPane");
			this.tlpRightPane.Controls.Add(this.tableLayoutPanel2, 0, 0);
			this.tlpRightPane.Controls.Add(this.tableLayoutPanel1, 0, 1);
			this.tlpRightPane.Name = "tlpRightPane";
			this.helpProvider.SetShowHelp(this.tlpRightPane, ((bool)(resources.GetObject("tlpRightPane.ShowHelp"))));
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.label2, 1, 0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.helpProvider.SetShowHelp(this.tableLayoutPanel2, ((bool)(resources.GetObject("tableLayoutPanel2.ShowHelp"))));
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Black;
			this.label1.ForeColor = System.Drawing.Color.White;
			this.label1.Name = "label1";
			this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.BackColor = System.Drawing.Color.Black;
			this.label2.ForeColor = System.Drawing.Color.White;
			this.label2.Name = "label2";
			this.helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.helpProvider.SetShowHelp(this.tableLayoutPanel1, ((bool)(resources.GetObject("tableLayoutPanel1.ShowHelp"))));
			// 
			// tabPageSummary
			// 
			this.tabPageSummary.Controls.Add(this.panelBrowser);
			this.tabPageSummary.Controls.Add(this.flowLayoutPanel3);
			this.tabPageSummary.Controls.Add(this.panel1);
			resources.ApplyResources(this.tabPageSummary, "tabPageSummary");
			this.tabPageSummary.Name = "tabPageSummary";
			this.helpProvider.SetShowHelp(this.tabPageSummary, ((bool)(resources.GetObject("tabPageSummary.ShowHelp"))));
			this.tabPageSummary.UseVisualStyleBackColor = true;
			// 
			// panelBrowser
			// 
			this.panelBrowser.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelBrowser.Controls.Add(this.wbSummary);
			resources.ApplyResources(this.panelBrowser, "panelBrowser");
			this.panelBrowser.Name = "panelBrowser";
			this.helpProvider.SetShowHelp(this.panelBrowser, ((bool)(resources.GetObject("panelBrowser.ShowHelp"))));
			// 
			// flowLayoutPanel3
			// 
			resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
			this.flowLayoutPanel3.Controls.Add(this.lblItemsToMerge);
			this.flowLayoutPanel3.Controls.Add(this.cbFacts);
			this.flowLayoutPanel3.Controls.Add(this.cbMedia);
			this.flowLayoutPanel3.Controls.Add(this.cbNotes);
			this.flowLayoutPanel3.Name = "flowLayoutPanel3";
			this.helpProvider.SetShowHelp(this.flowLayoutPanel3, ((bool)(resources.GetObject("flowLayoutPanel3.ShowHelp"))));
			// 
			// lblItemsToMerge
			// 
			resources.ApplyResources(this.lblItemsToMerge, "lblItemsToMerge");
			this.lblItemsToMerge.Name = "lblItemsToMerge";
			this.helpProvider.SetShowHelp(this.lblItemsToMerge, ((bool)(resources.GetObject("lblItemsToMerge.ShowHelp"))));
			// 
			// cbFacts
			// 
			resources.ApplyResources(this.cbFacts, "cbFacts");
			this.cbFacts.Name = "cbFacts";
			this.helpProvider.SetShowHelp(this.cbFacts, ((bool)(resources.GetObject("cbFacts.ShowHelp"))));
			this.cbFacts.UseVisualStyleBackColor = true;
			// 
			// cbMedia
			// 
			resources.ApplyResources(this.cbMedia, "cbMedia");
			this.cbMedia.Name = "cbMedia";
			this.helpProvider.SetShowHelp(this.cbMedia, ((bool)(resources.GetObject("cbMedia.ShowHelp"))));
			this.cbMedia.UseVisualStyleBackColor = true;
			// 
			// cbNotes
			// 
			resources.ApplyResources(this.cbNotes, "cbNotes");
			this.cbNotes.Name = "cbNotes";
			this.helpProvider.SetShowHelp(this.cbNotes, ((bool)(resources.GetObject("cbNotes.ShowHelp"))));
			this.cbNotes.UseVisualStyleBackColor = true;
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.panelCitations);
			this.panel1.Controls.Add(this.label5);
			this.panel1.Controls.Add(this.btnEditSource);
			this.panel1.Controls.Add(this.label6);
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.Name = "panel1";
			this.helpProvider.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
			// 
			// panelCitations
			// 
			resources.ApplyResources(this.panelCitations, "panelCitations");
			this.panelCitations.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelCitations.Name = "panelCitations";
			this.helpProvider.SetShowHelp(this.panelCitations, ((bool)(resources.GetObject("panelCitations.ShowHelp"))));
			// 
			// label5
			// 
			resources.ApplyResources(this.label5, "label5");
			this.label5.Name = "label5";
			this.helpProvider.SetShowHelp(this.label5, ((bool)(resources.GetObject("label5.ShowHelp"))));
			// 
			// btnEditSource
			// 
			resources.ApplyResources(this.btnEditSource, "btnEditSource");
			this.btnEditSource.Name = "btnEditSource";
			this.helpProvider.SetShowHelp(this.btnEditSource, ((bool)(resources.GetObject("btnEditSource.ShowHelp"))));
			this.btnEditSource.UseVisualStyleBackColor = true;
			this.btnEditSource.Click += new System.EventHandler(this.btnEditSource_Click);
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			this.helpProvider.SetShowHelp(this.label6, ((bool)(resources.GetObject("label6.ShowHelp"))));
			// 
			// listViewMergePeople
			// 
			this.listViewMergePeople.BackColor = System.Drawing.SystemColors.Control;
			this.listViewMergePeople.BorderStyle = System.Windows.Forms.BorderStyle.None;
			resources.ApplyResources(this.listViewMergePeople, "listViewMergePeople");
			this.listViewMergePeople.FullRowSelect = true;
			this.listViewMergePeople.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.listViewMergePeople.HideSelection = false;
			this.listViewMergePeople.MultiSelect = false;
			this.listViewMergePeople.Name = "listViewMergePeople";
			this.helpProvider.SetShowHelp(this.listViewMergePeople, ((bool)(resources.GetObject("listViewMergePeople.ShowHelp"))));
			this.listViewMergePeople.ShowItemToolTips = true;
			this.listViewMergePeople.UseCompatibleStateImageBehavior = false;
			this.listViewMergePeople.View = System.Windows.Forms.View.SmallIcon;
			this.listViewMergePeople.SelectedIndexChanged += new System.EventHandler(this.listViewMergePeople_SelectedIndexChanged);
			// 
			// btnCancel
			// 
			resources.ApplyResources(this.btnCancel, "btnCancel");
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Name = "btnCancel";
			this.helpProvider.SetShowHelp(this.btnCancel, ((bool)(resources.GetObject("btnCancel.ShowHelp"))));
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnNext
			// 
			resources.ApplyResources(this.btnNext, "btnNext");
			this.btnNext.Name = "btnNext";
			this.helpProvider.SetShowHelp(this.btnNext, ((bool)(resources.GetObject("btnNext.ShowHelp"))));
			this.btnNext.UseVisualStyleBackColor = true;
			this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
			// 
			// btnBack
			// 
			resources.ApplyResources(this.btnBack, "btnBack");
			this.btnBack.Name = "btnBack";
			this.helpProvider.SetShowHelp(this.btnBack, ((bool)(resources.GetObject("btnBack.ShowHelp"))));
			this.btnBack.UseVisualStyleBackColor = true;
			this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
			// 
			// btnHelp
			// 
			resources.ApplyResources(this.btnHelp, "btnHelp");
			this.btnHelp.Name = "btnHelp";
			this.helpProvider.SetShowHelp(this.btnHelp, ((bool)(resources.GetObject("btnHelp.ShowHelp"))));
			this.btnHelp.UseVisualStyleBackColor = true;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// btnSummary
			// 
			resources.ApplyResources(this.btnSummary, "btnSummary");
			this.btnSummary.Name = "btnSummary";
			this.helpProvider.SetShowHelp(this.btnSummary, ((bool)(resources.GetObject("btnSummary.ShowHelp"))));
			this.btnSummary.UseVisualStyleBackColor = true;
			this.btnSummary.Click += new System.EventHandler(this.btnSummary_Click);
			// 
			// panel2
			// 
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel2.Controls.Add(this.btnNext);
			this.panel2.Controls.Add(this.btnBack);
			this.panel2.Controls.Add(this.btnMerge);
			this.panel2.Controls.Add(this.btnHelp);
			this.panel2.Controls.Add(this.btnCancel);
			this.panel2.Controls.Add(this.btnSummary);
			resources.ApplyResources(this.panel2, "panel2");
			this.panel2.Name = "panel2";
			this.helpProvider.SetShowHelp(this.panel2, ((bool)(resources.GetObject("panel2.ShowHelp"))));
			// 
			// splitContainer1
			// 
			resources.ApplyResources(this.splitContainer1, "splitContainer1");
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.panel4);
			this.helpProvider.SetShowHelp(this.splitContainer1.Panel1, ((bool)(resources.GetObject("splitContainer1.Panel1.ShowHelp"))));
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.panel2);
			this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
			this.helpProvider.SetShowHelp(this.splitContainer1.Panel2, ((bool)(resources.GetObject("splitContainer1.Panel2.ShowHelp"))));
			this.helpProvider.SetShowHelp(this.splitContainer1, ((bool)(resources.GetObject("splitContainer1.ShowHelp"))));
			// 
			// panel4
			// 
			this.panel4.Controls.Add(this.listViewMergePeople);
			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.Name = "panel4";
			this.helpProvider.SetShowHelp(this.panel4, ((bool)(resources.GetObject("panel4.ShowHelp"))));
			// 
			// wbIntro
			// 
			this.wbIntro.AllowWebBrowserDrop = false;
			resources.ApplyResources(this.wbIntro, "wbIntro");
			this.wbIntro.IsWebBrowserContextMenuEnabled = false;
			this.wbIntro.Name = "wbIntro";
			this.wbIntro.ScrollBarsEnabled = false;
			this.helpProvider.SetShowHelp(this.wbIntro, ((bool)(resources.GetObject("wbIntro.ShowHelp"))));
			// 
			// wbSummary
			// 
			resources.ApplyResources(this.wbSummary, "wbSummary");
			this.wbSummary.IsWebBrowserContextMenuEnabled = false;
			this.wbSummary.Name = "wbSummary";
			this.helpProvider.SetShowHelp(this.wbSummary, ((bool)(resources.GetObject("wbSummary.ShowHelp"))));
			// 
			// WebMergeWizard
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.splitContainer1);
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WebMergeWizard";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.tabControl1.ResumeLayout(false);
			this.tabPageIntro.ResumeLayout(false);
			this.tabPageIntro.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.tabPagePeople.ResumeLayout(false);
			this.tlpRightPane.ResumeLayout(false);
			this.tlpRightPane.PerformLayout();
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.tabPageSummary.ResumeLayout(false);
			this.tabPageSummary.PerformLayout();
			this.panelBrowser.ResumeLayout(false);
			this.flowLayoutPanel3.ResumeLayout(false);
			this.flowLayoutPanel3.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.panel2.ResumeLayout(false);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private System.Windows.Forms.Button btnMerge;
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPagePeople;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel tableLayoutPanel1;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.ListView listViewMergePeople;
		private System.Windows.Forms.TableLayoutPanel tlpRightPane;
		private System.Windows.Forms.TabPage tabPageIntro;
		private System.Windows.Forms.TabPage tabPageSummary;
		private System.Windows.Forms.WebBrowser wbIntro;
		private System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.WebBrowser wbSummary;
		private System.Windows.Forms.Button btnHelp;
		private System.Windows.Forms.Button btnSummary;
		private System.Windows.Forms.HelpProvider helpProvider;
		private System.Windows.Forms.CheckBox cbNotes;
		private System.Windows.Forms.CheckBox cbMedia;
		private System.Windows.Forms.CheckBox cbFacts;
		private System.Windows.Forms.Button btnEditSource;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
		private System.Windows.Forms.Label lblItemsToMerge;
		private System.Windows.Forms.Panel panelBrowser;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Panel panelCitations;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.Panel panel4;
	}
}
