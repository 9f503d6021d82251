// Stand-in for the host's cloud file-sync services (Sync.JALTALOR, Sync.SMK): the shell registers them; bulk edits suspend and resume syncing.
namespace Sync.JALTALOR
{
    public interface IFileSyncJaltalorCloudService
    {
        void SuspendSync();
        void ResumeSync();
    }

    /// <summary>Counts nested suspensions; syncing runs again when every SuspendSync has been resumed.</summary>
    public class FileSyncJaltalorCloudService : IFileSyncJaltalorCloudService
    {
        private int _suspended;
        public bool IsSuspended => _suspended > 0;
        public void SuspendSync() => System.Threading.Interlocked.Increment(ref _suspended);
        public void ResumeSync() { if (System.Threading.Interlocked.Decrement(ref _suspended) < 0) _suspended = 0; }
    }
}

namespace Sync.SMK
{
    public interface IFileSyncSmkCloudService
    {
        void SuspendSync();
        void ResumeSync();
    }

    /// <summary>Counts nested suspensions; syncing runs again when every SuspendSync has been resumed.</summary>
    public class FileSyncSmkCloudService : IFileSyncSmkCloudService
    {
        private int _suspended;
        public bool IsSuspended => _suspended > 0;
        public void SuspendSync() => System.Threading.Interlocked.Increment(ref _suspended);
        public void ResumeSync() { if (System.Threading.Interlocked.Decrement(ref _suspended) < 0) _suspended = 0; }
    }
}
