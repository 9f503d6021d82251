/*
 * Turns three radio buttons into one MergePersonOption value and a single change event. Checking a
 * button, by a click or through SelectedOption, runs that button's CheckedChanged handler, which
 * stores the option and raises RadioButtonChangedEvent. The button being unchecked also fires
 * CheckedChanged, but its handler returns early, so one change of selection raises one event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class WebMergeOptionPanel : UserControl
    {
        public delegate void RadioButtonChanged(object sender, EventArgs e);
        public event RadioButtonChanged RadioButtonChangedEvent;

        private MergePersonOption _selectedOption = MergePersonOption.None;
        
        public MergePersonOption SelectedOption
        {
            get { return this._selectedOption; }
            set
            {
                switch (value)
                {
                    case MergePersonOption.Ignore:
                        this.rbIgnore.Checked = true;
                        break;

                    case MergePersonOption.Merge:
                        this.rbMerge.Checked = true;
                        break;

                    case MergePersonOption.New:
                        this.rbNew.Checked = true;
                        break;

                    // Unchecking all three raises no RadioButtonChangedEvent, since each handler
                    // acts only when its button is checked.
                    case MergePersonOption.None:
                        this.rbIgnore.Checked = false;
                        this.rbMerge.Checked = false;
                        this.rbNew.Checked = false;
                        this._selectedOption = MergePersonOption.None;
                        break;
                }
            }
        }

        /// <summary>
        /// The designer's button texts, captured in the constructor after InitializeComponent so
        /// that each set of Relationship formats from the template rather than from text that was
        /// already formatted.
        /// </summary>
        private string rbNewText;
        private string rbMergeText;

        /// <summary>
        /// Hides only the Merge button; Ignore and New stay visible.
        /// </summary>
        public bool MergeOptionVisible
        {
            set
            {
                this.rbMerge.Visible = value;
            }
        }

        public string Relationship
        {
            set
            {
                // The value fills placeholder {0} in each template; for example, a template
                // reading "Merge as {0}" with "father" becomes "Merge as father".
                this.rbNew.Text = string.Format(this.rbNewText, value);
                this.rbMerge.Text = string.Format(this.rbMergeText, value);
            }
        }
        public WebMergeOptionPanel()
        {
            InitializeComponent();
            this.rbNewText = this.rbNew.Text;
            this.rbMergeText = this.rbMerge.Text;
        }

        private void rbCheckedChanged(object sender, EventArgs e)
        {
            if (RadioButtonChangedEvent != null)
            {
                RadioButtonChangedEvent(sender, e);
            }
        }

        private void rbIgnore_CheckedChanged(object sender, EventArgs e)
        {
            if (rbIgnore.Checked == true)
            {
                _selectedOption = MergePersonOption.Ignore;
                this.rbCheckedChanged(sender, e);
            }
        }

        private void rbNew_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rbNew.Checked)
            {
                _selectedOption = MergePersonOption.New;
                this.rbCheckedChanged(sender, e);
            }
        }

        private void rbMerge_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rbMerge.Checked)
            {
                _selectedOption = MergePersonOption.Merge;
                this.rbCheckedChanged(sender, e);
            }
        }
    }
}
