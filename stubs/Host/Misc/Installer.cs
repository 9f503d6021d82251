// Stand-in for the host's installer and registration libraries (InstallerLib, InstallerLib.Registration) and the Q menu resources.
using System.Reflection;

namespace InstallerLib
{
    /// <summary>Edition and install information of the program.</summary>
    public static class RegistryManager
    {
        /// <summary>The stand-in program is never the reduced starter edition.</summary>
        public static bool IsStarterEdition => false;
    }
}

namespace InstallerLib.Registration
{
    /// <summary>Product version and build of the running program.</summary>
    public static class RegistrationTools
    {
        private static readonly System.Version Version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;

        public static string FTMProductVersion => Version.Major + "." + Version.Minor;
        public static string FTMBuild => Version.Build.ToString();
    }

    /// <summary>Where a trial can be started.</summary>
    public static class TrialUtils
    {
        public static string GetTrialLink() => "https://www.example.com/trial";
    }
}

namespace Q.Properties
{
    /// <summary>Resources of the Q menu library.</summary>
    public class Resources
    {
    }
}

namespace InstallerLib
{
    using Microsoft.Win32;

    /// <summary>Reads and writes values of one registry key at a time.</summary>
    public interface IRegistryAccess
    {
        void OpenSubkey(RegistryHive hive, RegistryView view, string subkey);
        void CreateSubkey(RegistryHive hive, RegistryView view, string subkey);
        object GetKeyValue(string name, object defaultValue);
        void SetKeyValue(string name, object value, RegistryValueKind kind);
        void CloseKey();
    }

    public static class RegistryAccessHelper
    {
        public static IRegistryAccess CreateInstance() => new RegistryAccess();

        private sealed class RegistryAccess : IRegistryAccess
        {
            private RegistryKey _key;

            public void OpenSubkey(RegistryHive hive, RegistryView view, string subkey)
            {
                CloseKey();
                using (var root = RegistryKey.OpenBaseKey(hive, view))
                    _key = root.OpenSubKey(subkey, false);
            }

            public void CreateSubkey(RegistryHive hive, RegistryView view, string subkey)
            {
                CloseKey();
                using (var root = RegistryKey.OpenBaseKey(hive, view))
                    _key = root.CreateSubKey(subkey);
            }

            public object GetKeyValue(string name, object defaultValue) => _key == null ? defaultValue : _key.GetValue(name, defaultValue);

            public void SetKeyValue(string name, object value, RegistryValueKind kind) => _key?.SetValue(name, value, kind);

            public void CloseKey()
            {
                _key?.Dispose();
                _key = null;
            }
        }
    }
}
