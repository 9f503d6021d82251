// Run-time stand-in for WPF's element base classes (PresentationCore), which Mono lacks: they let classes whose
// fields or bases are WPF types load; nothing is rendered.
namespace System.Windows.Media
{
    public abstract class Visual : DependencyObject { }
}

namespace System.Windows
{
    public class UIElement : Media.Visual { }
}
