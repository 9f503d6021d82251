using System;
using System.IO;
using System.Linq;
using FTM.Data;
using Microsoft.Practices.CompositeUI;
using Shell;
using TaldaTor.Shared.Interfaces;

// The module keeps process-wide state (settings, the shell's root): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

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

        /// <summary>Opens a copy of a sample tree of stubs/data (found beside FTM_RECORDS or above the test folder).</summary>
        public DataManager OpenSampleTree(string name = "harlow-family.ftm")
        {
            var records = Environment.GetEnvironmentVariable("FTM_RECORDS");
            var dir = records != null ? Path.GetDirectoryName(records) : null;
            for (var up = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); (dir == null || !File.Exists(Path.Combine(dir, name))) && up != null; up = up.Parent)
                dir = Path.Combine(up.FullName, "stubs", "data");
            File.Copy(Path.Combine(dir, name), TreeFile, true);
            return Program.OpenTree(Root, TreeFile);
        }

        readonly System.Collections.Generic.List<System.Windows.Forms.Timer> _answers = new System.Collections.Generic.List<System.Windows.Forms.Timer>();

        /// <summary>Answers the next form of type T (a modal dialog; which picks among several) as a user would, once it is shown.</summary>
        public void Answer<T>(Action<T> answer, Func<T, bool> which = null) where T : System.Windows.Forms.Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                    if (form is T shown && shown.Visible && (which == null || which(shown)))
                    {
                        timer.Stop();
                        answer(shown);
                        return;
                    }
            };
            _answers.Add(timer);
            timer.Start();
        }

        /// <summary>The first control of that type inside the given one (itself included).</summary>
        public static T Find<T>(System.Windows.Forms.Control control) where T : System.Windows.Forms.Control => All(control).OfType<T>().FirstOrDefault();

        /// <summary>The control and every control inside it, parents before their children.</summary>
        public static System.Collections.Generic.IEnumerable<System.Windows.Forms.Control> All(System.Windows.Forms.Control control) =>
            new[] { control }.Concat(control.Controls.Cast<System.Windows.Forms.Control>().SelectMany(All));

        /// <summary>The buttons of every tool strip inside the control.</summary>
        public static System.Collections.Generic.IEnumerable<System.Windows.Forms.ToolStripButton> ToolButtons(System.Windows.Forms.Control control) =>
            All(control).OfType<System.Windows.Forms.ToolStrip>().SelectMany(t => t.Items.OfType<System.Windows.Forms.ToolStripButton>());

        /// <summary>Runs the UI message loop, as the shell does, until the condition holds (ten seconds at most).</summary>
        public static void PumpUntil(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>The task's result once the message loop has run it to its end: a task the module leaves unfinished fails the test instead of holding it.</summary>
        public static T Result<T>(System.Threading.Tasks.Task<T> task)
        {
            PumpUntil(() => task.IsCompleted);
            if (!task.IsCompleted)
                throw new TimeoutException("The module did not finish the task.");
            return task.Result;
        }

        public void Dispose()
        {
            _answers.ForEach(t => t.Dispose());
            Program.CloseTree(Root);
            // Paints still queued for the form's menus run while their owners live (Mono fails painting an orphaned drop-down).
            System.Windows.Forms.Application.DoEvents();
            Form.Dispose();
            File.Delete(TreeFile);
        }
    }
}
