// Stand-in for the Enterprise Library caching and logging parts (Microsoft.Practices.EnterpriseLibrary.*), written from src's calls: cache managers from the "cachingConfiguration" section with their backing stores, cache items and expirations, and Logger.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Practices.EnterpriseLibrary.Caching.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    public enum CacheItemPriority { None, Low, Normal, High, NotRemovable }

    /// <summary>Would refresh an item when it leaves the cache (callers pass null).</summary>
    public interface ICacheItemRefreshAction { }

    public interface ICacheItemExpiration
    {
        bool HasExpired();
        void Notify();
        void Initialize(CacheItem owningCacheItem);
    }

    public class CacheItem
    {
        readonly ICacheItemExpiration[] _expirations;

        public CacheItem(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations)
            : this(DateTime.Now, key, value, scavengingPriority, refreshAction, expirations) { }

        public CacheItem(DateTime lastAccessedTime, string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations)
        {
            LastAccessedTime = lastAccessedTime; Key = key; Value = value; ScavengingPriority = scavengingPriority; RefreshAction = refreshAction;
            _expirations = expirations ?? new ICacheItemExpiration[0];
            foreach (var e in _expirations) e.Initialize(this);
        }

        public string Key { get; }
        public object Value { get; }
        public DateTime LastAccessedTime { get; internal set; }
        public CacheItemPriority ScavengingPriority { get; }
        public ICacheItemRefreshAction RefreshAction { get; }
        public ICacheItemExpiration[] GetExpirations() => (ICacheItemExpiration[])_expirations.Clone();
        internal bool HasExpired() => _expirations.Any(e => e.HasExpired());
    }

    /// <summary>Where a cache manager keeps its items.</summary>
    public interface IBackingStore : IDisposable
    {
        int Count { get; }
        void Add(CacheItem newCacheItem);
        void Remove(string key);
        void UpdateLastAccessedTime(string key, DateTime timestamp);
        void Flush();
        Hashtable Load();
    }

    public interface ICacheManager
    {
        void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations);
        bool Contains(string key);
        object GetData(string key);
        void Remove(string key);
        void Flush();
    }

    /// <summary>Items in memory, written through to the backing store (loaded from it when the manager is made); expired items read as missing.</summary>
    public class CacheManager : ICacheManager, IDisposable
    {
        readonly Hashtable _items;

        readonly string _name;

        internal CacheManager(string name, IBackingStore backingStore)
        {
            _name = name;
            BackingStore = backingStore;
            _items = backingStore.Load();
        }

        /// <summary>The store the items are written to.</summary>
        public IBackingStore BackingStore { get; }

        public void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations)
        {
            var item = new CacheItem(key, value, scavengingPriority, refreshAction, expirations);
            lock (_items)
            {
                BackingStore.Add(item);
                _items[key] = item;
            }
        }

        public bool Contains(string key) => Live(key) != null;

        public object GetData(string key)
        {
            var item = Live(key);
            if (item == null) return null;
            item.LastAccessedTime = DateTime.Now;
            foreach (var e in item.GetExpirations()) e.Notify();
            BackingStore.UpdateLastAccessedTime(key, item.LastAccessedTime);
            return item.Value;
        }

        CacheItem Live(string key)
        {
            lock (_items)
            {
                var item = (CacheItem)_items[key];
                if (item == null || !item.HasExpired()) return item;
                _items.Remove(key);
                BackingStore.Remove(key);
            }
            return null;
        }

        public void Remove(string key)
        {
            lock (_items)
            {
                _items.Remove(key);
                BackingStore.Remove(key);
            }
        }

        public void Flush()
        {
            lock (_items)
            {
                _items.Clear();
                BackingStore.Flush();
            }
        }

        /// <summary>Disposes the store; the factory makes a new manager when the name is asked for again.</summary>
        public void Dispose()
        {
            CacheFactory.Forget(_name, this);
            BackingStore.Dispose();
        }
    }

    /// <summary>Makes the cache managers named in the application's "cachingConfiguration" section (one per name).</summary>
    public static class CacheFactory
    {
        static readonly Dictionary<string, CacheManager> _managers = new Dictionary<string, CacheManager>();

        public static ICacheManager GetCacheManager(string cacheManagerName)
        {
            lock (_managers)
            {
                if (!_managers.TryGetValue(cacheManagerName, out var manager))
                {
                    var settings = ConfigurationManager.GetSection(CacheManagerSettings.SectionName) as CacheManagerSettings
                        ?? throw new ConfigurationErrorsException($"The configuration section {CacheManagerSettings.SectionName} is missing.");
                    _managers[cacheManagerName] = manager = new CacheManager(cacheManagerName, settings.CreateBackingStore(cacheManagerName));
                }
                return manager;
            }
        }

        internal static void Forget(string name, CacheManager manager)
        {
            lock (_managers)
                if (_managers.TryGetValue(name, out var m) && m == manager) _managers.Remove(name);
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching.Expirations
{
    /// <summary>Expires at a fixed time (given as a time or as a span from now); the time must lie in the future.</summary>
    public class AbsoluteTime : ICacheItemExpiration
    {
        public AbsoluteTime(DateTime absoluteTime)
        {
            if (absoluteTime.ToUniversalTime() <= DateTime.UtcNow) throw new ArgumentOutOfRangeException(nameof(absoluteTime), "The expiration time must be in the future.");
            AbsoluteExpirationTime = absoluteTime;
        }

        public AbsoluteTime(TimeSpan timeFromNow) : this(DateTime.Now + timeFromNow) { }

        public DateTime AbsoluteExpirationTime { get; }

        public bool HasExpired() => DateTime.UtcNow >= AbsoluteExpirationTime.ToUniversalTime();

        public void Notify() { }

        public void Initialize(CacheItem owningCacheItem) { }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching.BackingStoreImplementations
{
    /// <summary>Base of the backing stores: items are stored under the hash code of their key.</summary>
    public abstract class BaseBackingStore : IBackingStore
    {
        public abstract int Count { get; }

        public void Add(CacheItem newCacheItem)
        {
            var storageKey = newCacheItem.Key.GetHashCode();
            RemoveOldItem(storageKey);
            AddNewItem(storageKey, newCacheItem);
        }

        public void Remove(string key) => Remove(key.GetHashCode());

        public void UpdateLastAccessedTime(string key, DateTime timestamp) => UpdateLastAccessedTime(key.GetHashCode(), timestamp);

        public Hashtable Load() => LoadDataFromStore();

        public abstract void Flush();

        protected abstract void Remove(int storageKey);
        protected abstract void UpdateLastAccessedTime(int storageKey, DateTime timestamp);
        protected abstract void RemoveOldItem(int storageKey);
        protected abstract void AddNewItem(int storageKey, CacheItem newItem);
        protected abstract Hashtable LoadDataFromStore();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching.Configuration
{
    /// <summary>A backing store element of the configuration: its name and the store type.</summary>
    public class CacheStorageData : ConfigurationElement
    {
        public CacheStorageData() { }

        public CacheStorageData(string name, Type type) { Name = name; Type = type; }

        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name { get => (string)this["name"]; set => this["name"] = value; }

        [ConfigurationProperty("type")]
        [TypeConverter(typeof(TypeNameConverter))]
        public Type Type { get => (Type)this["type"]; set => this["type"] = value; }

        internal void Read(XElement element)
        {
            using (var reader = XmlReader.Create(new StringReader(element.ToString())))
            {
                reader.MoveToContent();
                DeserializeElement(reader, false);
            }
        }
    }

    /// <summary>The "cachingConfiguration" section: cacheManagers (name, backingStoreName) and backingStores (name, type and the
    /// store's own attributes, read by the data class named by the store type's ConfigurationElementTypeAttribute).</summary>
    public class CacheManagerSettings : ConfigurationSection
    {
        public const string SectionName = "cachingConfiguration";
        XElement _xml;

        protected override void DeserializeSection(XmlReader reader) => _xml = XElement.Load(reader);

        internal IBackingStore CreateBackingStore(string cacheManagerName)
        {
            var manager = _xml.Element("cacheManagers")?.Elements("add").FirstOrDefault(e => (string)e.Attribute("name") == cacheManagerName)
                ?? throw new ConfigurationErrorsException($"The cache manager {cacheManagerName} is not configured.");
            var storeName = (string)manager.Attribute("backingStoreName");
            var store = _xml.Element("backingStores")?.Elements("add").FirstOrDefault(e => (string)e.Attribute("name") == storeName)
                ?? throw new ConfigurationErrorsException($"The backing store {storeName} is not configured.");
            var storeType = Type.GetType((string)store.Attribute("type"), true);
            var dataType = ((ConfigurationElementTypeAttribute)Attribute.GetCustomAttribute(storeType, typeof(ConfigurationElementTypeAttribute)))?.ConfigurationType;
            if (dataType == null) return (IBackingStore)Activator.CreateInstance(storeType);
            var data = (CacheStorageData)Activator.CreateInstance(dataType);
            data.Read(store);
            var assemblerType = ((AssemblerAttribute)Attribute.GetCustomAttribute(dataType, typeof(AssemblerAttribute), true)).AssemblerType;
            var assembler = (IAssembler<IBackingStore, CacheStorageData>)Activator.CreateInstance(assemblerType);
            return assembler.Assemble(null, data, null, new ConfigurationReflectionCache());
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>Names the configuration element class that describes the marked provider type.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationElementTypeAttribute : Attribute
    {
        public ConfigurationElementTypeAttribute(Type configurationType) { ConfigurationType = configurationType; }
        public Type ConfigurationType { get; }
    }

    public interface IConfigurationSource { }

    public class ConfigurationReflectionCache { }
}

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder
{
    using Microsoft.Practices.ObjectBuilder;

    /// <summary>Names the assembler that builds the object a configuration element describes.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class AssemblerAttribute : Attribute
    {
        public AssemblerAttribute(Type assemblerType) { AssemblerType = assemblerType; }
        public Type AssemblerType { get; }
    }

    public interface IAssembler<TObject, TConfiguration>
    {
        TObject Assemble(IBuilderContext context, TConfiguration objectConfiguration, IConfigurationSource configurationSource, ConfigurationReflectionCache reflectionCache);
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        public LogEntry(object message, string category, int priority, int eventId, TraceEventType severity, string title, IDictionary<string, object> properties)
        {
            Message = message?.ToString(); Categories = new List<string> { category }; Priority = priority; EventId = eventId;
            Severity = severity; Title = title; ExtendedProperties = properties;
        }

        public string Message { get; set; }
        public ICollection<string> Categories { get; }
        public int Priority { get; set; }
        public int EventId { get; set; }
        public TraceEventType Severity { get; set; }
        public string Title { get; set; }
        public IDictionary<string, object> ExtendedProperties { get; }
    }

    /// <summary>Writes log entries to the trace listeners.</summary>
    public static class Logger
    {
        public static void Write(LogEntry log)
        {
            var props = log.ExtendedProperties == null ? "" : " " + string.Join(", ", log.ExtendedProperties.Select(p => $"{p.Key}={p.Value}"));
            Trace.WriteLine($"{log.Severity} [{string.Join(",", log.Categories)}] {log.Title}: {log.Message}{props}");
        }
    }
}
