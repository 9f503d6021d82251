// Stand-in for the host's FTM.Shared program settings: the user's program-wide preferences and their settings provider.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace FTM.Shared
{
    /// <summary>How far the tree's sync state with the online copy has been checked.</summary>
    public enum SyncValidateState { Valid = 0, ReadAmt, WriteAmt, AccessAmt }

    /// <summary>Stores the module's settings classes in the user's settings file.</summary>
    public class FtmSettingsProvider : LocalFileSettingsProvider
    {
    }

    /// <summary>Program-wide preferences; a change raises PropertyChanged.</summary>
    public sealed class Settings : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static Settings Default { get; } = new Settings();

        public event PropertyChangedEventHandler PropertyChanged;

        private T Get<T>(T defaultValue, [CallerMemberName] string name = null)
        {
            lock (_values)
                return _values.TryGetValue(name, out var value) ? (T)value : defaultValue;
        }

        private void Set<T>(T value, [CallerMemberName] string name = null)
        {
            lock (_values)
            {
                if (_values.TryGetValue(name, out var old) && Equals(old, value)) return;
                _values[name] = value;
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Color BackgroundPanel { get => Get(SystemColors.Control); set => Set(value); }
        public Color ControlColor { get => Get(SystemColors.Control); set => Set(value); }
        public Color ControlLightColor { get => Get(SystemColors.ControlLight); set => Set(value); }
        public Color ControlTextColor { get => Get(SystemColors.ControlText); set => Set(value); }
        public Color WindowTextColor { get => Get(SystemColors.WindowText); set => Set(value); }
        public Color ControlDarkColor { get => Get(SystemColors.ControlDark); set => Set(value); }
        public Color ControlDarkDarkColor { get => Get(SystemColors.ControlDarkDark); set => Set(value); }
        public Color GrayTextColor { get => Get(SystemColors.GrayText); set => Set(value); }
        public Color GrayTextColorDark { get => Get(SystemColors.ControlDarkDark); set => Set(value); }
        public int LastUsedWS { get => Get(0); set => Set(value); }
        public int MergeDefault { get => Get(1); set => Set(value); }
        public int SelectedWebSearchProviderID { get => Get(1); set => Set(value); }
        public string CurrentProject { get => Get<string>(null); set => Set(value); }
        public SyncValidateState SyncValidateState { get => Get(SyncValidateState.Valid); set => Set(value); }
        public bool AutoSearch { get => Get(true); set => Set(value); }
        public bool AutoSearchExcludeMemberTrees { get => Get(false); set => Set(value); }
        public bool ShowFamilySearchPossibleMatches { get => Get(true); set => Set(value); }
        public bool ShowFindmypastPossibleMatches { get => Get(true); set => Set(value); }
        public bool ShowPersonFamilySearchMatchDialog { get => Get(true); set => Set(value); }
        public bool ShowSearchHelp { get => Get(true); set => Set(value); }
        public bool ShowBackupWarningDialog { get => Get(true); set => Set(value); }
        public bool UsePlaceAuthority { get => Get(false); set => Set(value); }
        public bool DisplayFastFieldsForPlaces { get => Get(false); set => Set(value); }
        public bool DisplayFactMedia { get => Get(false); set => Set(value); }
        public bool UseChromium { get => Get(false); set => Set(value); }
        public bool NameOptionsUseTitle { get => Get(false); set => Set(value); }
        public bool NameOptionsUseMarriedName { get => Get(false); set => Set(value); }
        public bool NameOptionsUseAKA { get => Get(false); set => Set(value); }
    }

    /// <summary>A task scheduler that runs at most a given number of tasks at once, in queue order.</summary>
    public class LimitedConcurrencyLevelTaskScheduler : System.Threading.Tasks.TaskScheduler
    {
        private readonly LinkedList<System.Threading.Tasks.Task> _tasks = new LinkedList<System.Threading.Tasks.Task>();
        private readonly int _maxDegreeOfParallelism;
        private readonly bool _background;
        private int _running;

        public LimitedConcurrencyLevelTaskScheduler(int maxDegreeOfParallelism, bool background = true)
        {
            if (maxDegreeOfParallelism < 1) throw new ArgumentOutOfRangeException(nameof(maxDegreeOfParallelism));
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
            _background = background;
        }

        public override int MaximumConcurrencyLevel => _maxDegreeOfParallelism;

        protected override void QueueTask(System.Threading.Tasks.Task task)
        {
            lock (_tasks)
            {
                _tasks.AddLast(task);
                if (_running >= _maxDegreeOfParallelism) return;
                _running++;
            }
            var thread = new System.Threading.Thread(Drain) { IsBackground = _background };
            thread.Start();
        }

        private void Drain()
        {
            while (true)
            {
                System.Threading.Tasks.Task next;
                lock (_tasks)
                {
                    if (_tasks.Count == 0) { _running--; return; }
                    next = _tasks.First.Value;
                    _tasks.RemoveFirst();
                }
                TryExecuteTask(next);
            }
        }

        protected override bool TryExecuteTaskInline(System.Threading.Tasks.Task task, bool taskWasPreviouslyQueued)
        {
            return false;
        }

        protected override bool TryDequeue(System.Threading.Tasks.Task task)
        {
            lock (_tasks) return _tasks.Remove(task);
        }

        protected override IEnumerable<System.Threading.Tasks.Task> GetScheduledTasks()
        {
            lock (_tasks) return new List<System.Threading.Tasks.Task>(_tasks);
        }
    }
}
