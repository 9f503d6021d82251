// Run-time stand-in for WPF's control base classes (PresentationFramework), which Mono lacks: they let classes
// whose fields or bases are WPF types load; nothing is rendered.
namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public object DataContext { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement { }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl { }

    public class TabControl : Control { }
}
