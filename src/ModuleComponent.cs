using System.ComponentModel;

namespace FTM.Research
{
    public partial class ModuleComponent : Component
    {
        public ModuleComponent()
        {
            this.InitializeComponent();
        }

        public ModuleComponent(IContainer container)
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            container.Add(this);
            this.InitializeComponent();
        }
    }
}
