/*
 * Shows an error text in a label and falls back to the label's designer text when given null.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace FTM.Research.Views
{
    [ToolboxItem(false)]
    public partial class ErrorControl : UserControl
    {
        private string _defaultErrorMessage;

        public ErrorControl()
        {
            InitializeComponent();
            // Read after InitializeComponent has applied the label's resource text.
            _defaultErrorMessage = labelMessage.Text;
        }

        public void UpdateErrorMessage(string errorMessage)
        {
            // Only null restores the default text; an empty string is shown as it is.
            if (null != errorMessage)
            {
                labelMessage.Text = errorMessage;
            }
            else
            {
                labelMessage.Text = _defaultErrorMessage;
            }
        }
    }
}
