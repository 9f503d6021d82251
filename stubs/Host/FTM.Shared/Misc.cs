// Stand-in for smaller FTM.Shared parts: the browser view contract, view-model base, WPF host wrapper, merge text control.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Input;
using FTM.Connectivity;
using TaldaTor.Shared.Interfaces;

namespace FTM.Shared
{
    /// <summary>Which person a mini navigator button selects, with the family shown around it.</summary>
    public class SubSelectPersonInfo
    {
        public IPerson Person { get; set; }
        public IPerson DisplayedChild { get; set; }
        public IPerson DisplayedFather { get; set; }
        public IPerson DisplayedMother { get; set; }
        public IRelationship DisplayedRelationship { get; set; }
        /// <summary>People whose buttons are shown disabled.</summary>
        public List<PersonID> DisabledPeople { get; set; } = new List<PersonID>();
    }

    /// <summary>A command running a delegate.</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute) { _execute = execute; }

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute?.Invoke();
    }

    /// <summary>A command running a delegate with a typed parameter.</summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute) { _execute = execute; }

        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => _execute?.Invoke(parameter is T t ? t : (T)Convert.ChangeType(parameter, typeof(T)));
    }

}

namespace FTM.Shared.Interfaces
{
    /// <summary>A view that shows web pages in an embedded browser.</summary>
    public interface IBrowserView
    {
        IMyWebBrowser Browser { get; }
        ConnectionState ConnectionState { set; }
        void Navigate(string url);
        void Wait(bool wait);
    }
}

namespace FTM.Shared.ViewModels
{
    /// <summary>Base of view models: property change notification.</summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace FTM.Shared.Controls.WPFUtils
{
    /// <summary>Hosts a WPF view in WinForms, with its view model as data context.</summary>
    public class WpfHostWrapper<TView, TViewModel> : System.Windows.Forms.Integration.ElementHost
        where TView : System.Windows.FrameworkElement, new()
    {
        public WpfHostWrapper(TViewModel viewModel)
        {
            ViewModel = viewModel;
            var view = new TView { DataContext = viewModel };
            Child = view;
        }

        public TViewModel ViewModel { get; }
    }
}

namespace FTM.Shared
{
    using System.Collections.Generic;
    using System.Drawing;

    /// <summary>Media added to or removed from a container.</summary>
    public class MediaEventArgs : EventArgs
    {
        public MediaEventArgs(IList<IMedia> media) : this(null, media) { }

        public MediaEventArgs(IMediaContainer mediaContainer, IList<IMedia> media)
        {
            MediaContainer = mediaContainer;
            Media = media;
        }

        public IMediaContainer MediaContainer { get; }
        public IList<IMedia> Media { get; }

        public static IList<IMedia> MediaToList(IMedia media) => new List<IMedia> { media };
    }

    /// <summary>The person (and family) a research panel is focused on.</summary>
    public class FamilyInfo
    {
        public IPerson FocusPerson { get; set; }
    }

    /// <summary>The host's fact editing dialog: shows the fact's text for editing; OK keeps the edit.</summary>
    public class EditFactDialog : Form
    {
        private readonly TextBox _text = new TextBox { Dock = DockStyle.Top };
        private IFact _fact;

        public EditFactDialog()
        {
            Text = "Edit <FactType>";
            ClientSize = new Size(360, 90);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(190, 55) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(275, 55) };
            Controls.AddRange(new Control[] { _text, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public FactTypeID FactTypeID { get; set; }

        /// <summary>Name parts corrected while editing (none in this dialog).</summary>
        public Dictionary<FactTypeID, string> NameFixes { get; set; }

        public IFact Fact
        {
            get { return _fact; }
            set { _fact = value; _text.Text = value?.Text; }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && _fact != null && _fact.Text != _text.Text)
                _fact = new TaldaTor.Shared.Data.Fact(null, new FactData(_fact) { Text = new TaldaTor.Shared.Text(_text.Text) });
            base.OnFormClosing(e);
        }
    }
}

namespace FTM.Shared.Models
{
    /// <summary>What could not be understood when a name text was parsed.</summary>
    public class NameParseError
    {
        public NameParseError(string text, string message)
        {
            Text = text;
            Message = message;
        }

        public string Text { get; }
        public string Message { get; }
    }

    public class NameParseEventArgs : EventArgs
    {
        public NameParseEventArgs(NameParseError error) { Error = error; }

        public NameParseError Error { get; }
    }
}
