namespace FTM.Research
{
    partial class LoadSavedListMessage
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoadSavedListMessage));
            this.label1 = new System.Windows.Forms.Label();
            this.buttonLoadSavedList = new System.Windows.Forms.Button();
            this.buttonRematch = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // buttonLoadSavedList
            // 
            resources.ApplyResources(this.buttonLoadSavedList, "buttonLoadSavedList");
            this.buttonLoadSavedList.Name = "buttonLoadSavedList";
            this.buttonLoadSavedList.UseVisualStyleBackColor = true;
            this.buttonLoadSavedList.Click += new System.EventHandler(this.buttonLoadSavedList_Click);
            // 
            // buttonRematch
            // 
            resources.ApplyResources(this.buttonRematch, "buttonRematch");
            this.buttonRematch.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonRematch.Name = "buttonRematch";
            this.buttonRematch.UseVisualStyleBackColor = true;
            // 
            // LoadSavedListMessage
            // 
            this.AcceptButton = this.buttonLoadSavedList;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonRematch;
            this.Controls.Add(this.buttonRematch);
            this.Controls.Add(this.buttonLoadSavedList);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LoadSavedListMessage";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonLoadSavedList;
        private System.Windows.Forms.Button buttonRematch;
    }
}
