// Stand-in for the Composite UI Application Block's commands (Microsoft.Practices.CompositeUI.Commands and the WinForms ToolStripItem adapter), written from src's calls: named commands with handlers, a status and invokers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.WinForms;

namespace Microsoft.Practices.CompositeUI.Commands
{
    public enum CommandStatus { Enabled, Disabled, Unavailable }

    /// <summary>Marks a method (object sender, EventArgs e) that runs when the named command executes.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class CommandHandlerAttribute : Attribute
    {
        public CommandHandlerAttribute(string commandName) { CommandName = commandName; }
        public string CommandName { get; }
    }

    public class Command
    {
        CommandStatus _status = CommandStatus.Enabled;
        readonly List<CommandAdapter> _adapters = new List<CommandAdapter>();

        public Command(string name) { Name = name; }

        public string Name { get; }

        /// <summary>Handlers attached by [CommandHandler] methods.</summary>
        public event EventHandler ExecuteAction;

        public CommandStatus Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                foreach (var a in _adapters.ToArray()) a.OnStatusChanged(value);
            }
        }

        public void Execute() => Execute(this, EventArgs.Empty);

        /// <summary>Runs the handlers with the given arguments.</summary>
        protected void Execute(object sender, EventArgs e) => ExecuteAction?.Invoke(sender, e);

        /// <summary>Raising the invoker's event (a ToolStripItem's Click) executes the command; the status drives the item.</summary>
        public void AddInvoker(object invoker, string eventName)
        {
            var adapter = _adapters.OfType<ToolStripItemCommandAdapter>().FirstOrDefault();
            if (adapter == null) _adapters.Add(adapter = new ToolStripItemCommandAdapter { Command = this });
            adapter.AddInvoker(invoker, eventName);
        }

        public IList<TAdapter> FindAdapters<TAdapter>() where TAdapter : CommandAdapter => _adapters.OfType<TAdapter>().ToList();
    }

    /// <summary>Binds invokers (objects with an event) to a command.</summary>
    public abstract class CommandAdapter
    {
        public Command Command { get; internal set; }
        public abstract void AddInvoker(object invoker, string eventName);
        protected internal virtual void OnStatusChanged(CommandStatus status) { }

        /// <summary>An invoker's event: runs the command when it is enabled.</summary>
        protected void InvokerEvent(object sender, EventArgs e)
        {
            if (Command != null && Command.Status == CommandStatus.Enabled) Command.Execute();
        }

        protected void Hook(object invoker, string eventName)
        {
            var ev = invoker.GetType().GetEvent(eventName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var handler = Delegate.CreateDelegate(ev.EventHandlerType, this, typeof(CommandAdapter).GetMethod(nameof(InvokerEvent), BindingFlags.Instance | BindingFlags.NonPublic));
            ev.GetAddMethod(true).Invoke(invoker, new object[] { handler });
        }
    }
}

namespace Microsoft.Practices.CompositeUI.WinForms
{
    using Microsoft.Practices.CompositeUI.Commands;

    /// <summary>Binds ToolStripItems to a command; the command's status drives Enabled and Visible.</summary>
    public class ToolStripItemCommandAdapter : CommandAdapter
    {
        public Dictionary<ToolStripItem, List<string>> Invokers { get; } = new Dictionary<ToolStripItem, List<string>>();

        public override void AddInvoker(object invoker, string eventName)
        {
            var item = (ToolStripItem)invoker;
            if (!Invokers.TryGetValue(item, out var events)) Invokers[item] = events = new List<string>();
            events.Add(eventName);
            Hook(item, eventName);
            Apply(item, Command.Status);
        }

        protected internal override void OnStatusChanged(CommandStatus status)
        {
            foreach (var item in Invokers.Keys.ToList()) Apply(item, status);
        }

        static void Apply(ToolStripItem item, CommandStatus status)
        {
            item.Enabled = status == CommandStatus.Enabled;
            item.Visible = status != CommandStatus.Unavailable;
        }
    }
}
