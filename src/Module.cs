/*
 * Hooks the research features into the composite UI host. During Load, an assembly-resolve handler
 * is attached so CefSharp assemblies can be loaded from the folder given by
 * Shared.Utils.GetCEFLocationFolder. With the handler in place, Load runs the base load and menu
 * step and then starts a child work item driven by ModuleController. The handler is removed once
 * Load finishes. AddServices registers the research entity translators with the root work item's
 * translator service, and Settings hands the module's settings object to the host.
 */
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using FTM.Common.CEF;
using FTM.Shared;
using FTM.Shared.Controls.Category;
using FTM.Shared.Controls.Sidebar;
using FTM.Shared.Data.Repository;
using FTM.Shared.EditForm;
using FTM.Shared.InLib;
using FTM.Shared.InTabs;
using FTM.Shared.InWindow;
using FTM.Shared.Search.Views;
using FTM.Shared.UI.Extra;
using FTM.Shared.Views;
using TaldaTor.Shared;
using TaldaTor.Shared.Properties;
using TaldaTor.Shared.Translators;
using Q;
using Q.Dialogs;
using IEntityTranslator = TaldaTor.Shared.Translators.IEntityTranslator;
using MyModule = Microsoft.Practices.SmartClient.Library.MyModule;
using Res = Q.Properties.Resources;
using FTM.Research.EntityTranslators;
using TaldaTor.Shared.Tab.Messaging;
using FTM.Research.Views;
using DateTranslator = FTM.Research.EntityTranslators.DateTranslator;
using ReSR = FTM.Research.Properties.Resources;
using FTM.Shared.Constants;
using FTM.Shared.Generic;
using FTM.Shared.Views.Constants;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    public class Module : MyModule
    {
        /// <summary>
        /// The container supplies the root work item through this constructor, and the body does
        /// nothing beyond passing it to the base.
        /// </summary>
        [Microsoft.Practices.ObjectBuilder.InjectionConstructor]
        public Module([Microsoft.Practices.CompositeUI.ServiceDependency] Microsoft.Practices.CompositeUI.WorkItem rootWorkItem)
            : base(rootWorkItem)
        {
        }

        public override void Load()
        {
            // The handler is attached only for the length of Load, so CefSharp lookups made while
            // loading and starting the controller can succeed. The finally block detaches it even
            // if a step throws, so it never applies after Load returns.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            try
            {
                base.Load();
                ExtendMenu();
                // AddNew creates a work item as a child of the root with ModuleController as its
                // controller, and Run starts it.
                _rootWorkItem.WorkItems.AddNew<Microsoft.Practices.SmartClient.Library.ControlledWorkItem<ModuleController>>().Run();
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomain_AssemblyResolve;

            }
        }

        /// <summary>
        /// Returning null for any name that does not start with "CefSharp" leaves that request to
        /// other handlers or to the runtime's normal failure.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (!args.Name.StartsWith("CefSharp"))
                return null;

            // The first comma-separated part is the simple name, so "CefSharp.Core, Version=…,
            // Culture=neutral" becomes "CefSharp.Core.dll".
            string assemblyPath = args.Name.Split(',')[0] + ".dll";
            string cEFLocationFolder = Shared.Utils.GetCEFLocationFolder();
            string path = Path.Combine(cEFLocationFolder, assemblyPath);

            // A missing file gives null and leaves the load to fail as usual. Otherwise
            // Assembly.LoadFile loads that exact path.
            return !File.Exists(path) ? null : Assembly.LoadFile(path);
        }

        #region Extend Q Menu

        void ExtendMenu()
        {
        }

        #endregion Extend Q Menu

        /// <summary>
        /// The base services are added first, and then the translators are registered.
        /// </summary>
        public override void AddServices()
        {
            base.AddServices();

            RegisterTranslators();
        }

        IEntityTranslator _dateTranslator;

        private void RegisterTranslators()
        {
            // The true argument makes the service collection require that the translator service
            // exists instead of returning null.
            var translatorService = _rootWorkItem.Services.Get<IEntityTranslatorService>(true);
            translatorService.RegisterEntityTranslator(new SearchProviderTranslator());
            translatorService.RegisterEntityTranslator(new SearchProviderTypeTranslator());
            translatorService.RegisterEntityTranslator(new SearchTemplateTranslator());
            translatorService.RegisterEntityTranslator(new SearchCriteriaTranslator());
            translatorService.RegisterEntityTranslator(new HintCriteriaTranslator());
            translatorService.RegisterEntityTranslator(new ClanTranslator());
            translatorService.RegisterEntityTranslator(new ClanMemberTranslator());
            translatorService.RegisterEntityTranslator(new RoleTranslator());
            translatorService.RegisterEntityTranslator(new PersonTranslator());
            translatorService.RegisterEntityTranslator(new SVC_SexTranslator());
            translatorService.RegisterEntityTranslator(new PersonNameTranslator());
            translatorService.RegisterEntityTranslator(new PlaceNameTranslator());
            translatorService.RegisterEntityTranslator(new FactTranslator());
            // The date translator instance is registered and also kept in _dateTranslator.
            translatorService.RegisterEntityTranslator((_dateTranslator = new DateTranslator()));
            translatorService.RegisterEntityTranslator(new PlaceTranslator());
            translatorService.RegisterEntityTranslator(new SVC_FactTypeTranslator());
            translatorService.RegisterEntityTranslator(new RecordTranslator());
            translatorService.RegisterEntityTranslator(new MatchTranslator());
            translatorService.RegisterEntityTranslator(new MatchTypeTranslator());
            translatorService.RegisterEntityTranslator(new HintTranslator());
            translatorService.RegisterEntityTranslator(new ByteArray_HintTranslator());

            translatorService.RegisterEntityTranslator(new CitationTranslator());
            translatorService.RegisterEntityTranslator(new SourceTranslator());
            translatorService.RegisterEntityTranslator(new RepositoryTranslator());
            translatorService.RegisterEntityTranslator(new MediaTranslator());

            translatorService.RegisterEntityTranslator(new ByteArray_IgnoredRecordsTranslator());
        }

        /// <summary>
        /// Each get builds a new one-element array that holds the shared default settings instance.
        /// </summary>
        public override ApplicationSettingsBase[] Settings
        {
            get
            {
                return new ApplicationSettingsBase[]
                {
                    FTM.Research.Properties.Settings.Default
                };
            }
        }
    }
}
