/*
 * Prism module that registers the resident main view for navigation and one shared voice recorder,
 * then, once initialized, shows that view in the main window's content region and sets up the UI
 * languages. Language setup registers three language codes and then reads their display names from
 * an XML file embedded as a resource. Prism calls RegisterTypes before OnInitialized.
 */
using SELDELOR.Genie.Kiosk.Shared.Resources;
using SELDELOR.Genie.Kiosk.Shared.Resources.Language;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.Views;
using SELDELOR.Genie.Kiosk.ResidentViewsModule.VoiceRecorder;
using System;
using System.Reflection;
using System.Xml;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace SELDELOR.Genie.Kiosk.ResidentViewsModule
{
    public class ResidentViews : IModule
    {
        /// <summary>
        /// Registers the module's types with the container.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register view for navigation
            containerRegistry.RegisterForNavigation<ResidentMainView>("ResidentMainView");
            // One recorder: its MCI device alias is the same for the whole process.
            containerRegistry.RegisterSingleton<IGenieVoiceRecorder, GenieVoiceRecorder>();
        }

        /// <summary>
        /// Notifies the module that it has be initialized.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // The region manager comes from the container that RegisterTypes filled.
            var regionManager = containerProvider.Resolve<IRegionManager>();

            // Register main view to placeholder
            regionManager.RegisterViewWithRegion("MainWindowContentRegion", typeof(ResidentMainView));

            RegisterLanguages();
            LoadLanguageList();
        }

        private void RegisterLanguages()
        {
            var languages = new[] { "en", "ar", "fr" };

            foreach (var language in languages)
                UILanguageDefn.RegisterSupportedLanguage(language);
        }

        private static void LoadLanguageList()
        {
            // The XML must be embedded in the assembly that defines LanguageCommonViewModel, not
            // in this module's assembly.
            var languageNamesAssembly = Assembly.GetAssembly(typeof(LanguageCommonViewModel));
            using var languageResourceStream =
                languageNamesAssembly.GetManifestResourceStream($"SELDELOR.Genie.Kiosk.Shared.Resources.Language.LanguageNames.xml");
            // GetManifestResourceStream returns null for an unknown resource name, so a missing or
            // non-embedded file stops module initialization here.
            if (languageResourceStream == null)
                throw new ApplicationException($"Language resource {"SELDELOR.Genie.Kiosk.Shared.Resources.Language.LanguageNames.xml"} was not found in assembly {languageNamesAssembly}, or it is not embedded");

            var doc = new XmlDocument();
            // Malformed XML makes Load throw, which also aborts initialization.
            doc.Load(languageResourceStream);
            // Only the root element is passed on to UILanguageDefn.
            UILanguageDefn.LoadLanguageNames(doc.DocumentElement);
        }

    }
}
