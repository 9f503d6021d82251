/*
 * These tests start the module inside the example shell through ShellRun and check what loading it
 * adds: entity translators in the root services, one main-toolbar button, one View menu item with
 * Ctrl+7, and a Research menu with six named items. They then check what the toolbar button does
 * once a tree is open: the research view, its provider list, and how closing the tree ends its
 * work items. Each test builds and disposes its own ShellRun, so no shell root or tree file
 * carries over between tests.
 */
using System.Linq;
using System.Windows.Forms;
using FTM.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.Commands;
using Microsoft.Practices.SmartClient.Library;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;
using Xunit;

namespace FTM.Research.Tests
{
    public class StartTests
    {
        [Fact]
        public void AddServicesRegistersTheModuleTranslators()
        {
            using (var run = new ShellRun())
            {
                // The service is read from the root WorkItem, so ShellRun's LoadModule must have
                // registered the module's translators there; translating one value each way checks
                // both directions.
                var translators = run.Root.Services.Get<IEntityTranslatorService>();
                Assert.Equal(SexType.Female, translators.Translate<SexType>(Sex.Female));
                Assert.Equal(Sex.Male, translators.Translate<Sex>(SexType.Male));
            }
        }

        [Fact]
        public void LoadAddsTheToolbarButtonViewItemAndResearchMenu()
        {
            using (var run = new ShellRun())
            {
                // Single fails on zero or on several buttons, and the later tests rely on there
                // being exactly one when they pick the button with Single().
                Assert.Single(run.Form.MainToolbar.Items.OfType<ToolStripButton>());
                var viewItem = Assert.Single(run.Form.ViewMenu.DropDownItems.OfType<ToolStripMenuItem>());
                Assert.Equal(Keys.Control | Keys.D7, viewItem.ShortcutKeys);
                // The Research menu is taken to be the last item of the main menu, so this only
                // holds while the module's menu comes after the shell's own menus.
                var research = (ToolStripMenuItem)run.Form.MainMenu.Items[run.Form.MainMenu.Items.Count - 1];
                foreach (var name in new[] { "menuIgnoreRecord", "menuViewIgnored", "menuEnableClipping", "menuCreateArchive", "menuMerge", "menuPersonIndex" })
                    Assert.NotNull(research.DropDownItems[name]);
            }
        }

        [Fact]
        public void ResearchViewOpensTheWorkspaceAndEnablesResearchAll()
        {
            using (var run = new ShellRun())
            {
                run.OpenTree();
                run.Form.MainToolbar.Items.OfType<ToolStripButton>().Single().PerformClick();
                Assert.IsType<FTM.Research.Views.ResearchCollectionView.ResearchCollectionView>(run.Form.MainWorkspace.ActiveSmartPart);
                Assert.True(run.Form.MainToolbar.Items.OfType<ToolStripButton>().Single().Checked);
                Assert.Equal(CommandStatus.Enabled, run.Root.Commands["Research_All"].Status);
            }
        }

        [Fact]
        public void OpeningResearchLoadsTheSearchProvidersIntoTheLocationsList()
        {
            using (var run = new ShellRun())
            {
                run.OpenTree();
                run.Form.MainToolbar.Items.OfType<ToolStripButton>().Single().PerformClick();
                var list = ShellRun.Find<ListView>(ShellRun.Find<SearchLocationsView>(run.Form));
                // The list fills after the click returns, so the message loop is pumped until an
                // item appears; after ten seconds PumpUntil gives up and the Contains checks fail
                // instead.
                ShellRun.PumpUntil(() => list.Items.Count > 0);
                var names = list.Items.Cast<ListViewItem>().Select(i => i.Tag).OfType<BusinessEntities.SearchProvider>().Select(p => p.Name).ToList();
                Assert.Contains("FamilySearch", names);
                Assert.Contains("Town Records", names);
            }
        }

        [Fact]
        public void ClosingTheTreeEndsTheResearchWorkItems()
        {
            using (var run = new ShellRun())
            {
                run.OpenTree();
                run.Form.MainToolbar.Items.OfType<ToolStripButton>().Single().PerformClick();
                // The module's work item is found among the root's children by its controller
                // type; Single also fails if more than one such work item was added.
                var module = run.Root.WorkItems.Select(p => p.Value).OfType<ControlledWorkItem<ModuleController>>().Single();
                var collection = module.WorkItems.Get("CollectionWorkItem");
                // The tree is closed through the shell while the run is still alive, so the
                // collection's status is read before Dispose tears the root down.
                Shell.Program.CloseTree(run.Root);
                Assert.Equal(WorkItemStatus.Terminated, collection.Status);
            }
        }
    }
}
