// The example host's main window: a menu bar (View menu and the end of the bar as extension sites),
// the main toolbar and the main workspace.
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.WinForms;

namespace Shell
{
    public class ShellForm : Form
    {
        public MenuStrip MainMenu { get; } = new MenuStrip { Name = "MainMenu" };
        public ToolStripMenuItem ViewMenu { get; } = new ToolStripMenuItem("&View") { Name = "ViewMenu" };
        public ToolStrip MainToolbar { get; } = new ToolStrip { Name = "MainToolbar" };
        public DeckWorkspace MainWorkspace { get; } = new DeckWorkspace { Name = "MainWorkspace", Dock = DockStyle.Fill };

        public ShellForm()
        {
            Text = "Research module shell";
            Width = 1200;
            Height = 800;
            MainMenu.Items.Add(ViewMenu);
            Controls.Add(MainWorkspace);
            Controls.Add(MainToolbar);
            Controls.Add(MainMenu);
            MainMenuStrip = MainMenu;
        }
    }
}
