// Example host: creates the root WorkItem and the host services, shows the shell form with the extension
// sites and the workspace the module uses, loads FTM.Research.Module and opens the tree file named on the
// command line. Its only menus are the host's items for the module's commands; it adds no feature of its own.
using System;
using System.Linq;
using System.Windows.Forms;
using FTM.Connectivity;
using FTM.Data;
using FTM.Services;
using FTM.Shared.Services;
using FTM.UI.Common.Services;
using Microsoft.Practices.CompositeUI;
using Microsoft.Practices.CompositeUI.EventBroker;
using TaldaTor.Shared.Interfaces;
using TaldaTor.Shared.Translators;

namespace Shell
{
    public static class Program
    {
        /// <summary>Commands owned by the host that the module runs or binds to.</summary>
        public static readonly string[] HostCommands =
        {
            "Research_All", "IndexOfIndividuals", "Plan_View", "BackupFtmDatabase", "People_View",
            "People_ViewPerson_SwitchToFacts", "Sources_View_AllSourceCitations", "EditPerson", "MatchPerson",
            "UnMatchPerson", "Logout", "FsLogout", "RegistrationWithAncestry", "UploadToAncestry", "ViewPrepareData",
        };

        /// <summary>The module's commands that the host's menus hold (or other host parts raise): held by the root before the module loads, so that they are the ones its handlers bind to.</summary>
        public static readonly string[] ModuleCommands =
        {
            "FileMerge", "QuickFileMerge", "Login", "FindDuplicatePeople", "QuickFindDuplicatePeople", "FindExactDuplicatePeople",
            "MergeIndividuals", "GetSearchTemplate", "RemoveSearchProviders",
        };

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var form = new ShellForm();
            var root = CreateRootWorkItem(form);
            LoadModule(root);
            if (args.Length > 0)
                OpenTree(root, args[0]);
            form.FormClosed += (s, e) => CloseTree(root);
            Application.Run(form);
        }

        /// <summary>The root WorkItem with the host services, the shell's sites and workspace, and the host's commands.</summary>
        public static WorkItem CreateRootWorkItem(ShellForm form)
        {
            // As WPF's Application does at the host's start: pack: URIs (the module's image paths) parse.
            if (!UriParser.IsKnownScheme(System.IO.Packaging.PackUriHelper.UriSchemePack))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
            FTM.Shared.FTMApplicationContext.Instance.MainForm = form;
            var root = new WorkItem();
            root.Services.Add<IEntityTranslatorService>(new EntityTranslatorService());
            root.Services.Add<IFTMMessageBoxService>(new FTMMessageBoxService());
            root.Services.Add<IConnectionManager>(new ConnectionManager());
            root.Services.Add<ISyncService>(new SyncService());
            root.Services.Add<ILocatorService>(new LocatorService());
            root.Services.Add<Microsoft.Practices.SmartClient.Library.IWorkItemActivationService>(new Microsoft.Practices.SmartClient.Library.WorkItemActivationService());
            root.UIExtensionSites.RegisterSite("MainToolbar", form.MainToolbar);
            root.UIExtensionSites.RegisterSite("ViewMenu", form.ViewMenu);
            root.UIExtensionSites.RegisterSite("EndMenu", form.MainMenu);
            root.Workspaces.Add(form.MainWorkspace, "MainWorkspace");
            root.Items.AddNew<HostState>();
            foreach (var name in HostCommands.Concat(ModuleCommands))
                root.Commands[name].Status = Microsoft.Practices.CompositeUI.Commands.CommandStatus.Enabled;
            foreach (var menu in new[] { form.FileMenu, form.ToolsMenu })
                foreach (ToolStripItem item in menu.DropDownItems)
                    root.Commands[item.Name].AddInvoker(item, "Click");
            root.Activate();
            return root;
        }

        public static FTM.Research.Module LoadModule(WorkItem root)
        {
            var module = new FTM.Research.Module(root);
            module.AddServices();
            module.Load();
            return module;
        }

        /// <summary>Opens the tree file as the data service and tells the modules.</summary>
        public static DataManager OpenTree(WorkItem root, string fileName)
        {
            CloseTree(root);
            var tree = new DataManager(fileName);
            root.Services.Add<IDataService>(tree);
            root.Services.Add<FTM.Data.NextDB.IFtmDatabaseNext>(tree.NextDB);
            root.State["SelectedPerson"] = tree.People.Get(tree.CurrentPerson);
            root.EventTopics["FtmDatabaseOpened"].Fire(tree, EventArgs.Empty, null, PublicationScope.Global);
            return tree;
        }

        public static void CloseTree(WorkItem root)
        {
            var tree = root.Services.Get<IDataService>() as DataManager;
            if (tree == null)
                return;
            root.EventTopics["FtmDatabaseClosed"].Fire(tree, EventArgs.Empty, null, PublicationScope.Global);
            root.Services.Remove<IDataService>();
            root.Services.Remove<FTM.Data.NextDB.IFtmDatabaseNext>();
            tree.Save();
            tree.Dispose();
        }
    }

    /// <summary>The host's record of the selected person, kept in the root State as the module reads it.</summary>
    public class HostState
    {
        [Microsoft.Practices.CompositeUI.ServiceDependency]
        public WorkItem WorkItem { get; set; }

        [EventSubscription("PersonSelected", ThreadOption.Publisher)]
        public void OnPersonSelected(object sender, FTM.Shared.EventArgs<Tuple<IPerson, bool>> e)
        {
            if (e?.Data?.Item1 != null)
                WorkItem.RootWorkItem.State["SelectedPerson"] = e.Data.Item1;
        }

        /// <summary>The host's match: links the selected tree person to the record, by the record's id as the person's FamilySearch id.</summary>
        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("MatchPerson")]
        public void OnMatchPerson(object sender, EventArgs e)
        {
            if (!(e is FTM.Shared.EventArgs<string> record) || !(WorkItem.RootWorkItem.State["SelectedPerson"] is IPerson person))
                return;
            person.Facts.FindAll(FactTypeID.FamilySearchIdentifier).ForEach(person.Facts.Delete);
            person.Facts.Create(new FactData(new FactTypeData(FactTypeID.FamilySearchIdentifier), new TaldaTor.Shared.Text(record.Data)));
        }

        /// <summary>The host's unmatch: removes the selected person's link and tells the modules.</summary>
        [Microsoft.Practices.CompositeUI.Commands.CommandHandler("UnMatchPerson")]
        public void OnUnMatchPerson(object sender, EventArgs e)
        {
            if (!(WorkItem.RootWorkItem.State["SelectedPerson"] is IPerson person))
                return;
            person.Facts.FindAll(FactTypeID.FamilySearchIdentifier).ForEach(person.Facts.Delete);
            WorkItem.RootWorkItem.EventTopics["PersonMatchChanged"].Fire(this, new FTM.Shared.EventArgs<Tuple<PersonID, string>>(Tuple.Create(person.ID, (string)null)), null, PublicationScope.Global);
        }
    }
}
