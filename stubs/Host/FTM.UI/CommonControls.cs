// Stand-in for the host's FTM.UI.Common controls and helpers: caption panel, button panel, thumbnails, the find-person
// dialog controller, soundex, the work-item extensions and the common name constants.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared.Interfaces;

namespace FTM.UI.Common
{
    /// <summary>A bordered panel with a caption bar on top; child controls sit below the caption.</summary>
    public class CaptionPanel : Panel
    {
        int _captionHeight = 27;
        bool _captionVisible = true;

        public Color BorderColor { get; set; } = SystemColors.ControlDark;
        public bool BorderRoundedBottom { get; set; }
        public bool BorderRoundedTop { get; set; }
        public Font CaptionFont { get; set; }
        public Color CaptionForeColor { get; set; } = SystemColors.ControlText;
        public Color CaptionGradientBegin { get; set; } = SystemColors.ControlDark;
        public Color CaptionGradientEnd { get; set; } = SystemColors.ControlDarkDark;
        public bool CaptionGradientPaint { get; set; }
        public int CaptionTextWidth { get; set; } = -1;
        public bool FixResize { get; set; }
        public bool PanelGradientPaint { get; set; }
        public int CaptionHeight { get => _captionHeight; set { _captionHeight = value; UpdatePadding(); } }
        public bool CaptionVisible { get => _captionVisible; set { _captionVisible = value; UpdatePadding(); } }

        public CaptionPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            UpdatePadding();
        }

        void UpdatePadding()
        {
            Padding = new Padding(1, CaptionVisible ? CaptionHeight : 1, 1, 1);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (CaptionVisible && Width > 0 && CaptionHeight > 0)
            {
                var bar = new Rectangle(0, 0, Width, CaptionHeight);
                if (CaptionGradientPaint)
                    using (var brush = new LinearGradientBrush(bar, CaptionGradientBegin, CaptionGradientEnd, LinearGradientMode.Vertical))
                        e.Graphics.FillRectangle(brush, bar);
                else
                    using (var brush = new SolidBrush(CaptionGradientBegin)) e.Graphics.FillRectangle(brush, bar);
                var textRect = new Rectangle(4, 0, CaptionTextWidth > 0 ? CaptionTextWidth : Width - 8, CaptionHeight);
                TextRenderer.DrawText(e.Graphics, Text, CaptionFont ?? Font, textRect, CaptionForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
            using (var pen = new Pen(BorderColor)) e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
        }
    }

    /// <summary>The strip of add / delete / colors / print / share buttons at the top right of a collection view.</summary>
    public class ButtonPanel : UserControl
    {
        public ImageList imageListButtonPanel = new ImageList { ImageSize = new Size(16, 16), ColorDepth = ColorDepth.Depth32Bit };
        public Button buttonAdd;
        public Button buttonDelete;
        public Button buttonColors;
        public Button buttonPrint;
        public Button buttonShare;

        public ButtonPanel()
        {
            buttonShare = NewButton("buttonShare");
            buttonPrint = NewButton("buttonPrint");
            buttonColors = NewButton("buttonColors");
            buttonDelete = NewButton("buttonDelete");
            buttonAdd = NewButton("buttonAdd");
        }

        Button NewButton(string name)
        {
            var b = new Button { Name = name, Dock = DockStyle.Right, Width = 28, FlatStyle = FlatStyle.Flat, ImageList = imageListButtonPanel };
            b.FlatAppearance.BorderSize = 0;
            Controls.Add(b);
            return b;
        }

        /// <summary>Takes the share button off the panel (true) or puts it back (false).</summary>
        public void RemoveShareButton(bool remove)
        {
            if (remove) Controls.Remove(buttonShare);
            else if (!Controls.Contains(buttonShare)) Controls.Add(buttonShare);
        }
    }

    /// <summary>A thumbnail picture with a caption, used in media strips.</summary>
    public class ThumbnailView : UserControl
    {
        readonly PictureBox _picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
        readonly Label _caption = new Label { Dock = DockStyle.Bottom, Height = 16, TextAlign = ContentAlignment.MiddleCenter, AutoEllipsis = true };

        public Image Thumbnail { get => _picture.Image; set => _picture.Image = value; }
        public string Caption { get => _caption.Text; set => _caption.Text = value; }

        public ThumbnailView()
        {
            Size = new Size(100, 100);
            Controls.Add(_picture);
            Controls.Add(_caption);
        }
    }

    /// <summary>Soundex codes for surnames.</summary>
    public static class SoundexCalculatorDialog
    {
        /// <summary>The soundex code of name with length characters (letter then digits, padded with zeros).</summary>
        public static string Compute(string name, int length)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            var letters = name.ToUpperInvariant().Where(c => c >= 'A' && c <= 'Z').ToArray();
            if (letters.Length == 0) return string.Empty;
            const string codes = "01230120022455012623010202"; // A..Z
            var sb = new StringBuilder();
            sb.Append(letters[0]);
            char last = codes[letters[0] - 'A'];
            for (int i = 1; i < letters.Length && sb.Length < length; i++)
            {
                char c = letters[i];
                char code = codes[c - 'A'];
                if (code != '0' && code != last) sb.Append(code);
                if (c != 'H' && c != 'W') last = code;
            }
            while (sb.Length < length) sb.Append('0');
            return sb.ToString(0, Math.Min(length, sb.Length));
        }
    }

    /// <summary>
    /// Runs the host's find-person dialog: shows the people of the tree (less ExcludeList), starting on Person, and leaves the
    /// chosen person in Person (null when cancelled). Tests and callers without a user set NextResult to the person a user
    /// would pick.
    /// </summary>
    public class FindPersonDialogController : WorkItemController
    {
        /// <summary>When set, Run picks this person instead of showing the dialog (then clears it).</summary>
        public static Func<FindPersonDialogController, IPerson> NextResult { get; set; }

        public IPerson Person { get; set; }
        public List<IPerson> ExcludeList { get; set; }

        public override void Run()
        {
            var pick = NextResult;
            if (pick != null)
            {
                NextResult = null;
                Person = pick(this);
                return;
            }

            var dataService = WorkItem.Services.Get<IDataService>();
            var people = dataService == null ? new List<IPerson>() : dataService.People.GetAll()
                .Where(p => ExcludeList == null || !ExcludeList.Any(x => x.ID.Equals(p.ID))).ToList();
            using (var form = new Form { Text = "Find Person", Size = new Size(360, 420), StartPosition = FormStartPosition.CenterParent })
            {
                var list = new ListBox { Dock = DockStyle.Fill, DataSource = people, DisplayMember = "Name" };
                list.Format += (s, e) => e.Value = (e.ListItem as IPerson)?.ToString();
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                form.Controls.Add(list);
                form.Controls.Add(ok);
                form.AcceptButton = ok;
                form.Shown += (s, e) => { if (Person != null) list.SelectedItem = people.FirstOrDefault(p => p.ID.Equals(Person.ID)); };
                list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
                Person = form.ShowDialog() == DialogResult.OK ? list.SelectedItem as IPerson : null;
            }
        }
    }

    /// <summary>
    /// Scope around a modal screen that a controller or presenter (owner) opens on its work item; scopes nest, and Current is
    /// the innermost open one on this thread.
    /// </summary>
    public sealed class PublishBehavior : IDisposable
    {
        [ThreadStatic] static PublishBehavior _current;
        readonly PublishBehavior _outer;
        bool _disposed;

        public static PublishBehavior Current => _current;
        public object Owner { get; }
        public WorkItem WorkItem { get; }
        public object State { get; }

        public PublishBehavior(object owner, WorkItem workItem, object state = null)
        {
            Owner = owner;
            WorkItem = workItem;
            State = state;
            _outer = _current;
            _current = this;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_current == this) _current = _outer;
        }
    }

    public static class WorkItemExtensions
    {
        /// <summary>The person's ID in the online tree linked to this file; the person's external ID when no link is known.</summary>
        public static PersonID GetPersonAmtId(this WorkItem workItem, IPerson person)
        {
            return person.ExternalID;
        }
    }
}

namespace FTM.UI.Common.FamilyNode
{
    /// <summary>Turns a System.Drawing bitmap into a WPF image source.</summary>
    public class BitmapToImageSourceConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Image image)) return null;
            var stream = new MemoryStream();
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
            stream.Position = 0;
            var result = new System.Windows.Media.Imaging.BitmapImage();
            result.BeginInit();
            result.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
            result.StreamSource = stream;
            result.EndInit();
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}

namespace FTM.UI.Common.PeopleCollection.Views
{
    public class PeopleCollectionListView
    {
        /// <summary>A named people filter: the IDs it keeps and how many.</summary>
        public class ChangedFilterItem
        {
            public string Name { get; set; }
            public List<int> PersonIDs { get; set; }
            public int Count { get; set; }

            public ChangedFilterItem(string name, List<int> personIDs, int count)
            {
                Name = name;
                PersonIDs = personIDs;
                Count = count;
            }
        }
    }
}

namespace FTM.UI.Common.Constants
{
    public class CommandNames
    {
        public const string People_View = "People_View";
        public const string EditPerson = "EditPerson";
    }

    public class EventTopicNames
    {
        public const string ProgramSettingsChanged = "ProgramSettingsChanged";
        public const string ProductRegistered = "ProductRegistered";
        public const string FocusResearchLeftView = "FocusResearchLeftView";
        public const string HintSelected = "HintSelected";
        public const string FamilySearchHintSelected = "FamilySearchHintSelected";
        public const string FindmypastHintSelected = "FindmypastHintSelected";
    }

    public class StateMemberNames
    {
        public const string SelectedPerson = "SelectedPerson";
        public const string PersonMru = "PersonMru";
    }

    public class TraceSourceNames { }

    public class WorkspaceNames
    {
        public const string MainWorkspace = "MainWorkspace";
    }

    public class UIExtensionSiteNames
    {
        public const string MainToolbar = "MainToolbar";
        public const string ViewMenu = "ViewMenu";
        public const string EndMenu = "EndMenu";
    }
}
