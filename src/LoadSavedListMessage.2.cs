/*
 * Small fixed dialog asking whether to load the saved duplicate list or match again. Load returns
 * OK. Rematch is the CancelButton with DialogResult Cancel, so it and Escape both close the dialog
 * with Cancel. Enter triggers Load.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FTM.Data;
using FTM.Research;

namespace FTM.Research
{
	[System.ComponentModel.ToolboxItem(false)]
	public class LoadSavedListMessage : System.Windows.Forms.Form 
	{
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Button buttonLoadSavedList;
        private Button buttonRematch;

		public LoadSavedListMessage()
		{
			InitializeComponent();
		}

        private void buttonLoadSavedList_Click(object sender, EventArgs e)
        {
            // Setting DialogResult is what ShowDialog returns to the caller.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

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
            resources.ApplyResources(this, "$this");
            this.AcceptButton = this.buttonLoadSavedList;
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
    }	
}
