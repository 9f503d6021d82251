namespace FTM.Research
{
    partial class ModuleComponent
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModuleComponent));
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.researchMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.menuIgnoreRecord = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewIgnored = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEnableClipping = new System.Windows.Forms.ToolStripMenuItem();
            this.menuCreateArchive = new System.Windows.Forms.ToolStripMenuItem();
            this.menuMerge = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPersonIndex = new System.Windows.Forms.ToolStripMenuItem();
            this.mainMenu.SuspendLayout();
            // 
            // mainMenu
            // 
            resources.ApplyResources(this.mainMenu, "mainMenu");
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.researchMenu});
            this.mainMenu.Name = "mainMenu";
            // 
            // researchMenu
            // 
            resources.ApplyResources(this.researchMenu, "researchMenu");
            this.researchMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuIgnoreRecord,
            this.menuViewIgnored,
            this.menuEnableClipping,
            this.menuCreateArchive,
            this.menuMerge,
            this.menuPersonIndex});
            this.researchMenu.Name = "researchMenu";
            // 
            // menuIgnoreRecord
            // 
            resources.ApplyResources(this.menuIgnoreRecord, "menuIgnoreRecord");
            this.menuIgnoreRecord.Name = "menuIgnoreRecord";
            // 
            // menuViewIgnored
            // 
            resources.ApplyResources(this.menuViewIgnored, "menuViewIgnored");
            this.menuViewIgnored.Name = "menuViewIgnored";
            // 
            // menuEnableClipping
            // 
            resources.ApplyResources(this.menuEnableClipping, "menuEnableClipping");
            this.menuEnableClipping.Name = "menuEnableClipping";
            // 
            // menuCreateArchive
            // 
            resources.ApplyResources(this.menuCreateArchive, "menuCreateArchive");
            this.menuCreateArchive.Name = "menuCreateArchive";
            // 
            // menuMerge
            // 
            resources.ApplyResources(this.menuMerge, "menuMerge");
            this.menuMerge.Name = "menuMerge";
            // 
            // menuPersonIndex
            // 
            resources.ApplyResources(this.menuPersonIndex, "menuPersonIndex");
            this.menuPersonIndex.Name = "menuPersonIndex";
            // 
            // ModuleComponent
            // 
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
        }

        #endregion
		private System.Windows.Forms.ToolStripMenuItem researchMenu;

		private System.Windows.Forms.ToolStripMenuItem menuIgnoreRecord;
		private System.Windows.Forms.ToolStripMenuItem menuViewIgnored;
		private System.Windows.Forms.ToolStripMenuItem menuEnableClipping;
		private System.Windows.Forms.ToolStripMenuItem menuCreateArchive;
		internal System.Windows.Forms.MenuStrip mainMenu;
        private System.Windows.Forms.ToolStripMenuItem menuMerge;
        private System.Windows.Forms.ToolStripMenuItem menuPersonIndex;
    }
}
