// Run-time stand-in for WPF window types (PresentationFramework), which Mono lacks: a window is made but never
// drawn, so no one can answer it and ShowDialog returns at once with no result.
namespace System.Windows
{
    public enum WindowStartupLocation { Manual, CenterScreen, CenterOwner }

    public class Window : Controls.ContentControl
    {
        public bool? ShowDialog() => null;
    }
}

namespace System.Windows.Interop
{
    public sealed class WindowInteropHelper
    {
        public WindowInteropHelper(Window window) { }
        public IntPtr Owner { get; set; }
    }
}
