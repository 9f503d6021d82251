// Stand-in for the host's FTM.UI.Common library: the collection view with its deck workspaces, the progress dialogs that run
// the work they are given, the mini-navigation buttons, the settings-changed flags and the small common controls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.WinForms;
using TaldaTor.Shared.Interfaces;

namespace FTM.UI.Common
{
    /// <summary>Published with the ProgramSettingsChanged topic: which kinds of settings changed.</summary>
    public class ProgramSettingsInfoChanged
    {
        [Flags]
        public enum SettingsChanged
        {
            None = 0,
            Colors = 1,
            AppearanceChanged = 2,
            ToggledReadOnly = 4,
            IncludeInRecordCard = 8,
        }
    }

    /// <summary>A browser built on the WebView2 engine; its page title comes from the engine rather than an HtmlDocument.</summary>
    public interface IWebView2Browser : FTM.Shared.IMyWebBrowser
    {
        string GetDocumentTitle();
    }

    public enum SliderTooltipType { NONE, VERT_HIDE_SHOW, HORIZ_HIDE_SHOW, HORIZ_RESIZE }

    /// <summary>
    /// The host's collection screen: a left deck, a top strip (tab buttons, centre and right decks), a centre deck over a
    /// bottom deck, and a details panel. Each deck is named so the work item registers it as a workspace.
    /// </summary>
    [SmartPart]
    public class CollectionView : UserControl
    {
        public SplitContainer splitContainer1;
        public SplitContainer splitContainer2;
        public SplitContainer splitContainer3;
        public DeckWorkspace deckWorkspaceLeft;
        public DeckWorkspace deckWorkspaceCenter;
        public DeckWorkspace deckWorkspaceCenterBottom;
        public DeckWorkspace deckWorkspaceTopCenter;
        public DeckWorkspace deckWorkspaceTopRight;
        public DeckWorkspace deckWorkspaceDetails;
        public Button _TabButtonPrimary;
        public Button _TabButtonSecondary;
        protected Panel topPanel;

        /// <summary>Share of the top strip's width given to the top-right deck.</summary>
        protected virtual double TopRightDeckWorkspaceRelativeSize => .3;

        public CollectionView()
        {
            SuspendLayout();
            Size = new Size(1000, 700);
            // The left panel (location index) can be closed completely: splitter distance 0.
            splitContainer1 = new SplitContainer { Name = "splitContainer1", Dock = DockStyle.Fill, Orientation = Orientation.Vertical, Panel1MinSize = 0 };
            splitContainer2 = new SplitContainer { Name = "splitContainer2", Dock = DockStyle.Fill, Orientation = Orientation.Vertical };
            splitContainer3 = new SplitContainer { Name = "splitContainer3", Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            deckWorkspaceLeft = new DeckWorkspace { Name = "DeckWorkspaceLeft", Dock = DockStyle.Fill };
            deckWorkspaceCenter = new DeckWorkspace { Name = "DeckWorkspaceCenter", Dock = DockStyle.Fill };
            deckWorkspaceCenterBottom = new DeckWorkspace { Name = "DeckWorkspaceCenterBottom", Dock = DockStyle.Fill };
            deckWorkspaceTopCenter = new DeckWorkspace { Name = "DeckWorkspaceTopCenter", Dock = DockStyle.Fill };
            deckWorkspaceTopRight = new DeckWorkspace { Name = "DeckWorkspaceTopRight", Dock = DockStyle.Right };
            deckWorkspaceDetails = new DeckWorkspace { Name = "DeckWorkspaceDetails", Dock = DockStyle.Fill };
            _TabButtonPrimary = new Button { Name = "_TabButtonPrimary", Dock = DockStyle.Left, AutoSize = true };
            _TabButtonSecondary = new Button { Name = "_TabButtonSecondary", Dock = DockStyle.Left, AutoSize = true };
            topPanel = new Panel { Name = "topPanel", Dock = DockStyle.Top, Height = 60 };

            topPanel.Controls.Add(deckWorkspaceTopCenter);
            topPanel.Controls.Add(deckWorkspaceTopRight);
            topPanel.Controls.Add(_TabButtonSecondary);
            topPanel.Controls.Add(_TabButtonPrimary);
            topPanel.Resize += (s, e) => deckWorkspaceTopRight.Width = (int)(topPanel.Width * TopRightDeckWorkspaceRelativeSize);

            splitContainer3.Panel1.Controls.Add(deckWorkspaceCenter);
            splitContainer3.Panel2.Controls.Add(deckWorkspaceCenterBottom);
            splitContainer2.Panel1.Controls.Add(splitContainer3);
            splitContainer2.Panel1.Controls.Add(topPanel);
            splitContainer2.Panel2.Controls.Add(deckWorkspaceDetails);
            splitContainer1.Panel1.Controls.Add(deckWorkspaceLeft);
            splitContainer1.Panel2.Controls.Add(splitContainer2);
            Controls.Add(splitContainer1);
            ResumeLayout(false);
        }

        public virtual void PreferencesChanged(ProgramSettingsInfoChanged.SettingsChanged info)
        {
            Invalidate(true);
        }
    }

    /// <summary>The small family navigator at the top of a collection view (the selected person with parents, spouse and child).</summary>
    [SmartPart]
    public class PeopleMiniNavView : UserControl
    {
        public PeopleMiniNavView()
        {
            Height = 60;
        }
    }

    /// <summary>A horizontal line between groups of a form, with an optional heading (Text) drawn before it.</summary>
    public class DividerLine : Control
    {
        public Color TextColor { get; set; } = SystemColors.ControlText;

        public DividerLine()
        {
            Height = 16;
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            int x = 0;
            if (!string.IsNullOrEmpty(Text))
            {
                var size = TextRenderer.MeasureText(e.Graphics, Text, Font);
                TextRenderer.DrawText(e.Graphics, Text, Font, new Point(0, (Height - size.Height) / 2), TextColor);
                x = size.Width + 4;
            }
            int y = Height / 2;
            e.Graphics.DrawLine(SystemPens.ControlDark, x, y, Width, y);
            e.Graphics.DrawLine(SystemPens.ControlLightLight, x, y + 1, Width, y + 1);
        }
    }

    /// <summary>The colours of the research bottom view's tool strips.</summary>
    public class BottomViewProfessionalColorTable : ProfessionalColorTable
    {
        public override Color ToolStripGradientBegin => SystemColors.Control;
        public override Color ToolStripGradientMiddle => SystemColors.Control;
        public override Color ToolStripGradientEnd => SystemColors.Control;
        public override Color ToolStripBorder => SystemColors.ControlDark;
    }

    /// <summary>A rich text box for building RTF text off the UI thread (it never needs a window handle of a form).</summary>
    public class BackgroundWorkerRichTextBox : RichTextBox { }

    /// <summary>A date entry: Text is the date as typed; text that holds no date leaves Text empty and Date null.</summary>
    public class DateWithIconControl : UserControl
    {
        readonly TextBox _box = new TextBox { Dock = DockStyle.Fill };

        public TaldaTor.Shared.Interfaces.IDate Date { get; private set; }

        public DateWithIconControl()
        {
            Height = _box.Height;
            Controls.Add(_box);
            _box.Leave += (s, e) => Text = _box.Text;
        }

        public override string Text
        {
            get => _box.Text;
            set
            {
                var text = (value ?? "").Trim();
                Date = text.Length == 0 ? null : new TaldaTor.Shared.DateAuthority().ParseDate(text);
                _box.Text = Date == null ? "" : text;
            }
        }
    }

    /// <summary>
    /// Modal progress window with one bar and labelled value lines. It starts the worker thread it is given when shown; the worker
    /// closes it by setting DialogResult (from any thread), and if the worker ends without doing so it closes with OK.
    /// </summary>
    public class ProgressDialog : Form
    {
        readonly Thread _worker;
        readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Top, Height = 20, Step = 1 };
        readonly Label _message = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 20 };
        readonly TableLayoutPanel _lines = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true, ColumnCount = 2 };
        readonly Button _cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
        readonly Dictionary<string, Label> _values = new Dictionary<string, Label>();

        public event EventHandler Canceled;

        public bool IsCancelling { get; private set; }

        public ProgressDialog(string title, bool cancellable, int maximum, Thread worker, string[] progressLabels)
            : this(title, cancellable, maximum, false, null, worker, progressLabels) { }

        public ProgressDialog(string title, bool cancellable, int maximum, bool showEstimatedTime, string message, Thread worker, string[] progressLabels)
        {
            _worker = worker;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 160);
            _bar.Maximum = Math.Max(maximum, 1);
            _message.Text = message ?? "";
            foreach (var entry in progressLabels ?? new string[0])
            {
                if (entry == null) continue;
                var parts = entry.Split('|');
                string key = parts.Length > 2 ? parts[0] : "";
                string label = parts.Length > 2 ? parts[2] : entry;
                var value = new Label { AutoSize = true, Text = parts.Length > 3 ? parts[3] : "" };
                _lines.Controls.Add(new Label { AutoSize = true, Text = label });
                _lines.Controls.Add(value);
                if (key.Length > 0) _values[key] = value;
            }
            _cancel.Click += (s, e) => { IsCancelling = true; Canceled?.Invoke(this, EventArgs.Empty); };
            SetCancellable(cancellable);
            Controls.Add(_lines);
            Controls.Add(_bar);
            Controls.Add(_message);
            Controls.Add(_cancel);
        }

        /// <summary>Set by the worker (any thread) to end the dialog.</summary>
        public new DialogResult DialogResult
        {
            get => base.DialogResult;
            set { if (InvokeRequired) BeginInvoke(new Action(() => base.DialogResult = value)); else base.DialogResult = value; }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_worker == null) return;
            if (_worker.ThreadState.HasFlag(ThreadState.Unstarted)) _worker.Start();
            var watcher = new Thread(() =>
            {
                _worker.Join();
                try { BeginInvoke(new Action(() => { if (Visible && base.DialogResult == DialogResult.None) base.DialogResult = DialogResult.OK; })); }
                catch (InvalidOperationException) { }
            }) { IsBackground = true };
            watcher.Start();
        }

        void OnUi(Action a)
        {
            if (InvokeRequired) { try { BeginInvoke(a); } catch (InvalidOperationException) { } }
            else a();
        }

        public void SetCancellable(bool cancellable) => OnUi(() => _cancel.Enabled = cancellable);
        public void SetProgressBarStyle(ProgressBarStyle style) => OnUi(() => _bar.Style = style);
        public void SetRange(int min, int max) => OnUi(() => { _bar.Minimum = min; _bar.Maximum = Math.Max(max, min + 1); });
        public void SetPosition(int value) => OnUi(() => _bar.Value = Math.Max(_bar.Minimum, Math.Min(_bar.Maximum, value)));
        public void StepTo(int value) => SetPosition(value);
        public void PerformStep() => OnUi(() => { if (_bar.Value < _bar.Maximum) _bar.PerformStep(); });
        public void RestartEstimatedTime() { }

        /// <summary>With a null item sets the message line, else the value of the line whose key is item.</summary>
        public void SetText(string item, string text) => OnUi(() =>
        {
            if (item == null) _message.Text = text ?? "";
            else if (_values.TryGetValue(item, out var value)) value.Text = text ?? "";
        });
    }

    /// <summary>
    /// Modal progress window with a total bar on top and a step bar below. The caller starts the worker thread; the worker reports
    /// through the Top*/Bottom* calls (any thread), watches IsCancelled, and ends the dialog with CloseDialog.
    /// </summary>
    public class ProgressDialog2 : Form
    {
        readonly Thread _worker;
        readonly Label _topText = new Label { Dock = DockStyle.Top, Height = 20 };
        readonly ProgressBar _top = new ProgressBar { Dock = DockStyle.Top, Height = 20 };
        readonly Label _bottomText = new Label { Dock = DockStyle.Top, Height = 20 };
        readonly ProgressBar _bottom = new ProgressBar { Dock = DockStyle.Top, Height = 20 };
        readonly Button _cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
        bool _closeRequested;
        volatile bool _cancelled;

        public bool IsCancelled => _cancelled;
        public bool WorkCompleted { get; private set; }
        public int BottomMaximum { get; private set; }

        public ProgressDialog2(string title, int topMaximum, int bottomMaximum, string topText, string bottomText, Thread worker)
        {
            _worker = worker;
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(420, 130);
            _top.Maximum = Math.Max(topMaximum, 1);
            BottomMaximum = bottomMaximum;
            _bottom.Maximum = Math.Max(bottomMaximum, 1);
            _topText.Text = topText;
            _bottomText.Text = bottomText;
            _cancel.Click += (s, e) => { _cancelled = true; _cancel.Enabled = false; };
            Controls.Add(_bottom);
            Controls.Add(_bottomText);
            Controls.Add(_top);
            Controls.Add(_topText);
            Controls.Add(_cancel);
        }

        void OnUi(Action a)
        {
            if (InvokeRequired) { try { BeginInvoke(a); } catch (InvalidOperationException) { } }
            else a();
        }

        static void Set(ProgressBar bar, int value) => bar.Value = Math.Max(bar.Minimum, Math.Min(bar.Maximum, value));

        public void TopSetRange(int min, int max) => OnUi(() => { _top.Minimum = min; _top.Maximum = Math.Max(max, min + 1); });
        public void TopSetText(string text) => OnUi(() => _topText.Text = text);
        public void TopSetPosition(int value) => OnUi(() => Set(_top, value));
        public void TopIncrementPosition() => OnUi(() => Set(_top, _top.Value + 1));

        public void BottomSetRange(int min, int max)
        {
            BottomMaximum = max;
            OnUi(() => { _bottom.Minimum = min; _bottom.Maximum = Math.Max(max, min + 1); });
        }

        public void BottomSetText(string text) => OnUi(() => _bottomText.Text = text);
        public void BottomSetText(string text, ProgressBarStyle style) => OnUi(() => { _bottomText.Text = text; _bottom.Style = style; });
        public void BottomSetPosition(int value) => OnUi(() => Set(_bottom, value));

        /// <summary>Ends the dialog; completed tells the caller whether the work finished (false after a cancel).</summary>
        public void CloseDialog(bool completed)
        {
            WorkCompleted = completed && !_cancelled;
            _closeRequested = true;
            if (IsHandleCreated) OnUi(CloseNow);
        }

        void CloseNow()
        {
            if (Visible) DialogResult = WorkCompleted ? DialogResult.OK : DialogResult.Cancel;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (_closeRequested) CloseNow();
        }
    }
}
