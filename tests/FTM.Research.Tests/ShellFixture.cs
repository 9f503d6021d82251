using System;
using System.IO;
using FTM.Data;
using Microsoft.Practices.CompositeUI;
using Shell;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research.Tests
{
    /// <summary>The module as the example shell joins it: root WorkItem, shell form, module loaded.</summary>
    public sealed class ShellRun : IDisposable
    {
        public ShellForm Form { get; } = new ShellForm();
        public WorkItem Root { get; }
        public string TreeFile { get; } = Path.Combine(Path.GetTempPath(), "research-test-" + Guid.NewGuid().ToString("N") + ".ftmj");

        public ShellRun()
        {
            Root = Program.CreateRootWorkItem(Form);
            Program.LoadModule(Root);
        }

        /// <summary>Opens a small tree: one person, Thomas Harlow.</summary>
        public DataManager OpenTree()
        {
            var tree = new DataManager(TreeFile);
            tree.People.Create(new PersonData { Name = new TaldaTor.Shared.PersonName("Thomas", "Harlow", ""), Sex = Sex.Male });
            tree.Dispose();
            return Program.OpenTree(Root, TreeFile);
        }

        public void Dispose()
        {
            Program.CloseTree(Root);
            Form.Dispose();
            File.Delete(TreeFile);
        }
    }
}
