// Run-time stand-in for WPF window types (PresentationFramework), which Mono lacks.
namespace System.Windows
{
    public enum WindowStartupLocation { Manual, CenterScreen, CenterOwner }
}
