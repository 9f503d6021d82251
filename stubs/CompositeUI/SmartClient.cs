// Stand-in for the Smart Client library (Microsoft.Practices.SmartClient.Library and .Commands), written from src's calls: module base, work-item controllers, controlled work items, presenters, the work-item activation service.
using System;
using System.Configuration;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.ObjectBuilder;

namespace Microsoft.Practices.SmartClient.Library
{
    /// <summary>Base of a module: the shell calls AddServices, then Load.</summary>
    public class MyModule
    {
        protected WorkItem _rootWorkItem;

        public MyModule(WorkItem rootWorkItem) { _rootWorkItem = rootWorkItem; }

        public virtual void AddServices() { }

        public virtual void Load() { }

        /// <summary>The module's settings, for the shell to load and save.</summary>
        public virtual ApplicationSettingsBase[] Settings => new ApplicationSettingsBase[0];
    }

    /// <summary>Controller of a ControlledWorkItem; built in that work item, which it gets as WorkItem.</summary>
    public class WorkItemController
    {
        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public virtual void Run() { }
    }

    /// <summary>A work item that builds its controller when it is added to its parent; Run runs the controller.</summary>
    public class ControlledWorkItem<TController> : WorkItem
    {
        public TController Controller { get; private set; }

        internal override void OnBuiltUp() => Controller = Items.AddNew<TController>();

        public void Run() => (Controller as WorkItemController)?.Run();
    }

    /// <summary>Base of the presenters: the view sets itself as View; WorkItem is the work item the presenter is built in.</summary>
    public class Presenter<TView> : IBuilderAware, IDisposable
    {
        TView _view;

        [ServiceDependency]
        public WorkItem WorkItem { get; set; }

        public TView View
        {
            get => _view;
            set { _view = value; OnViewSet(); }
        }

        protected virtual void OnViewSet() { }

        /// <summary>Called by the view when it is ready.</summary>
        public virtual void OnViewReady() { }

        public virtual void OnBuiltUp(string id) { }

        public virtual void OnTearingDown() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public interface IWorkItemActivationService
    {
        void ChangeStatus(WorkItem workItem);
    }

    /// <summary>Keeps one active branch: activating a work item deactivates the previously active one and its parents up to
    /// the parent the two share.</summary>
    public class WorkItemActivationService : IWorkItemActivationService
    {
        readonly object _sync = new object();

        public WorkItem ActiveWorkItem { get; private set; }

        public void ChangeStatus(WorkItem workItem)
        {
            lock (_sync)
            {
                if (workItem.Status != WorkItemStatus.Active || workItem == ActiveWorkItem) return;
                var previous = ActiveWorkItem;
                ActiveWorkItem = workItem;
                for (var wi = previous; wi != null && !IsAncestorOrSelf(wi, workItem); wi = wi.Parent)
                    wi.Deactivate();
            }
        }

        static bool IsAncestorOrSelf(WorkItem candidate, WorkItem of)
        {
            for (var wi = of; wi != null; wi = wi.Parent)
                if (wi == candidate) return true;
            return false;
        }
    }

    /// <summary>The topics work items create.</summary>
    public class MyEventTopic : EventTopic
    {
        public MyEventTopic(string name) : base(name) { }

        /// <summary>Set by publishers that fire the topic from inside another topic's handler on purpose.</summary>
        public bool SkipFiringChainWarning { get; set; }
    }
}

namespace Microsoft.Practices.SmartClient.Library.Commands
{
    /// <summary>A command handler that opens a view (a navigation target); ResourceType holds its display texts.</summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class NavigationHandlerAttribute : CommandHandlerAttribute
    {
        public NavigationHandlerAttribute(string commandName, Type resourceType) : base(commandName) { ResourceType = resourceType; }
        public Type ResourceType { get; }
    }

    /// <summary>The commands work items create: besides Execute() they can pass arguments to the handlers.</summary>
    public class MyCommand : Command
    {
        public MyCommand(string name) : base(name) { }

        public void Execute(EventArgs e) => Execute(this, e);
    }
}
