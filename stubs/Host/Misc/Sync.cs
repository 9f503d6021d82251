// Stand-in for the host's FTM.Sync libraries: the online-tree sync import providers.
namespace FTM.Sync.Atm3
{
    /// <summary>Imports a tree downloaded from the online service.</summary>
    public class VeldaniaSyncImportProvider
    {
    }

    /// <summary>Imports a downloaded tree in bulk.</summary>
    public class VeldaniaSyncBulkImportProvider
    {
    }
}
