/*
 * Sets up the server when the application starts. ApplicationListener's ApplicationInit registers
 * service implementations in the shared Castle Windsor container, including a separate group of
 * reporting services. It then sets up cache factories, mail file and transport providers, and
 * named logging providers through their own static registries rather than the container. The order
 * matters only where one registration depends on another, such as the typed factory facility,
 * which is added before the factory component that needs it.
 */
using System;
using PrivaVia.Castle;
using PrivaVia.Utility;
using static PrivaVia.Utility.ApplicationEventBus;
using PrivaVia.Caching;
using PrivaVia.Cabinet.Server.Server.CPort;
using PrivaVia.Cabinet.Server.Server.CAI;
using PrivaVia.Cabinet.Server.Server.CPort.ConfigurationAccess;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration.Handlers;
using PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers;
using PrivaVia.Cabinet.Server.Server.CPort.ReportData.Mappers;
using PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Handlers;
using PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Repositories;
using PrivaVia.Cabinet.Server.Server.M4Mail;
using PrivaVia.Windows.Performance;
using PrivaVia.Logging.Logs;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.DBAppSettings;
using PrivaVia.CMail;
using PrivaVia.OpenID;
using PrivaVia.CaseManagement.Extensibility.Server;
using PrivaVia.Cabinet.Server.Server.Extensions;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common.GDPR;
using PrivaVia.Cabinet.Server.Server.GDPR;
using PrivaVia.Product.F2.Common.Artifacts.Interfaces;
using PrivaVia.Cabinet.Server.Server.Artifacts;
using PrivaVia.OpenXML;
using PrivaVia.OpenXml.Excel;
using PrivaVia.Cabinet.Server.Server.CPort.ReportData;
using PrivaVia.Cabinet.Server.Server.CPort.ReportConfiguration;
using PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation;
using CPort.ReportData.Validators;
using PrivaVia.CPR;
using PrivaVia.Cabinet.Server.Server.CPR;
using PrivaVia.Cabinet.Server.Server.CPort.Server.ReportConfiguration;
using PrivaVia.Cabinet.Server.Server.DBAppSettings;
using PrivaVia.Cabinet.Server.Server.F2.Calendar;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.LoggingProvider.Impl;
using PrivaVia.Cabinet.Server.Server.License;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideDBValidator;
using PrivaVia.CMail.LimilabsProvider;
using PrivaVia.F2.M4Mail.Gateway;
using Ramone;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideScripts;
using PrivaVia.Cabinet.Server.Server.Requisition;
using PrivaVia.Product.F2.Common.SharedServices;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common.Artifacts;
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using PrivaVia.Windows.Caching;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// Reports an init level and runs all setup in ApplicationInit. The class keeps no state of its
    /// own, so everything it sets up lives in the container and the static registries it calls.
    /// </summary>
    public class ApplicationListener : IListener
    {
        public int ApplicationInitLevel { get { return 0; } }

        /// <summary>
        /// The args parameter is not read; the work is the same on every call. Running it twice
        /// against the same container would register components with the same default names again,
        /// which Windsor rejects, so it is meant to run once per container.
        /// </summary>
        public void ApplicationInit(IArgs args)
        {
            // Added first because the AsFactory registration of IGenericHandlerFactory below needs
            // this facility to be present in the container when it is registered.
            ObjectContainer.Instance.AddFacility<TypedFactoryFacility>();
            // Registrations with no lifestyle call use Windsor's default singleton lifestyle, so
            // one instance serves every resolve. Only the components marked LifestyleTransient get
            // a new instance on each resolve.
            ObjectContainer.Instance.Register(Component.For<IPerformanceCounters>().ImplementedBy<PerformanceCounters>());
            ObjectContainer.Instance.Register(Component.For<ICurrentUserService>().ImplementedBy< CurrentUserService>());
            ObjectContainer.Instance.Register(Component.For<PrivaVia.Product.F2.Common.ISharedSettingsService>().ImplementedBy<PrivaVia.Cabinet.Server.Server.SharedSettingsService>());
            ObjectContainer.Instance.Register(Component.For<IF2OrganizationCPRService>().ImplementedBy<F2OrganizationCPRService>());
            ObjectContainer.Instance.Register(Component.For<ICPRFacade>().ImplementedBy<CPRFacade>());

            ObjectContainer.Instance.Register(Component.For<CPR.ICPRIntegrationStatusHandler>().ImplementedBy<CPRIntegrationStatusHandler>());
            ObjectContainer.Instance.Register(Component.For<PrivaVia.Product.F2.Common.License.ILicenseService>().ImplementedBy<LicenseService>());
            ObjectContainer.Instance.Register(Component.For<IDBAppSettingsServiceWrapper>().ImplementedBy<DBAppSettingsServerService>());
            ObjectContainer.Instance.Register(Component.For<IDBAppSettingsWrapper>().ImplementedBy<DBAppSettingsServer>());
            ObjectContainer.Instance.Register(Component.For<IDBAppSettingsInfo>().ImplementedBy<DBAppSettingsInfo>());
            ObjectContainer.Instance.Register(Component.For<IDBAppSettingCache>().ImplementedBy<DBAppSettingsCache>());
            
            ObjectContainer.Instance.Register(Component.For<PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation.IClientValidationService>().ImplementedBy<PrivaVia.F2.Authentication.Server.OAuth2.ClientValidation.ClientValidationService>());
            ObjectContainer.Instance.Register(Component.For<ICommonDateTimeHumanizer>().ImplementedBy<DateTimeHumanizer>());
            ObjectContainer.Instance.Register(Component.For<ITextSearchService>().ImplementedBy<TextSearchService>());
            ObjectContainer.Instance.Register(Component.For<IM4MailGateway>().ImplementedBy<M4MailGateway>());
            // Registered as its own class with no separate service interface, so callers resolve
            // M4MailService directly, and each resolve gets a fresh instance.
            ObjectContainer.Instance.Register(Component.For<M4MailService>().LifestyleTransient());
            ObjectContainer.Instance.Register(Component.For<IMailHandler>().ImplementedBy<MailHandler>());
            ObjectContainer.Instance.Register(Component.For<IExchangeDataService>().ImplementedBy<ExchangeDataService>().LifestyleTransient());


            ObjectContainer.Instance.Register(Component.For<IEsdhOrganizationHandler>().ImplementedBy<EsdhOrganizationHandler>());
            // No implementation is given: the typed factory facility builds a proxy whose methods
            // resolve components from the container, which works with the open generic handler
            // registered next.
            ObjectContainer.Instance.Register(Component.For<IGenericHandlerFactory>().AsFactory());

            // An open generic registration, so IGenericHandler<T> resolves to GenericHandler<T>
            // for any T without a separate registration per entity type.
            ObjectContainer.Instance.Register(Component.For(typeof(IGenericHandler<>)).ImplementedBy(typeof(GenericHandler<>)));

            ObjectContainer.Instance.Register(Component.For<IF2UserSettingsHandler>().ImplementedBy<F2UserSettingsHandler>().LifestyleTransient());
            ObjectContainer.Instance.Register(Component.For<IExtensionMergeDataFactoryRegistry>().ImplementedBy<ExtensionMergeDataFactoryRegistry>());
            
            ObjectContainer.Instance.Register(Component.For<ITaskGuideDBValidator>().ImplementedBy<TaskGuideDBValidator>());
            ObjectContainer.Instance.Register(Component.For<ILogoutAllService>().ImplementedBy<LogoutAllService>());
            ObjectContainer.Instance.Register(Component.For<IIdentityProviderService>().ImplementedBy<IdentityProviderService>());
            ObjectContainer.Instance.Register(Component.For<IDiscoveryService>().ImplementedBy<DiscoveryService>());
            // The name lets this implementation be selected by name, apart from any other
            // IScriptExecutionService implementation registered in the container.
            ObjectContainer.Instance.Register(Component.For<PrivaVia.Cabinet.Server.Scripting.IScriptExecutionService>().ImplementedBy<PrivaVia.Cabinet.Server.Scripting.IronRuby.IronRubyScriptExecutionService>().Named("IronRuby"));

            ObjectContainer.Instance.Register(Component.For<IArtifactsService>().ImplementedBy<ArtifactsService>());
            ObjectContainer.Instance.Register(Component.For<IExcelExporter>().ImplementedBy<PrivaVia.OpenXml.Excel.OpenXmlExcelExporter>());
            ObjectContainer.Instance.Register(Component.For<IExcelReader>().ImplementedBy<PrivaVia.OpenXml.Excel.OpenXmlExcelReader>());
            ObjectContainer.Instance.Register(Component.For<ICAIAuthenticationService>().ImplementedBy<CAIAuthenticationService>());
            ObjectContainer.Instance.Register(Component.For<ICAICommunicationService>().ImplementedBy<CAICommunicationService>());
            ObjectContainer.Instance.Register(Component.For<ICAIPromptsParser>().ImplementedBy<CAIPromptsParser>());
            ObjectContainer.Instance.Register(Component.For<IScriptRunner>().ImplementedBy<ScriptRunner>());
            ObjectContainer.Instance.Register(Component.For<ITaskExecutorBuilder>().ImplementedBy<TaskExecutorBuilder>().LifestyleTransient());
            ObjectContainer.Instance.Register(Component.For<IRequisitionService>().ImplementedBy<RequisitionService>().LifestyleTransient());


            // Cport Castle registerations
            CPortCastleRegisterations(ObjectContainer.Instance);

            PrivaVia.F2.Configuration.MergeableAppSettingInit.Init();
            // One MemoryCacheFactory instance is shared: it is registered under "Memory" and also
            // wrapped by the transactional factory registered under "TxMemory".
            var memCaches = new MemoryCacheFactory();
            CacheFactory.RegisterCacheFactory("Memory", memCaches);
            // Now this is only a cache for the current transaction.
            CacheFactory.RegisterCacheFactory("TxMemory", new TransactionalCacheFactory(memCaches));

            // Runs after all container registrations, so these static registries are filled only
            // once the container is complete.
            RegisterCMailProviders();
            RegisterLoggingProviders();
        }

        /// <summary>
        /// The parameter type is written with global:: because inside this namespace the bare name
        /// Castle would bind to the imported PrivaVia.Castle namespace instead of the Windsor
        /// library. The caller passes ObjectContainer.Instance, so these components land in the
        /// same container as the rest and take the default singleton lifestyle.
        /// </summary>
        private void CPortCastleRegisterations(global::Castle.Windsor.IWindsorContainer container)
        {
            container.Register(Component.For<IConfigurationHandlerFactory>().ImplementedBy<ConfigurationHandlerFactory>());
            container.Register(Component.For<IReportingValidator>().ImplementedBy<CPort.ReportData.Validators.ReportingValidator>());
            container.Register(Component.For<IFoundationRepository>().ImplementedBy<FoundationRepository>());
            container.Register(Component.For<IConfigurationAccessService>().ImplementedBy<ConfigurationAccessService>());
            container.Register(Component.For<IReportConfigurationService>().ImplementedBy<ReportConfigurationService>());
            container.Register(Component.For<IFoundationService>().ImplementedBy<FoundationService>());
            container.Register(Component.For<IReportDataConverter>().ImplementedBy<ReportDataConverter>());
            container.Register(Component.For<IReportingHandler>().ImplementedBy<CPort.ReportData.Handlers.ReportingHandler>());
            container.Register(Component.For<IReportingService>().ImplementedBy<CPort.ReportData.ReportingService>());
        }

        /// <summary>
        /// File providers are registered without a key, while the transport provider is registered
        /// under the scheme name "IMAP".
        /// </summary>
        private static void RegisterCMailProviders()
        {
            CMailProviders.RegisterFileProvider(new MSGProvider());
            CMailProviders.RegisterFileProvider(new EMLProvider());
            CMailProviders.RegisterTransportProvider("IMAP", new IMAPProvider());
        }

        /// <summary>
        /// Each provider type is registered under its own distinct string key. Only the type is
        /// passed here, not an instance.
        /// </summary>
        private static void RegisterLoggingProviders()
        {
            LoggingProviderFactory.RegisterLoggingProvider<F2CaseLoggingProvider>("F2Case");
            LoggingProviderFactory.RegisterLoggingProvider<F2DossierLoggingProvider>("F2Dossier");
            LoggingProviderFactory.RegisterLoggingProvider<OldRequisitionLoggingProvider>("OldRequisition");
            LoggingProviderFactory.RegisterLoggingProvider<KeyWordLoggingProvider>("KeyWord");
            LoggingProviderFactory.RegisterLoggingProvider<ExtensionDataLoggingProvider>("ExtensionData");
            LoggingProviderFactory.RegisterLoggingProvider<EndorsementLoggingProvider>("Endorsement");
            LoggingProviderFactory.RegisterLoggingProvider<SimpleNoteLoggingProvider>("SimpleNote");

        }
    }
}
