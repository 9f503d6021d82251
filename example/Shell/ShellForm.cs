// The example host's main window: a menu bar (View menu and the end of the bar as extension sites; the File
// and Tools menus hold the host's items for the module's commands), the main toolbar and the main workspace.
using System.Windows.Forms;
using Microsoft.Practices.CompositeUI.WinForms;

namespace Shell
{
    public class ShellForm : Form
    {
        public MenuStrip MainMenu { get; } = new MenuStrip { Name = "MainMenu" };
        public ToolStripMenuItem ViewMenu { get; } = new ToolStripMenuItem("&View") { Name = "ViewMenu" };
        public ToolStripMenuItem FileMenu { get; } = new ToolStripMenuItem("&File", null, Item("&Merge...", "FileMerge"), Item("&Quick merge...", "QuickFileMerge"), Item("&Log in", "Login")) { Name = "FileMenu" };
        public ToolStripMenuItem ToolsMenu { get; } = new ToolStripMenuItem("&Tools", null, Item("Find &duplicate people...", "FindDuplicatePeople"),
            Item("&Quick find duplicates...", "QuickFindDuplicatePeople"), Item("Find &exact duplicates...", "FindExactDuplicatePeople"), Item("&Merge two people...", "MergeIndividuals")) { Name = "ToolsMenu" };
        public ToolStrip MainToolbar { get; } = new ToolStrip { Name = "MainToolbar" };
        public DeckWorkspace MainWorkspace { get; } = new DeckWorkspace { Name = "MainWorkspace", Dock = DockStyle.Fill };

        public ShellForm()
        {
            Text = "Research module shell";
            Width = 1200;
            Height = 800;
            MainMenu.Items.AddRange(new ToolStripItem[] { FileMenu, ViewMenu, ToolsMenu });
            Controls.Add(MainWorkspace);
            Controls.Add(MainToolbar);
            Controls.Add(MainMenu);
            MainMenuStrip = MainMenu;
        }

        /// <summary>A host menu item, named after the command it runs.</summary>
        static ToolStripMenuItem Item(string text, string command) => new ToolStripMenuItem(text) { Name = command };
    }
}
