/*
 * Shows one citation as a single formatted line that the user can select. A click on the control,
 * its label, its divider or its layout panel selects it and raises SourceSelected once, and a
 * double click or Enter raises SourceDoubleClicked. Selected colours depend on whether the parent
 * holds focus. The label's tooltip is rebuilt, wrapped at 60 characters, whenever the mouse leaves
 * the layout panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FTM.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class SourceDisplayControl : UserControl
    {
        private ICitationContainer _container;
        public ICitationContainer CitationContainer
        {
            get { return _container; }
        }
        private ICitation _source;
        public ICitation Citation
        {
            get { return _source; }
        }
        private int _rating = 0;
        private int _attachedMedia = 0;
        private bool _isSelected = false;
        /// <summary>
        /// Set during disposal so that selection and tooltip updates arriving while child controls
        /// are torn down do nothing.
        /// </summary>
        private bool _disposing = false;

        /// <summary>
        /// -1 until the owner assigns a position; the control only stores it.
        /// </summary>
        private int _listOrder = -1;
        public int ListOrder
        {
            get { return _listOrder; }
            set { _listOrder = value; }
        }

        public event EventHandler<EventArgs> SourceSelected;
        public event EventHandler<EventArgs> SourceDoubleClicked;

        // To support the windows form builder
        private SourceDisplayControl()
        {
        }

        public SourceDisplayControl(ICitationContainer cc, ICitation source)
        {
            // The flags in this mask are cleared on the cloned format info, which then formats the
            // citation text for the label.
            RtfFormatInfo rtfFormatInfo = (RtfFormatInfo)CitationFormatInfo.Default.Clone();

            rtfFormatInfo.Options &= ~((RtfFormatInfo.FormatOptions)3);

            _container = cc;
            _source = source;

            this.ResizeRedraw = true;
            InitializeComponent();
            this.lblText.Text = _source.ToString("FRN", rtfFormatInfo);
            int attachedMedia = _source.Media.Count;

            _attachedMedia = attachedMedia;
        }

        /// <summary>
        /// Wraps the label text greedily: each word is appended with a trailing space, and a
        /// newline goes before any word that would push the current line past 60 characters. For
        /// example, a line of 55 characters and a next word of 6 gives 55 + 6 = 61, so that word
        /// starts a new line. Text of 60 characters or fewer, or with no spaces, is used unchanged,
        /// and an empty label leaves the tooltip as it was.
        /// </summary>
        private void SetToolTip(int score, int attachedMedia)
        {
            string toolTipText = String.Empty;
            if (!String.IsNullOrEmpty(lblText.Text))
            {
                toolTipText = lblText.Text;
                int maxLen = 60;
                if (lblText.Text.Length > maxLen)
                {
                    string[] words = lblText.Text.Split(' ');
                    if (words.Length > 1)
                    {
                        int indexOfLastNewLine = 0;
                        toolTipText = "";
                        for (int i = 0; i < words.Length; i++)
                        {
                            if (toolTipText.Length - indexOfLastNewLine + words[i].Length <= maxLen)
                            {
                                toolTipText = toolTipText + words[i] + ' ';
                            }
                            else
                            {
                                toolTipText += '\n';
                                indexOfLastNewLine = toolTipText.Length;
                                toolTipText = toolTipText + words[i] + ' ';
                            }
                        }
                    }
                }
                this.toolTip.SetToolTip(this.lblText, toolTipText);
            }
        }

        /// <summary>
        /// Needs a parent, whose focus state chooses the selected colours; unselecting always
        /// restores the window colours.
        /// </summary>
        public void DisplayAsSelected(bool selected)
        {
            if (_disposing) return;

            _isSelected = selected;
            if (_isSelected)
            {
                this.DisplayFocusColors(this.Parent.ContainsFocus);
            }
            else
            {
                this.BackColor = SystemColors.Window;
                lblText.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Does nothing for an unselected control, so it can be called on every control when focus
        /// changes.
        /// </summary>
        public void DisplayFocusColors(bool hasFocus)
        {
            if (!_isSelected) return;

            if (hasFocus)
            {
                this.BackColor = SystemColors.Highlight;
                lblText.ForeColor = SystemColors.HighlightText;
            }
            else
            {
                this.BackColor = SystemColors.Control;
                lblText.ForeColor = SystemColors.ControlText;
            }
        }

        private void Control_Click(object sender, EventArgs e)
        {
            this.Focus();
            // A click on an already selected control only takes focus, so SourceSelected fires
            // once per selection.
            if (_isSelected) return;

            this.DisplayAsSelected(true);

            if (SourceSelected != null)
                SourceSelected(this, null);
        }

        private void Control_DoubleClick(object sender, MouseEventArgs e)
        {
            this.Focus();
            if (!_isSelected)
                DisplayAsSelected(true);

            if (SourceDoubleClicked != null)
                SourceDoubleClicked(this, null);
        }

        private void Control_MouseLeave(object sender, EventArgs e)
        {
            if (_disposing) return;

            this.SetToolTip(_rating, _attachedMedia);
        }

        /// <summary>
        /// Enter raises the same event as a double click but does not select the control first.
        /// </summary>
        private void SourceDisplayControl_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
                if (SourceDoubleClicked != null)
                    SourceDoubleClicked(this, null);
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                _disposing = true;
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
