// Stand-in for the host's FTM.Shared.Controls library: the WinForms controls the module's forms place.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FTM.Shared.Controls
{
    public enum FastFillMode { None = 0 }

    /// <summary>A text box that shows a grey hint while it is empty.</summary>
    public class HintTextBox : TextBox, ISupportInitialize
    {
        public HintTextBox() { }
        public HintTextBox(IContainer container) { container?.Add(this); }

        /// <summary>The designer brackets the box's settings with these; nothing waits for them.</summary>
        public void BeginInit() { }
        public void EndInit() { }

        public string HintText { get; set; }
        public Color HintColor { get; set; } = SystemColors.GrayText;
        public int FastFillLetterMinimum { get; set; }
        public FastFillMode FastFillMode { get; set; }
        public bool LeaveOnEnter { get; set; }
        public bool PopupEnabled { get; set; }
        public bool ResetTextOnEscape { get; set; }
    }

    /// <summary>A label showing a file path.</summary>
    public class PathLabel : Label
    {
    }

    /// <summary>A "please wait" panel laid over a view while it loads.</summary>
    public class WaitControl : UserControl
    {
    }

    /// <summary>A radio button whose text wraps.</summary>
    public class WrappingRadioButton : RadioButton
    {
    }

    public class DrawThemedListViewItemEventArgs : EventArgs
    {
        public DrawThemedListViewItemEventArgs(Graphics graphics, ListViewItem item, Rectangle bounds, Color foreColor, Color backColor)
        {
            Graphics = graphics;
            Item = item;
            Bounds = bounds;
            ForeColor = foreColor;
            BackColor = backColor;
        }

        public Graphics Graphics { get; }
        public ListViewItem Item { get; }
        public Rectangle Bounds { get; }
        public Color ForeColor { get; }
        public Color BackColor { get; }
    }

    /// <summary>An owner-drawn list view that hands item drawing to DrawListItem.</summary>
    public class ThemedListView : ListView
    {
        public bool UseThemedColor { get; set; }

        public event EventHandler<DrawThemedListViewItemEventArgs> DrawListItem;

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            if (DrawListItem == null)
            {
                e.DrawDefault = true;
                return;
            }
            bool selected = e.Item.Selected;
            Color fore = selected ? SystemColors.HighlightText : ForeColor;
            Color back = selected ? SystemColors.Highlight : BackColor;
            DrawListItem(this, new DrawThemedListViewItemEventArgs(e.Graphics, e.Item, e.Bounds, fore, back));
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        public void FillRectangle(Graphics graphics, Rectangle bounds, Color color)
        {
            using (var brush = new SolidBrush(color))
                graphics.FillRectangle(brush, bounds);
        }

        public void DrawText(Graphics graphics, Rectangle bounds, Color color, string text)
        {
            TextRenderer.DrawText(graphics, text, Font, bounds, color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>A person button of the merge mini navigator, with an optional split drop-down part.</summary>
    public class MiniNavSplitButton : Button
    {
        public bool ShowSplit { get; set; }
        public bool ShowSplitLine { get; set; }
        public bool Selected { get; set; }
    }

    public class ExDuplicateMiniNavSplitButton : MiniNavSplitButton
    {
    }
}

namespace FTM.Shared.Controls
{
    /// <summary>Formats a person's name short enough to fit a width in a font (for small buttons).</summary>
    public class CompressedPersonNameFormatInfo : TaldaTor.Shared.PersonFormatInfo
    {
        public CompressedPersonNameFormatInfo(Font font, int width)
        {
            Font = font;
            Width = width;
        }

        public Font Font { get; }
        public int Width { get; }

        /// <summary>The text, shortened with an ellipsis until it fits the width.</summary>
        public string Fit(string text)
        {
            if (string.IsNullOrEmpty(text) || Font == null || TextRenderer.MeasureText(text, Font).Width <= Width) return text;
            for (int length = text.Length - 1; length > 0; length--)
            {
                string candidate = text.Substring(0, length).TrimEnd() + "...";
                if (TextRenderer.MeasureText(candidate, Font).Width <= Width) return candidate;
            }
            return "...";
        }
    }
}
