namespace FTM.Research
{
    partial class SearchView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchView));
            this._browserPanel = new System.Windows.Forms.Panel();
            this._errorLabel = new System.Windows.Forms.Label();
            this._address = new System.Windows.Forms.TextBox();
            this._addressBar = new System.Windows.Forms.ToolStrip();
            this._backButton = new System.Windows.Forms.ToolStripButton();
            this._refreshButton = new System.Windows.Forms.ToolStripButton();
            this._newSearchButton = new System.Windows.Forms.ToolStripButton();
            this._goButton = new System.Windows.Forms.ToolStripButton();
            this._openInBrowserButton = new System.Windows.Forms.ToolStripButton();
            this._printButton = new System.Windows.Forms.ToolStripButton();
            this._textSize = new System.Windows.Forms.ToolStripDropDownButton();
            this.largestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.largerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mediumToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.smallerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.smallestToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._waitLabel = new System.Windows.Forms.ToolStripLabel();
            this._addressBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // _browserPanel
            // 
            resources.ApplyResources(this._browserPanel, "_browserPanel");
            this._browserPanel.Name = "_browserPanel";
            // 
            // _errorLabel
            // 
            resources.ApplyResources(this._errorLabel, "_errorLabel");
            this._errorLabel.ForeColor = System.Drawing.Color.DarkRed;
            this._errorLabel.Name = "_errorLabel";
            // 
            // _address: a row of its own, as Mono sizes a toolbar's text box by its text
            // 
            resources.ApplyResources(this._address, "_address");
            this._address.Name = "_address";
            this._address.KeyDown += new System.Windows.Forms.KeyEventHandler(this._address_KeyDown);
            // 
            // _addressBar
            // 
            resources.ApplyResources(this._addressBar, "_addressBar");
            this._addressBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this._addressBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._backButton,
            this._refreshButton,
            this._newSearchButton,
            this._goButton,
            this._openInBrowserButton,
            this._printButton,
            this._textSize,
            this._waitLabel});
            this._addressBar.Name = "_addressBar";
            // 
            // _backButton
            // 
            resources.ApplyResources(this._backButton, "_backButton");
            this._backButton.Name = "_backButton";
            this._backButton.Click += new System.EventHandler(this._backButton_Click);
            // 
            // _refreshButton
            // 
            resources.ApplyResources(this._refreshButton, "_refreshButton");
            this._refreshButton.Name = "_refreshButton";
            this._refreshButton.Click += new System.EventHandler(this._refreshButton_Click);
            // 
            // _newSearchButton
            // 
            resources.ApplyResources(this._newSearchButton, "_newSearchButton");
            this._newSearchButton.Name = "_newSearchButton";
            this._newSearchButton.Click += new System.EventHandler(this._newSearchButton_Click);
            // 
            // _goButton
            // 
            resources.ApplyResources(this._goButton, "_goButton");
            this._goButton.Name = "_goButton";
            this._goButton.Click += new System.EventHandler(this._goButton_Click);
            // 
            // _openInBrowserButton
            // 
            resources.ApplyResources(this._openInBrowserButton, "_openInBrowserButton");
            this._openInBrowserButton.Name = "_openInBrowserButton";
            this._openInBrowserButton.Click += new System.EventHandler(this._openInBrowserButton_Click);
            // 
            // _printButton
            // 
            this._printButton.Name = "_printButton";
            this._printButton.Click += new System.EventHandler(this._printButton_Click);
            // 
            // _textSize
            // 
            resources.ApplyResources(this._textSize, "_textSize");
            this._textSize.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.largestToolStripMenuItem,
            this.largerToolStripMenuItem,
            this.mediumToolStripMenuItem,
            this.smallerToolStripMenuItem,
            this.smallestToolStripMenuItem});
            this._textSize.Name = "_textSize";
            // 
            // largestToolStripMenuItem
            // 
            resources.ApplyResources(this.largestToolStripMenuItem, "largestToolStripMenuItem");
            this.largestToolStripMenuItem.Name = "largestToolStripMenuItem";
            this.largestToolStripMenuItem.Click += new System.EventHandler(this.textSizeToolStripMenuItem_Click);
            // 
            // largerToolStripMenuItem
            // 
            resources.ApplyResources(this.largerToolStripMenuItem, "largerToolStripMenuItem");
            this.largerToolStripMenuItem.Name = "largerToolStripMenuItem";
            this.largerToolStripMenuItem.Click += new System.EventHandler(this.textSizeToolStripMenuItem_Click);
            // 
            // mediumToolStripMenuItem
            // 
            resources.ApplyResources(this.mediumToolStripMenuItem, "mediumToolStripMenuItem");
            this.mediumToolStripMenuItem.Name = "mediumToolStripMenuItem";
            this.mediumToolStripMenuItem.Click += new System.EventHandler(this.textSizeToolStripMenuItem_Click);
            // 
            // smallerToolStripMenuItem
            // 
            resources.ApplyResources(this.smallerToolStripMenuItem, "smallerToolStripMenuItem");
            this.smallerToolStripMenuItem.Name = "smallerToolStripMenuItem";
            this.smallerToolStripMenuItem.Click += new System.EventHandler(this.textSizeToolStripMenuItem_Click);
            // 
            // smallestToolStripMenuItem
            // 
            resources.ApplyResources(this.smallestToolStripMenuItem, "smallestToolStripMenuItem");
            this.smallestToolStripMenuItem.Name = "smallestToolStripMenuItem";
            this.smallestToolStripMenuItem.Click += new System.EventHandler(this.textSizeToolStripMenuItem_Click);
            // 
            // _waitLabel
            // 
            resources.ApplyResources(this._waitLabel, "_waitLabel");
            this._waitLabel.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this._waitLabel.Name = "_waitLabel";
            // 
            // SearchView
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this._browserPanel);
            this.Controls.Add(this._errorLabel);
            this.Controls.Add(this._address);
            this.Controls.Add(this._addressBar);
            this.Name = "SearchView";
            this._addressBar.ResumeLayout(false);
            this._addressBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel _browserPanel;
        private System.Windows.Forms.Label _errorLabel;
        private System.Windows.Forms.TextBox _address;
        private System.Windows.Forms.ToolStrip _addressBar;
        private System.Windows.Forms.ToolStripButton _backButton;
        private System.Windows.Forms.ToolStripButton _refreshButton;
        private System.Windows.Forms.ToolStripButton _newSearchButton;
        private System.Windows.Forms.ToolStripButton _goButton;
        private System.Windows.Forms.ToolStripButton _openInBrowserButton;
        private System.Windows.Forms.ToolStripButton _printButton;
        private System.Windows.Forms.ToolStripDropDownButton _textSize;
        private System.Windows.Forms.ToolStripMenuItem largestToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem largerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mediumToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem smallerToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem smallestToolStripMenuItem;
        private System.Windows.Forms.ToolStripLabel _waitLabel;
    }
}
