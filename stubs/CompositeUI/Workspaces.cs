// Stand-in for the Composite UI Application Block's smart parts and workspaces (Microsoft.Practices.CompositeUI.SmartParts, Microsoft.Practices.CompositeUI.WinForms), written from src's calls: IWorkspace and the DeckWorkspace control.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.Practices.CompositeUI.SmartParts
{
    /// <summary>Marks a control as a smart part: built (injected) when the control that contains it is built.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SmartPartAttribute : Attribute { }

    public interface ISmartPartInfo
    {
        string Title { get; set; }
        string Description { get; set; }
    }

    public class WorkspaceEventArgs : EventArgs
    {
        public WorkspaceEventArgs(object smartPart) { SmartPart = smartPart; }
        public object SmartPart { get; }
    }

    public class WorkspaceCancelEventArgs : CancelEventArgs
    {
        public WorkspaceCancelEventArgs(object smartPart) { SmartPart = smartPart; }
        public object SmartPart { get; }
    }

    /// <summary>A place that shows smart parts.</summary>
    public interface IWorkspace
    {
        object ActiveSmartPart { get; }
        ReadOnlyCollection<object> SmartParts { get; }
        event EventHandler<WorkspaceEventArgs> SmartPartActivated;
        event EventHandler<WorkspaceCancelEventArgs> SmartPartClosing;
        void Show(object smartPart);
        void Show(object smartPart, ISmartPartInfo smartPartInfo);
        void Activate(object smartPart);
        void Hide(object smartPart);
        void Close(object smartPart);
    }
}

namespace Microsoft.Practices.CompositeUI.WinForms
{
    using Microsoft.Practices.CompositeUI.SmartParts;

    /// <summary>Shows its smart parts docked fill, one above the other: the last shown or activated one is on top.</summary>
    public class DeckWorkspace : Control, IWorkspace
    {
        readonly List<Control> _smartParts = new List<Control>();

        public object ActiveSmartPart { get; private set; }
        public ReadOnlyCollection<object> SmartParts => new ReadOnlyCollection<object>(_smartParts.Cast<object>().ToList());
        public event EventHandler<WorkspaceEventArgs> SmartPartActivated;
        public event EventHandler<WorkspaceCancelEventArgs> SmartPartClosing;

        public void Show(object smartPart) => Show(smartPart, null);

        public void Show(object smartPart, ISmartPartInfo smartPartInfo)
        {
            var control = (Control)smartPart;
            if (!_smartParts.Contains(control))
            {
                _smartParts.Add(control);
                control.Dock = DockStyle.Fill;
                control.Disposed += SmartPart_Disposed;
                Controls.Add(control);
            }
            Activate(control);
        }

        public void Activate(object smartPart)
        {
            var control = (Control)smartPart;
            // A smart part this workspace does not hold is ignored here, and also by Hide and
            // Close below; the Composite UI Application Block's workspaces throw an
            // ArgumentException for it instead.
            if (!_smartParts.Contains(control)) return;
            control.Show();
            control.BringToFront();
            ActiveSmartPart = control;
            SmartPartActivated?.Invoke(this, new WorkspaceEventArgs(control));
        }

        public void Hide(object smartPart)
        {
            var control = (Control)smartPart;
            if (!_smartParts.Contains(control)) return;
            control.Hide();
            if (ActiveSmartPart == control) ActivateTopmost(control);
        }

        public void Close(object smartPart)
        {
            var control = (Control)smartPart;
            if (!_smartParts.Contains(control)) return;
            var args = new WorkspaceCancelEventArgs(control);
            SmartPartClosing?.Invoke(this, args);
            if (args.Cancel) return;
            Remove(control);
        }

        void SmartPart_Disposed(object sender, EventArgs e) => Remove((Control)sender);

        void Remove(Control control)
        {
            _smartParts.Remove(control);
            control.Disposed -= SmartPart_Disposed;
            if (!control.IsDisposed) Controls.Remove(control);
            if (ActiveSmartPart == control) ActivateTopmost(null);
        }

        void ActivateTopmost(Control except)
        {
            ActiveSmartPart = null;
            var next = _smartParts.LastOrDefault(c => c != except);
            if (next != null) Activate(next);
        }
    }
}
