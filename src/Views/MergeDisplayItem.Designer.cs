using System.ComponentModel;
using System.Resources;

using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Views
{
    /// <summary>
    /// This is an abstract class for UI to act as an representation of a merge choice the user
    /// would need to make.  The actual host facts should be an instance of a inherited class of this.
    /// </summary>
    public partial class MergeDisplayItem
    {
        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        #region Windows designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeDisplayItem));
            this.SuspendLayout();
            // 
            // MergeDisplayItem
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MergeDisplayItem";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
