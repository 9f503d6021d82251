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
    public class MergeTextControl : UserControl
    {
        private readonly RadioButton _rbHost;
        private readonly RadioButton _rbImport;
        private readonly RadioButton _rbBoth;

        public MergeTextControl(string textHost, string textImport, MergeFlag flag)
        {
            ResultFlag = MergeFact.GetMergeAction(flag);
            if (ResultFlag != MergeFlag.Replace && ResultFlag != MergeFlag.Alternate)
                ResultFlag = MergeFlag.Discard;

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            _rbHost = new RadioButton { Text = GlobalStrings.Host, AutoSize = true };
            _rbImport = new RadioButton { Text = GlobalStrings.Import, AutoSize = true };
            _rbBoth = new RadioButton { Text = GlobalStrings.Alternate, AutoSize = true };
            _rbHost.Checked = ResultFlag == MergeFlag.Discard;
            _rbImport.Checked = ResultFlag == MergeFlag.Replace;
            _rbBoth.Checked = ResultFlag == MergeFlag.Alternate;
            _rbHost.CheckedChanged += (s, e) => OnChoice(_rbHost, MergeFlag.Discard);
            _rbImport.CheckedChanged += (s, e) => OnChoice(_rbImport, MergeFlag.Replace);
            _rbBoth.CheckedChanged += (s, e) => OnChoice(_rbBoth, MergeFlag.Alternate);

            table.Controls.Add(_rbHost, 0, 0);
            table.Controls.Add(_rbImport, 1, 0);
            table.Controls.Add(CreateTextBox(textHost), 0, 1);
            table.Controls.Add(CreateTextBox(textImport), 1, 1);
            table.Controls.Add(_rbBoth, 0, 2);
            table.SetColumnSpan(_rbBoth, 2);

            Height = 120;
            Controls.Add(table);
        }

        public MergeFlag ResultFlag { get; private set; }

        public event EventHandler MergeTextModified;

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
        private static RichTextBox CreateTextBox(string text)
        {
            var box = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true };
            if (!string.IsNullOrEmpty(text) && text.StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                try
                {
                    box.Rtf = text;
                    return box;
                }
                catch (ArgumentException)
                {
                }
            }
            box.Text = text ?? string.Empty;
            return box;
        }
    }
}
