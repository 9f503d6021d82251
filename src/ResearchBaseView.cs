/*
 * Common base of the research detail panes (facts and media). It holds whether the copyright
 * warning is shown and asks the derived pane to move its splitter whenever that changes, and,
 * once FixResize is set, whenever the pane is resized.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public class ResearchBaseView : UserControl
    {
        private bool _showCopyrightWarning;

        /// <summary>
        /// Setting it lets the derived pane place its splitter for the new state.
        /// </summary>
        protected bool ShowCopyrightWarning
        {
            get { return _showCopyrightWarning; }
            set
            {
                _showCopyrightWarning = value;
                UpdateSplitterWithShowCopyrightWarning();
            }
        }

        /// <summary>
        /// Set by the derived pane once its controls exist, so that resizing re-places the splitter.
        /// </summary>
        public bool FixResize { get; set; }

        protected override void OnSizeChanged(System.EventArgs e)
        {
            base.OnSizeChanged(e);
            if (FixResize)
                UpdateSplitterWithShowCopyrightWarning();
        }

        /// <summary>
        /// Derived panes move their splitter so the warning row is shown or hidden.
        /// </summary>
        protected virtual void UpdateSplitterWithShowCopyrightWarning()
        {
        }
    }
}
