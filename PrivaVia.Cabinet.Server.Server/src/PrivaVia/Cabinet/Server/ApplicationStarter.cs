/*
 * Runs the startup sequence for a server process. Start passes a fixed chain of mostly virtual
 * steps to ExecuteWithErrorHandling, which logs any exception and rethrows it. The steps run in
 * this order: logging, mergeable app settings, localization, database settings, domain event
 * handlers, the dependency hook and application listeners. After those come beta-flag driven
 * extract checking, a subscription to app setting changes, an optional Rebus start and the timeout
 * log hook. Subclasses can override individual steps. Stop only stops the bus.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PrivaVia.APM;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Configuration;
using PrivaVia.F2.Logging;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Log.TimeoutLog;
using PrivaVia.Cabinet.Server.Log.PerformanceLog;
using PrivaVia.Cabinet.Server.Log.TimeoutLog;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Rebus;
using PrivaVia.Utility;
using PrivaVia.Windows.Configuration;
using log4net;
using TaskManagementServer = PrivaVia.Cabinet.Server.Server.TaskManagement;

namespace PrivaVia.Cabinet.Server
{

    /// <summary>
    /// Contains all startup stuff for services
    /// Should all be configured here
    /// </summary>
    public class ApplicationStarter
    {

        /// <summary>
        /// Shared by the static ExecuteWithErrorHandling and the instance steps. It is obtained
        /// when the type loads, before StartLogging has run Log4NetConfiguration.Configure.
        /// </summary>
        protected static readonly ILog Logger = LogManager.GetLogger(typeof(ApplicationStarter));
        private static readonly ITimeoutLog TimeoutLogger = TimeoutLogManager.GetLogger();

        protected string ApplicationName { get; set; }
        protected RebusTransactionHandlingType RebusTransactionHandling { get; set; }
        protected bool ForAspNet { get; set; }

        /// <summary>
        /// Forwards each generic handler timeout event to the timeout log unchanged. Start
        /// subscribes it as its last step before the closing log line.
        /// </summary>
        protected void TimeoutEventHandler(
            string ObjectTypeName,
            string query,
            bool useLock,
            bool isListSearch)
        {
            TimeoutLogger.Info(ObjectTypeName, query, useLock, isListSearch);
        }

        /// <summary>
        /// Set only at the end of StartLogging, so a later call to StartLogging does not
        /// reconfigure log4net or replace the shared APM client.
        /// </summary>
        private bool loggingStarted = false;

        /// <summary>
        /// Only stores the values; nothing is started until Start is called.
        /// </summary>
        public ApplicationStarter(string applicationName, RebusTransactionHandlingType t, bool forAspNet = false)
        {
            ApplicationName = applicationName;
            RebusTransactionHandling = t;
            ForAspNet = forAspNet;
        }

        /// <summary>
        /// Starts the service
        /// </summary>
        /// <param name="additionalStartupAssemblies">additional assemblies (that are not listed in assembly repository) that should be onboarded on app startup.</param>
        /// <param name="startRebus">indicates whether full base class start script should start the rebus (should be false e.g. for server)</param>
        public virtual void Start(
            IEnumerable<string> additionalStartupAssemblies,
            bool startRebus = true)
        {
            // A throw from any step skips all later steps, including the Rebus start and the
            // timeout subscription. The exception reaches the caller after it is logged.
            ExecuteWithErrorHandling(() =>
                 {
                     StartLogging();
                    
                     MergeableAppSettingInit
                         .Init()
                         ;

                     StartLocalization();
                     StartDatabase();
                     StartDomainEventHandlers();
                     StartDependencyConfiguration();
                     StartApplicationListeners(additionalStartupAssemblies);

                     UIRulesSettings.WeekNumberCulture = TaskManagementServer.AppSettings.ValidationAppSettings.WeekNumberCulture;
                     // The checker starts here only if the beta flag is enabled at startup; later
                     // changes to the flag are handled by OnDBAppSettingUpdated, subscribed on the
                     // next line.
                     if (F2GeneralServerAppSettings.EnabledUserIndependentBetaFlags().HasFlag(Product.F2.Common.BetaMode.GeneralBetaFlags.ElaborateServerExtract))
                         FileLocalizer.Default.StartServerExtractChecker(new Server.Localization.LocalizationHandler(ApplicationName).GenerateNewExtractEntry);
                     ObjectContainer.PrivaViaInstance.Resolve<IDBAppSettingCache>().DBAppSettingUpdated += OnDBAppSettingUpdated;
                     
                     // With startRebus false the bus is not started here; StartRebus is private,
                     // so nothing else in this class starts it.
                     if (startRebus)
                     {
                         StartRebus();
                     }

                     // The handler is added on every Start call, so calling Start twice would log
                     // each timeout twice.
                     GenericHandlerEventHandlers.TimeoutEvent += (TimeoutEventHandler);
                     Logger.InfoFormat("*** End {0} configuration ***", ApplicationName);
                 });
        }

        /// <summary>
        /// Ignores every setting except the user-independent beta flags. When that setting changes,
        /// it re-reads the enabled flags and starts or stops the extract checker to match, without
        /// a restart.
        /// </summary>
        private void OnDBAppSettingUpdated(object sender, DBAppSettingUpdatedEventArgs e)
        {
            if (e.Name == F2GeneralServerAppSettings.UserIndependentBetaFlags.AppSettingKey)
            {
                if (F2GeneralServerAppSettings.EnabledUserIndependentBetaFlags().HasFlag(Product.F2.Common.BetaMode.GeneralBetaFlags.ElaborateServerExtract))
                    FileLocalizer.Default.StartServerExtractChecker(new Server.Localization.LocalizationHandler(ApplicationName).GenerateNewExtractEntry);
                else
                    FileLocalizer.Default.StopServerExtractChecker();
            }
        }

        /// <summary>
        /// Runs f and always rethrows with a bare throw, so the caller gets the original exception
        /// and stack trace. Any failure is logged first.
        /// </summary>
        public static void ExecuteWithErrorHandling(Action f)
        {
            try
            {
                f();
            }
            catch (ReflectionTypeLoadException e)
            {
                Logger.Error($"Failed to load assembly. Got error {e.Message}.", e);
                // Each loader exception's message is logged separately, but every entry attaches
                // the outer exception e, not l.
                foreach (var l in e.LoaderExceptions) Logger.Error($"Got LoaderException error {l.Message}.", e);
                throw;
            }
            catch (Exception e)
            {

                Logger.Fatal($"Got exception during application start.", e);
                throw;
            }
        }

        /// <summary>
        /// Passed to the APM client as its filter. It returns false for the listed user-facing
        /// exception types and true for everything else. Because it uses "is", subclasses of the
        /// listed types also return false.
        /// </summary>
        public static bool ShouldLogExceptionAsError(Exception e)
        {

            if (e is UIApplicationException
                || e is AccessDeniedException
                || e is NonCriticalServerException
                || e is UpdatedByAnotherUserException
                || e is LockedByAnotherUserException
                || e is UserConfirmationException
                || e is ObjectLockedException
                || e is AccessToDocumentDeniedException
                || e is MalformedEmailException)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Configures log4net logging.
        /// </summary>
        public virtual void StartLogging()
        {
            // Makes the method idempotent, since callers or overrides may run it before Start
            // does.
            if (loggingStarted)
                return;

            Log4NetConfiguration.Configure(ApplicationName);
            // One APM client is built from the application name, deploy version and error filter.
            // The same instance is then handed to DBHandler and the performance log.
            APMGlobal.APMClient = new APMClient(ApplicationName, F2DeployVersion.VersionString, ShouldLogExceptionAsError);
            DBHandler.APMClient = APMGlobal.APMClient;
            PerformanceClientLogImpl.APMClient = DBHandler.APMClient;

            Logger.Info("******************************************************************");
            Logger.InfoFormat("Starting {0}", ApplicationName);
            Logger.Info("******************************************************************");

            loggingStarted = true;
        }
        public virtual void StartLocalization()
        {
            // Configure the language to be used in error messages etc.
            FileLocalizer.Default.LanguageService = new CurrentLanguageService();
            // Sets the default message for AccessDeniedException after the language service is
            // installed.
            AccessDeniedException.DefaultExceptionMessage = "You have no access to this function";
        }

        public virtual void StartDatabase()
        {
            // Ensure cleartext is used for serverprocess
            Encryption.Method = "Base64";
            // Always avoid using singleton connection
            // On servers this causes deadlocks.            
            DBHandler.UseGlobalConnection = false;

            // Installs the server implementation of dynamic enums once the connection settings
            // above are in place.
            DynamicEnums.Impl = new DynamicEnumsServer();
        }

        /// <summary>
        /// Registers all domain event handlers.
        /// </summary>
        public virtual void StartDomainEventHandlers()
        {
            // Sets the shared dependency container, then registers event handlers from the
            // assemblies configured under "DomainEvents".
            DependencyContainer.Container = ObjectContainer.PrivaViaInstance;
            PrivaVia.Utility.DomainEvents.RegisterAllEventHandlers(AssemblyConfigurationRepository.GetAssemblyInstances("DomainEvents"));
        }

        /// <summary>
        /// Empty hook for subclasses. It runs after domain event handlers are registered and before
        /// application listeners are invoked.
        /// </summary>
        public virtual void StartDependencyConfiguration()
        {

        }

        private void StartRebus()
        {
            // Each handled message gets a unit of work built from the configured transaction
            // handling and that message's context.
            BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandling, context), ForAspNet);
        }

        public void StartApplicationListeners(IEnumerable<string> additionalAssemblies)
        {
            // Listeners run in a fixed order: the product's own assembly (framework and server in one),
            // caller supplied assemblies, then configured assemblies.
            var dispatcher = new ApplicationEventBus(ObjectContainer.PrivaViaInstance);
            dispatcher.Invoke<ApplicationEventBus.IListener>("PrivaVia", "ApplicationInit", null);
            // A null list skips only the caller-supplied group; the fixed and configured groups
            // are still invoked.
            if (additionalAssemblies != null)
            {
                dispatcher.Invoke<ApplicationEventBus.IListener>(additionalAssemblies, "ApplicationInit", null);
            }
            var assemblyInstances = AssemblyConfigurationRepository.GetAssemblyInstances("ApplicationInit");
            dispatcher.Invoke<ApplicationEventBus.IListener>(assemblyInstances, "ApplicationInit", null);
        }

        /// <summary>
        /// Stops the service
        /// </summary>
        public void Stop()
        {
            // Only the bus is stopped; logging, the event subscriptions and the extract checker
            // stay as they are.
            StopRebus();
        }

        private void StopRebus()
        {
            BusDriver.Stop();
        }

    }


}
