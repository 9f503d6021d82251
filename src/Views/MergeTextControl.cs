/*
 * Shows a host text and an incoming text side by side and lets the user keep the host text
 * (Discard), take the incoming text (Replace) or keep both (Alternate). The choice is held in
 * ResultFlag, and every change raises MergeTextModified.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using FTM.Shared;

namespace FTM.Research.Views
{
    [ToolboxItem(false)]
    public partial class MergeTextControl : UserControl
    {
        public MergeTextControl(string textHost, string textImport, MergeFlag flag)
        {
            InitializeComponent();
            ResultFlag = MergeFact.GetMergeAction(flag);
            if (ResultFlag != MergeFlag.Replace && ResultFlag != MergeFlag.Alternate)
                ResultFlag = MergeFlag.Discard;

            rbHost.Text = GlobalStrings.Host;
            rbImport.Text = GlobalStrings.Import;
            rbBoth.Text = GlobalStrings.Alternate;
            rbHost.Checked = ResultFlag == MergeFlag.Discard;
            rbImport.Checked = ResultFlag == MergeFlag.Replace;
            rbBoth.Checked = ResultFlag == MergeFlag.Alternate;

            ShowText(richTextBoxHost, textHost);
            ShowText(richTextBoxImport, textImport);
        }

        public MergeFlag ResultFlag { get; private set; }

        public event EventHandler MergeTextModified;

        private void rbHost_CheckedChanged(object sender, EventArgs e)
        {
            OnChoice(rbHost, MergeFlag.Discard);
        }

        private void rbImport_CheckedChanged(object sender, EventArgs e)
        {
            OnChoice(rbImport, MergeFlag.Replace);
        }

        private void rbBoth_CheckedChanged(object sender, EventArgs e)
        {
            OnChoice(rbBoth, MergeFlag.Alternate);
        }

        private void OnChoice(RadioButton button, MergeFlag flag)
        {
            if (!button.Checked || ResultFlag == flag)
                return;

            ResultFlag = flag;
            MergeTextModified?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Note texts are kept as RTF; plain text is shown as it is.
        /// </summary>
        private static void ShowText(RichTextBox box, string text)
        {
            if (!string.IsNullOrEmpty(text) && text.StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                try
                {
                    box.Rtf = text;
                    return;
                }
                catch (ArgumentException)
                {
                }
            }
            box.Text = text ?? string.Empty;
        }
    }
}
