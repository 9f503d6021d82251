// Stand-in for the host's FTM.UI, FTM.UI.ExDuplicates, FTM.UI.PersonNameEditing and FTM.Media.Views screens as src uses them:
// the media thumbnail and list, the exact-duplicates window with its view model, and the person-name editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TaldaTor.Shared.Interfaces;

namespace FTM.UI
{
    /// <summary>A media thumbnail that knows its media item; its remove button raises removeThumbEvent.</summary>
    public class ImageThumbnail : FTM.UI.Common.ThumbnailView
    {
        public delegate void RemoveThumbHandler(ImageThumbnail thumb);

        public event RemoveThumbHandler removeThumbEvent;

        public MediaData MediaData { get; set; }

        public ImageThumbnail(bool showRemoveButton)
        {
            if (showRemoveButton)
            {
                var remove = new Button { Text = "x", Size = new Size(18, 18), Anchor = AnchorStyles.Top | AnchorStyles.Right, FlatStyle = FlatStyle.Flat };
                remove.Location = new Point(Width - remove.Width - 2, 2);
                remove.Click += (s, e) => removeThumbEvent?.Invoke(this);
                Controls.Add(remove);
                remove.BringToFront();
            }
        }
    }
}

namespace FTM.Media.Views
{
    [Flags]
    public enum MenuOptions { None = 0 }

    public enum MediaSize { Small = 0, Medium = 1, Large = 2, ExtraLarge = 3 }

    /// <summary>A list of media items (caption and file name) of one media container.</summary>
    public class MediaListView : ListView
    {
        public bool AllowAdd { get; set; }
        public bool AllowDelete { get; set; }
        public bool AllowDragBetween { get; set; }
        public bool AllowDragIn { get; set; }
        public bool AllowDragMove { get; set; }
        public bool AllowDragOut { get; set; }
        public bool AllowDuplicates { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowViewDetails { get; set; }
        public MenuOptions ContextMenuOptions { get; set; }
        public bool IgnoreSavedMediaSize { get; set; }
        public MediaSize ImageSize { get; set; }
        public bool IsCollectionView { get; set; }
        public bool MultipleSelect { get => MultiSelect; set => MultiSelect = value; }
        public bool PublishEvents { get; set; }
        public bool SelectFirstItem { get; set; }
        public bool ShowContextMenu { get; set; }
        public bool ShowDetailsView { get; set; }
        public bool ShowToolTips { get => ShowItemToolTips; set => ShowItemToolTips = value; }
        public bool ShowUsageInsteadOfUnlink { get; set; }
        public IMediaContainer MediaContainer { get; set; }

        public MediaListView()
        {
            View = View.List;
        }

        /// <summary>Lists the given media items (IMedia), selecting selected when given (or the first when SelectFirstItem).</summary>
        public void InitializeView(IEnumerable media, IMedia selected)
        {
            BeginUpdate();
            Items.Clear();
            foreach (var m in (media ?? new object[0]).OfType<IMedia>())
            {
                var item = new ListViewItem(string.IsNullOrEmpty(m.Caption) ? m.Filename : m.Caption) { Tag = m, ToolTipText = m.Filename };
                Items.Add(item);
                if (selected != null && selected.ID.Equals(m.ID)) item.Selected = true;
            }
            if (selected == null && SelectFirstItem && Items.Count > 0) Items[0].Selected = true;
            EndUpdate();
        }
    }
}

namespace FTM.UI.ExDuplicates
{
    /// <summary>Takes the user to a person, fact or citation elsewhere in the program.</summary>
    public interface IFtmObjectNavigator
    {
        void NavigateToPerson(IPerson person);
        void NavigateToFact(IFact fact);
        void NavigateToCitation(ICitation citation);
    }

    /// <summary>The data behind the exact-duplicates window.</summary>
    public class ExactDuplicatesViewModel
    {
        public object DatabaseManager { get; }
        public IDataService DataService { get; }
        public IFtmObjectNavigator Navigator { get; }
        public object DbProvider { get; }
        public FTM.Shared.Services.ICommandPublicationService CommandPublicationService { get; }
        public ExactDuplicates OwnerWindow { get; set; }

        public ExactDuplicatesViewModel(object databaseManager, IDataService dataService, IFtmObjectNavigator navigator, object dbProvider,
            FTM.Shared.Services.ICommandPublicationService commandPublicationService)
        {
            DatabaseManager = databaseManager;
            DataService = dataService;
            Navigator = navigator;
            DbProvider = dbProvider;
            CommandPublicationService = commandPublicationService;
        }
    }

    /// <summary>
    /// The host's exact-duplicates window (a WPF window there). Plain stand-in: it keeps its place and size, Show / Activate mark
    /// it shown, Close raises Closing (cancellable) then Closed.
    /// </summary>
    public class ExactDuplicates
    {
        public object DataContext { get; set; }
        public System.Windows.WindowStartupLocation WindowStartupLocation { get; set; }
        public double Width { get; set; } = 800;
        public double Height { get; set; } = 600;
        public double Left { get; set; }
        public double Top { get; set; }
        public bool IsVisible { get; private set; }

        public event CancelEventHandler Closing;
        public event EventHandler Closed;

        public void Show() => IsVisible = true;

        public bool Activate() => IsVisible;

        public void Close()
        {
            if (!IsVisible) return;
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel) return;
            IsVisible = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace FTM.UI.PersonNameEditing
{

    /// <summary>The data behind the person-name editor: the name being edited, the user's answer and any name fixes.</summary>
    public class PersonNameInputViewModel
    {
        readonly Action<DialogResult> _resultSetter;

        public string Title { get; }
        public IPersonName PersonName { get; private set; }
        public object ParseErrors { get; private set; }
        public DialogResult Result { get; private set; } = DialogResult.None;
        public Dictionary<FactTypeID, string> Fixes { get; set; }

        public PersonNameInputViewModel(string title, Action<DialogResult> resultSetter)
        {
            Title = title;
            _resultSetter = resultSetter;
        }

        /// <summary>What went wrong in the last ParseName (null when the text gave a name).</summary>
        public string ParseError { get; private set; }

        public void LoadName(IPersonName personName, object parseErrors)
        {
            PersonName = personName;
            ParseErrors = parseErrors;
        }

        /// <summary>
        /// Reads a name from text: "Given /Family/ Suffix" when the family name is marked with slashes, else the last word is
        /// the family name and the words before it the given names.
        /// </summary>
        public void ParseName(string text)
        {
            text = (text ?? "").Trim();
            ParseError = null;
            if (text.Length == 0)
            {
                PersonName = null;
                ParseError = "No name was found in the text.";
                return;
            }
            int a = text.IndexOf('/'), b = a < 0 ? -1 : text.IndexOf('/', a + 1);
            if (b > a)
            {
                PersonName = new TaldaTor.Shared.PersonName(text.Substring(0, a).Trim(), text.Substring(a + 1, b - a - 1).Trim(), text.Substring(b + 1).Trim());
                return;
            }
            var words = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            PersonName = words.Length == 1
                ? new TaldaTor.Shared.PersonName(words[0], "", "")
                : new TaldaTor.Shared.PersonName(string.Join(" ", words.Take(words.Length - 1)), words[words.Length - 1], "");
            if (words.Length == 1) ParseError = "The name has no family name.";
        }

        /// <summary>The user's answer: OK keeps PersonName, Cancel drops the edit.</summary>
        public void Close(DialogResult result)
        {
            Result = result;
            _resultSetter?.Invoke(result);
        }
    }

    /// <summary>
    /// The host's person-name editor (a WPF window there). Plain stand-in: ShowDialog shows the name with OK / Cancel and hands
    /// the answer to its PersonNameInputViewModel; NextResult, when set, answers instead of a user.
    /// </summary>
    public class PersonNameInputDialog
    {
        public static DialogResult? NextResult { get; set; }

        public object DataContext { get; set; }
        public bool? DialogResult { get; set; }

        public bool? ShowDialog()
        {
            var vm = DataContext as PersonNameInputViewModel;
            System.Windows.Forms.DialogResult answer;
            if (NextResult.HasValue)
            {
                answer = NextResult.Value;
                NextResult = null;
            }
            else
            {
                using (var form = new Form { Text = vm?.Title ?? "", Size = new Size(360, 130), StartPosition = FormStartPosition.CenterParent, FormBorderStyle = FormBorderStyle.FixedDialog })
                {
                    var ok = new Button { Text = "OK", DialogResult = System.Windows.Forms.DialogResult.OK, Dock = DockStyle.Right };
                    var cancel = new Button { Text = "Cancel", DialogResult = System.Windows.Forms.DialogResult.Cancel, Dock = DockStyle.Right };
                    var buttons = new Panel { Dock = DockStyle.Bottom, Height = 28 };
                    buttons.Controls.Add(ok);
                    buttons.Controls.Add(cancel);
                    form.Controls.Add(new Label { Text = vm?.PersonName?.ToString() ?? "", Dock = DockStyle.Fill });
                    form.Controls.Add(buttons);
                    form.AcceptButton = ok;
                    form.CancelButton = cancel;
                    answer = form.ShowDialog();
                }
            }
            if (vm != null) vm.Close(answer);
            else DialogResult = answer == System.Windows.Forms.DialogResult.OK ? true : answer == System.Windows.Forms.DialogResult.Cancel ? false : (bool?)null;
            return DialogResult;
        }
    }
}
