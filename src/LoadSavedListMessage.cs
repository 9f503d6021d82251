/*
 * Modal prompt: the Load button closes the form with OK, and Rematch, the cancel button, returns
 * Cancel.
 */
using System;

using System.ComponentModel;


using System.Windows.Forms;


namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class LoadSavedListMessage : Form
    {

        public LoadSavedListMessage()
        {
            InitializeComponent();
        }


        private void buttonLoadSavedList_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
