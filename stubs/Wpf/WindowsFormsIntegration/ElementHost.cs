// Run-time stand-in for WPF's ElementHost (WindowsFormsIntegration), which Mono lacks: a WinForms control that
// keeps the WPF element it hosts; nothing is rendered.
namespace System.Windows.Forms.Integration
{
    public class ElementHost : Control
    {
        public UIElement Child { get; set; }
    }
}
