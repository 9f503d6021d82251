// Stand-in for the Composite UI Application Block's core (Microsoft.Practices.CompositeUI), written from src's calls: the WorkItem with its collections, and the builder that injects [ServiceDependency]/[CreateNew] and wires event topics and commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.CompositeUI.UIElements;
using Microsoft.Practices.ObjectBuilder;
using Microsoft.Practices.SmartClient.Library;
using Microsoft.Practices.SmartClient.Library.Commands;

namespace Microsoft.Practices.CompositeUI
{
    /// <summary>
    /// Keeps a tree of work items, each holding its services, items, smart parts, workspaces and
    /// commands, with event topics shared from the root. Most objects added through a collection's
    /// Add or AddNew are passed through Builder, which injects services by type, wires topics and
    /// command handlers, and records each wiring so that TearDown can undo it. Terminate first
    /// terminates the children, then tears down and disposes what the work item holds, and finally
    /// leaves its parent.
    /// </summary>
    public enum WorkItemStatus { Active, Inactive, Terminated }

    /// <summary>The builder sets the property (or parameter) to the service of its type, searched from the work item up.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class ServiceDependencyAttribute : Attribute { }

    public class ServiceMissingException : Exception
    {
        public ServiceMissingException(string message) : base(message) { }
    }

    public class WorkItem
    {
        readonly ManagedObjectCollection<EventTopic> _eventTopics;
        readonly UIExtensionSiteCollection _uiExtensionSites;
        WorkItemStatus _status = WorkItemStatus.Inactive;

        public WorkItem()
        {
            Services = new ServiceCollection(this);
            Items = new ManagedObjectCollection<object>(this, w => w.Items, false, null);
            SmartParts = new ManagedObjectCollection<object>(this, w => w.SmartParts, false, null);
            WorkItems = new ManagedObjectCollection<WorkItem>(this, w => w.WorkItems, false, null);
            Workspaces = new ManagedObjectCollection<IWorkspace>(this, w => w.Workspaces, true, null);
            Commands = new ManagedObjectCollection<Command>(this, w => w.Commands, true, id => new MyCommand(id));
            _eventTopics = new ManagedObjectCollection<EventTopic>(this, w => w._eventTopics, false, id => new MyEventTopic(id));
            _uiExtensionSites = new UIExtensionSiteCollection(this);
            Services.Add(typeof(WorkItem), this);
        }

        public WorkItem Parent { get; private set; }
        public WorkItem RootWorkItem => Parent == null ? this : Parent.RootWorkItem;
        public ServiceCollection Services { get; }
        public ManagedObjectCollection<object> Items { get; }
        public ManagedObjectCollection<object> SmartParts { get; }
        public ManagedObjectCollection<WorkItem> WorkItems { get; }
        public ManagedObjectCollection<IWorkspace> Workspaces { get; }
        public ManagedObjectCollection<Command> Commands { get; }
        /// <summary>Topics are shared by the whole tree of work items (held by the root).</summary>
        public ManagedObjectCollection<EventTopic> EventTopics => RootWorkItem._eventTopics;
        public UIExtensionSiteCollection UIExtensionSites => _uiExtensionSites;
        public State State { get; } = new State();
        public WorkItemStatus Status => _status;

        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler Terminating;

        public void Activate()
        {
            if (_status != WorkItemStatus.Inactive) return;
            _status = WorkItemStatus.Active;
            Activated?.Invoke(this, EventArgs.Empty);
            Services.Get<IWorkItemActivationService>()?.ChangeStatus(this);
        }

        public void Deactivate()
        {
            if (_status != WorkItemStatus.Active) return;
            _status = WorkItemStatus.Inactive;
            Deactivated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Terminates the child work items, unwires and disposes what this work item holds, and leaves the parent.</summary>
        public void Terminate()
        {
            if (_status == WorkItemStatus.Terminated) return;
            Terminating?.Invoke(this, EventArgs.Empty);
            foreach (var child in WorkItems.Select(p => p.Value).ToList()) child.Terminate();
            var held = SmartParts.Select(p => p.Value).Concat(Items.Select(p => p.Value)).Concat(Services.Local.Where(s => s != this)).Reverse().Distinct().ToList();
            SmartParts.Clear(); Items.Clear(); Services.Clear(); Workspaces.Clear();
            foreach (var o in held) { Builder.TearDown(o); (o as IDisposable)?.Dispose(); }
            _status = WorkItemStatus.Terminated;
            Parent?.WorkItems.Remove(this);
        }

        internal void SetParent(WorkItem parent) => Parent = parent;

        /// <summary>Called once the work item is built and added to its parent.</summary>
        internal virtual void OnBuiltUp() { }
    }

    /// <summary>The WorkItem's keyed state (missing keys read as null).</summary>
    public class State
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key]
        {
            get { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }
            set { lock (_values) _values[key] = value; }
        }
    }

    /// <summary>Objects of a work item by id; adding builds them up (injection, topics, commands), removing unwires them.</summary>
    public class ManagedObjectCollection<TItem> : IEnumerable<KeyValuePair<string, TItem>>
    {
        readonly WorkItem _owner;
        readonly Func<WorkItem, ManagedObjectCollection<TItem>> _same;
        readonly bool _searchUp;
        readonly Func<string, TItem> _create;
        readonly List<KeyValuePair<string, TItem>> _items = new List<KeyValuePair<string, TItem>>();

        internal ManagedObjectCollection(WorkItem owner, Func<WorkItem, ManagedObjectCollection<TItem>> same, bool searchUp, Func<string, TItem> create)
        {
            _owner = owner; _same = same; _searchUp = searchUp; _create = create;
        }

        /// <summary>Gets the item (searching parents where the collection does); commands and topics are created when missing.</summary>
        public TItem this[string id]
        {
            get
            {
                var item = Get(id);
                if (item == null && _create != null)
                {
                    lock (_items)
                    {
                        item = Local(id);
                        if (item == null) { item = _create(id); _items.Add(new KeyValuePair<string, TItem>(id, item)); }
                    }
                }
                return item;
            }
        }

        public void Add(TItem item) => Add(item, null);

        public void Add(TItem item, string id)
        {
            id = CheckFree(id);
            if (item is WorkItem wi) wi.SetParent(_owner);
            Builder.BuildUp(item, item is WorkItem w ? w : _owner, id);
            AddCore(item, id);
            if (!(item is WorkItem built)) return;
            // A work item whose controller cannot be built does not stay in the collection.
            try { built.OnBuiltUp(); }
            catch { lock (_items) _items.RemoveAll(p => ReferenceEquals(p.Value, item)); throw; }
        }

        internal void AddCore(TItem item, string id)
        {
            lock (_items) _items.Add(new KeyValuePair<string, TItem>(id, item));
        }

        /// <summary>A new id when none is given; an id already used in this collection is refused.</summary>
        internal string CheckFree(string id)
        {
            if (id != null && HasLocal(id)) throw new ArgumentException($"An object with the id {id} is already in the collection.", nameof(id));
            return id ?? Guid.NewGuid().ToString();
        }

        internal bool HasLocal(string id) { lock (_items) return _items.Any(p => p.Key == id); }

        public TTypeToBuild AddNew<TTypeToBuild>() where TTypeToBuild : TItem => (TTypeToBuild)AddNew(typeof(TTypeToBuild), null);

        public TTypeToBuild AddNew<TTypeToBuild>(string id) where TTypeToBuild : TItem => (TTypeToBuild)AddNew(typeof(TTypeToBuild), id);

        internal TItem AddNew(Type typeToBuild) => AddNew(typeToBuild, null);

        internal TItem AddNew(Type typeToBuild, string id)
        {
            if (typeof(WorkItem).IsAssignableFrom(typeToBuild))
            {
                var wi = (WorkItem)Activator.CreateInstance(typeToBuild);
                Add((TItem)(object)wi, id);
                return (TItem)(object)wi;
            }
            id = CheckFree(id);
            var item = (TItem)Builder.Build(typeToBuild, _owner, id);
            AddCore(item, id);
            return item;
        }

        public TItem Get(string id)
        {
            for (var wi = _owner; wi != null; wi = _searchUp ? wi.Parent : null)
            {
                var c = _same(wi);
                lock (c._items) { var item = c.Local(id); if (item != null) return item; }
            }
            return default(TItem);
        }

        public TTypeToGet Get<TTypeToGet>(string id) where TTypeToGet : TItem => Get(id) is TTypeToGet t ? t : default(TTypeToGet);

        TItem Local(string id) => _items.FirstOrDefault(p => p.Key == id).Value;

        internal bool ContainsObject(TItem item) { lock (_items) return _items.Any(p => ReferenceEquals(p.Value, item)); }

        public void Remove(TItem item)
        {
            int removed;
            lock (_items) removed = _items.RemoveAll(p => ReferenceEquals(p.Value, item));
            if (removed == 0) return;
            if (item is WorkItem wi) wi.Terminate();
            else Builder.TearDown(item);
        }

        internal void Clear() { lock (_items) _items.Clear(); }

        public IEnumerator<KeyValuePair<string, TItem>> GetEnumerator()
        {
            lock (_items) return _items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Services by registered type; lookups search the parent work items.</summary>
    public class ServiceCollection
    {
        readonly WorkItem _owner;
        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        internal ServiceCollection(WorkItem owner) { _owner = owner; }

        internal IEnumerable<object> Local { get { lock (_services) return _services.Values.ToList(); } }

        public void Add<TService>(TService serviceInstance) => Add(typeof(TService), serviceInstance);

        internal void Add(Type serviceType, object serviceInstance)
        {
            if (!(serviceInstance is WorkItem)) Builder.BuildUp(serviceInstance, _owner, null);
            // In this stub, a second service registered under the same type replaces the first
            // one, and the first is not torn down. The Composite UI Application Block's
            // ServiceCollection throws an ArgumentException instead when the type is already
            // registered. AddNew below overwrites in the same way.
            lock (_services) _services[serviceType] = serviceInstance;
        }

        public TService AddNew<TService>() => (TService)AddNew(typeof(TService), typeof(TService));

        public TService AddNew<TService, TRegisterAs>() where TService : TRegisterAs => (TService)AddNew(typeof(TService), typeof(TRegisterAs));

        internal object AddNew(Type serviceType, Type registerAs)
        {
            var service = Builder.Build(serviceType, _owner, null);
            lock (_services) _services[registerAs] = service;
            return service;
        }

        public TService Get<TService>() => (TService)Get(typeof(TService), false);

        public TService Get<TService>(bool ensureExists) => (TService)Get(typeof(TService), ensureExists);

        internal object Get(Type serviceType, bool ensureExists)
        {
            for (var wi = _owner; wi != null; wi = wi.Parent)
                lock (wi.Services._services)
                    if (wi.Services._services.TryGetValue(serviceType, out var s)) return s;
            if (ensureExists) throw new ServiceMissingException($"Service {serviceType} is not registered.");
            return null;
        }

        public void Remove<TService>() => Remove(typeof(TService));

        internal void Remove(Type serviceType)
        {
            object s;
            lock (_services) { if (!_services.TryGetValue(serviceType, out s)) return; _services.Remove(serviceType); }
            if (!(s is WorkItem)) Builder.TearDown(s);
        }

        internal void Clear() { lock (_services) _services.Clear(); }
    }

    /// <summary>Builds objects for a work item: constructor and property injection, event topics, command handlers,
    /// and for controls the workspaces and smart parts they contain.</summary>
    internal static class Builder
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // What was wired for each built object, undone by TearDown.
        static readonly ConditionalWeakTable<object, List<Action>> _wired = new ConditionalWeakTable<object, List<Action>>();

        internal static object Build(Type type, WorkItem workItem, string id)
        {
            var ctors = type.GetConstructors();
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectionConstructorAttribute), false))
                ?? (ctors.Length == 1 ? ctors[0] : ctors.FirstOrDefault(c => c.GetParameters().Length == 0));
            object obj;
            if (ctor == null) obj = Activator.CreateInstance(type, true);
            else
            {
                var args = ctor.GetParameters().Select(p => Resolve(p.ParameterType, p, workItem, p.Name)).ToArray();
                try { obj = ctor.Invoke(args); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); throw; }
            }
            BuildUp(obj, workItem, id);
            return obj;
        }

        static object Resolve(Type type, ICustomAttributeProvider member, WorkItem workItem, string name)
        {
            if (member.IsDefined(typeof(CreateNewAttribute), false))
                return workItem.Items.AddNew(type);
            var service = workItem.Services.Get(type, false);
            if (service == null && member.IsDefined(typeof(ServiceDependencyAttribute), false))
                throw new ServiceMissingException($"Service {type} needed for {name} is not registered.");
            return service;
        }

        internal static void BuildUp(object obj, WorkItem workItem, string id)
        {
            if (obj == null || _wired.TryGetValue(obj, out _)) return;
            var undo = new List<Action>();
            _wired.Add(obj, undo);
            var types = new List<Type>();
            // The framework's own base classes (Control, Form...) carry none of the attributes.
            for (var t = obj.GetType(); t != null && !(t.Namespace ?? "").StartsWith("System"); t = t.BaseType) types.Add(t);

            foreach (var p in types.SelectMany(t => t.GetProperties(All)))
            {
                if (!p.IsDefined(typeof(ServiceDependencyAttribute), false) && !p.IsDefined(typeof(CreateNewAttribute), false)) continue;
                var value = Resolve(p.PropertyType, p, workItem, p.Name);
                try { p.GetSetMethod(true).Invoke(obj, new[] { value }); }
                catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
            }

            foreach (var e in types.SelectMany(t => t.GetEvents(All)))
                foreach (EventPublicationAttribute a in e.GetCustomAttributes(typeof(EventPublicationAttribute), false))
                {
                    var topic = workItem.EventTopics[a.Topic];
                    topic.AddPublication(obj, e.Name, workItem, a.Scope);
                    undo.Add(() => topic.RemovePublication(obj, e.Name));
                }

            foreach (var m in types.SelectMany(t => t.GetMethods(All)))
            {
                foreach (EventSubscriptionAttribute a in m.GetCustomAttributes(typeof(EventSubscriptionAttribute), false))
                {
                    var topic = workItem.EventTopics[a.Topic];
                    topic.AddSubscription(obj, m, workItem, a.Thread);
                    undo.Add(() => topic.RemoveSubscription(obj, m.Name));
                }
                foreach (CommandHandlerAttribute a in m.GetCustomAttributes(typeof(CommandHandlerAttribute), true))
                {
                    var command = workItem.Commands[a.CommandName];
                    // Invoked by reflection so that handlers taking a derived EventArgs (MyCommand.Execute(e)) bind too.
                    EventHandler handler = (sender, e) =>
                    {
                        try { m.Invoke(obj, new[] { sender, e }); }
                        catch (TargetInvocationException ex) when (ex.InnerException != null) { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
                    };
                    command.ExecuteAction += handler;
                    undo.Add(() => command.ExecuteAction -= handler);
                }
            }

            if (obj is Control control) AddContained(control, workItem);
            (obj as IBuilderAware)?.OnBuiltUp(id);
        }

        /// <summary>Registers the workspaces inside a control by their Name and builds the [SmartPart] controls inside it.</summary>
        static void AddContained(Control parent, WorkItem workItem)
        {
            foreach (Control child in parent.Controls)
            {
                if (child is IWorkspace workspace)
                {
                    if (!string.IsNullOrEmpty(child.Name) && !workItem.Workspaces.HasLocal(child.Name))
                        workItem.Workspaces.AddCore(workspace, child.Name);
                }
                else if (child.GetType().IsDefined(typeof(SmartPartAttribute), true))
                {
                    if (!workItem.Items.ContainsObject(child) && !workItem.SmartParts.ContainsObject(child)) workItem.Items.Add(child);
                }
                else AddContained(child, workItem);
            }
        }

        internal static void TearDown(object obj)
        {
            if (obj == null || !_wired.TryGetValue(obj, out var undo)) return;
            _wired.Remove(obj);
            (obj as IBuilderAware)?.OnTearingDown();
            foreach (var a in undo) a();
        }
    }
}
