namespace FTM.Research
{
    partial class WebMergeOptionPanel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebMergeOptionPanel));
            this.rbIgnore = new System.Windows.Forms.RadioButton();
            this.rbNew = new System.Windows.Forms.RadioButton();
            this.rbMerge = new System.Windows.Forms.RadioButton();
            this.SuspendLayout();
            // 
            // rbIgnore
            // 
            resources.ApplyResources(this.rbIgnore, "rbIgnore");
            this.rbIgnore.Name = "rbIgnore";
            this.rbIgnore.TabStop = true;
            this.rbIgnore.UseVisualStyleBackColor = true;
            this.rbIgnore.CheckedChanged += new System.EventHandler(this.rbIgnore_CheckedChanged);
            // 
            // rbNew
            // 
            resources.ApplyResources(this.rbNew, "rbNew");
            this.rbNew.Name = "rbNew";
            this.rbNew.TabStop = true;
            this.rbNew.UseVisualStyleBackColor = true;
            this.rbNew.CheckedChanged += new System.EventHandler(this.rbNew_CheckedChanged);
            // 
            // rbMerge
            // 
            resources.ApplyResources(this.rbMerge, "rbMerge");
            this.rbMerge.Name = "rbMerge";
            this.rbMerge.TabStop = true;
            this.rbMerge.UseVisualStyleBackColor = true;
            this.rbMerge.CheckedChanged += new System.EventHandler(this.rbMerge_CheckedChanged);
            // 
            // WebMergeOptionPanel
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rbMerge);
            this.Controls.Add(this.rbNew);
            this.Controls.Add(this.rbIgnore);
            this.Name = "WebMergeOptionPanel";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.RadioButton rbIgnore;
        private System.Windows.Forms.RadioButton rbNew;
        private System.Windows.Forms.RadioButton rbMerge;
    }
}
