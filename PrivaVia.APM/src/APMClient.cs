using Elastic.Apm;
using Elastic.Apm.Api;
using Elastic.Apm.Config;
using Elastic.Apm.Helpers;
using Elastic.Apm.Logging;
using Elastic.Apm.Report;
using log4net;
using log4net.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using static Elastic.Apm.Agent;
using PrivaVia.API;
using PrivaVia.Castle;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.F2.Configuration;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Caching;

namespace PrivaVia.APM
{
    public class APMClientAppSettings
    {
        public static readonly AppSetting<bool> Enabled = new AppSetting<bool>("APM.Enabled", false);
        public static readonly AppSetting<string> ServerUrl = new AppSetting<string>("APM.ServerUrl", "");
        public static readonly AppSetting<double> MetricsIntervalInMilliseconds = new AppSetting<double>("APM.MetricsIntervalInMilliseconds", 0);
        public static readonly AppSetting<int> LogLevel = new AppSetting<int>("APM.LogLevel", (int)Elastic.Apm.Logging.LogLevel.Error);
        public static readonly AppSetting<double> TransactionSampleRate = new AppSetting<double>("APM.TransactionSampleRate", 1);
        public static readonly AppSetting<int> StackTraceLimit = new AppSetting<int>("APM.StackTraceLimit", 20);
        public static readonly AppSetting<int> CLientCommandWaitingListSize = new AppSetting<int>("APM.CLientCommandWaitingListSize", 1000);
        public static readonly AppSetting<int> TransactionMaxSpans = new AppSetting<int>("APM.TransactionMaxSpans", 500);
        public static readonly AppSetting<List<string>> LogOnlyForUsers = new AppSetting<List<string>>("APM.LogOnlyForUsers");
        public static readonly AppSetting<string> ServiceNamePostFix = new AppSetting<string>("APM.ServiceNamePostFix", (string)null);
    }

    public class APMClient : IAPMClient
    {
        /// <summary>
        /// Supplies the agent's configuration from app settings and fixed values instead of the
        /// agent's own sources.
        /// </summary>
        public class ConfigurationReader : IConfigurationReader
        {
            public ConfigurationReader(string serviceName, string serviceVersion, string environment)
            {
                ServiceName = serviceName;
                ServiceVersion = serviceVersion;
                Environment = environment;
            }
            public LogLevel LogLevel => (LogLevel)(int)APMClientAppSettings.LogLevel;
            public IReadOnlyList<Uri> ServerUrls => null;
            public string ServiceName { get; set; }
            public string ServiceVersion { get; set; }
            public string SecretToken => "";
            public bool CaptureHeaders => false;
            public double TransactionSampleRate => APMClientAppSettings.TransactionSampleRate;

            public double MetricsIntervalInMilliseconds => APMClientAppSettings.MetricsIntervalInMilliseconds;

            public double SpanFramesMinDurationInMilliseconds => -1;

            public int StackTraceLimit => APMClientAppSettings.StackTraceLimit;
            public string CaptureBody => "false";

            public List<string> CaptureBodyContentTypes => new List<string>();

            public bool CentralConfig => true;

            public IReadOnlyList<WildcardMatcher> DisableMetrics => new List<WildcardMatcher>();

            public string Environment { get; set; }

            public TimeSpan FlushInterval => new TimeSpan(0, 0, 10);

            public IReadOnlyDictionary<string, string> GlobalLabels => new Dictionary<string, string>();

            public int MaxQueueEventCount => 1000;

            public int MaxBatchEventCount => 10;

            public IReadOnlyList<WildcardMatcher> SanitizeFieldNames => new List<WildcardMatcher>();

            public string ServiceNodeName => "";

            public int TransactionMaxSpans => APMClientAppSettings.TransactionMaxSpans;

            public bool UseElasticTraceparentHeader => true;
            public bool VerifyServerCert => true;
            public string ApiKey => null;
            public IReadOnlyCollection<string> ApplicationNamespaces => new List<string>();
            public IReadOnlyList<WildcardMatcher> BaggageToAttach => null;
            public string CloudProvider => null;
            public bool Enabled => true;
            public bool OpenTelemetryBridgeEnabled => false;
            public IReadOnlyCollection<string> ExcludedNamespaces => new List<string>();
            public double ExitSpanMinDuration => 0;
            public string HostName => null;
            public IReadOnlyList<WildcardMatcher> IgnoreMessageQueues => null;
            public bool Recording => true;
            public string ServerCert => null;
            /// <summary>
            /// APM.ServerUrl defaults to an empty string, so it must be set whenever APM is
            /// enabled, since an empty value cannot form a Uri.
            /// </summary>
            public Uri ServerUrl => new Uri(APMClientAppSettings.ServerUrl);
            public bool UseWindowsCredentials => false;
            public bool SpanCompressionEnabled => false;
            public double SpanCompressionExactMatchMaxDuration => 0;
            public double SpanCompressionSameKindMaxDuration => 0;
            public double SpanStackTraceMinDurationInMilliseconds => 0;
            public bool TraceContextIgnoreSampledFalse => false;
            public string TraceContinuationStrategy => null;
            public IReadOnlyList<WildcardMatcher> TransactionIgnoreUrls => null;
            public string Description => "";

#if ELASTIC_APM_CONFIGURATION_OPTION
            // Elastic.Apm 1.20.0, the version served here, reads every option through IConfigurationReader
            // alone; ConfigurationOption, IConfigurationDescription and IConfigurationLookup came later.
            public string OptionValue(ConfigurationOption option)
            {
                switch (option)
                {

                    case ConfigurationOption.ApiKey:
                        return ApiKey;
                    case ConfigurationOption.ApplicationNamespaces:
                        return StringUtility.Utility.Join("'", ApplicationNamespaces);
                    case ConfigurationOption.BaggageToAttach:
                        return BaggageToAttach?.ToString();
                    case ConfigurationOption.CaptureBody:
                        return CaptureBody;
                    case ConfigurationOption.CaptureBodyContentTypes:
                        return StringUtility.Utility.Join("'", CaptureBodyContentTypes);
                    case ConfigurationOption.CaptureHeaders:
                        return CaptureHeaders.ToString();
                    case ConfigurationOption.CentralConfig:
                        return CentralConfig.ToString();
                    case ConfigurationOption.CloudProvider:
                        return CloudProvider;
                    case ConfigurationOption.DisableMetrics:
                        return DisableMetrics?.ToString();
                    case ConfigurationOption.Enabled:
                        return Enabled.ToString();
                    case ConfigurationOption.OpenTelemetryBridgeEnabled:
                        return OpenTelemetryBridgeEnabled.ToString();
                    case ConfigurationOption.Environment:
                        return Environment?.ToString();
                    case ConfigurationOption.ExcludedNamespaces:
                        return StringUtility.Utility.Join("'", ExcludedNamespaces);
                    case ConfigurationOption.ExitSpanMinDuration:
                        return ExitSpanMinDuration.ToString();
                    case ConfigurationOption.FlushInterval:
                        return FlushInterval.ToString();
                    case ConfigurationOption.GlobalLabels:
                        return GlobalLabels?.ToString();
                    case ConfigurationOption.HostName:
                        return HostName;
                    case ConfigurationOption.IgnoreMessageQueues:
                        return IgnoreMessageQueues?.ToString();
                    case ConfigurationOption.LogLevel:
                        return LogLevel.ToString();
                    case ConfigurationOption.MaxBatchEventCount:
                        return MaxBatchEventCount.ToString();
                    case ConfigurationOption.MaxQueueEventCount:
                        return MaxQueueEventCount.ToString();
                    case ConfigurationOption.MetricsIntervalInMilliseconds:
                        return MetricsIntervalInMilliseconds.ToString();
                    case ConfigurationOption.Recording:
                        return Recording.ToString();
                    case ConfigurationOption.SanitizeFieldNames:
                        return SanitizeFieldNames?.ToString();
                    case ConfigurationOption.SecretToken:
                        return SecretToken;
                    case ConfigurationOption.ServerCert:
                        return ServerCert;
                    case ConfigurationOption.ServerUrl:
                        return ServerUrl.ToString();
                    case ConfigurationOption.ServerUrls:
                        return ServerUrls?.ToString();
                    case ConfigurationOption.UseWindowsCredentials:
                        return UseWindowsCredentials.ToString();
                    case ConfigurationOption.ServiceName:
                        return ServiceName;
                    case ConfigurationOption.ServiceNodeName:
                        return ServiceNodeName;
                    case ConfigurationOption.ServiceVersion:
                        return ServiceVersion;
                    case ConfigurationOption.SpanCompressionEnabled:
                        return SpanCompressionEnabled.ToString();
                    case ConfigurationOption.SpanCompressionExactMatchMaxDuration:
                        return SpanCompressionExactMatchMaxDuration.ToString();
                    case ConfigurationOption.SpanCompressionSameKindMaxDuration:
                        return SpanCompressionSameKindMaxDuration.ToString();
                    case ConfigurationOption.SpanStackTraceMinDurationInMilliseconds:
                        return SpanStackTraceMinDurationInMilliseconds.ToString();
                    case ConfigurationOption.SpanFramesMinDurationInMilliseconds:
                        return SpanFramesMinDurationInMilliseconds.ToString();
                    case ConfigurationOption.StackTraceLimit:
                        return StackTraceLimit.ToString();
                    case ConfigurationOption.TraceContextIgnoreSampledFalse:
                        return TraceContextIgnoreSampledFalse.ToString();
                    case ConfigurationOption.TraceContinuationStrategy:
                        return TraceContinuationStrategy;
                    case ConfigurationOption.TransactionIgnoreUrls:
                        return TransactionIgnoreUrls?.ToString();
                    case ConfigurationOption.TransactionMaxSpans:
                        return TransactionMaxSpans.ToString();
                    case ConfigurationOption.TransactionSampleRate:
                        return TransactionSampleRate.ToString();
                    case ConfigurationOption.UseElasticTraceparentHeader:
                        return UseElasticTraceparentHeader.ToString();
                    case ConfigurationOption.VerifyServerCert:
                        return VerifyServerCert.ToString();
                    case ConfigurationOption.ServerUrlPrefix:
                        return "";
                    default:
                        // An option not listed here throws, so new agent options must be added to
                        // this switch.
                        throw new ArgumentOutOfRangeException(nameof(option), option, null);
                }
            }

            /// <summary>
            /// Every option is reported as coming from the application configuration, with the
            /// value from OptionValue.
            /// </summary>
            ConfigurationKeyValue IConfigurationLookup.Lookup(ConfigurationOption option)
            {
                return new ConfigurationKeyValue(option, ConfigurationType.Application, OptionValue(option), "");
            }
#endif
        }

        private class APMLogger : IApmLogger
        {
            public LogLevel Level => (LogLevel)(int)(APMClientAppSettings.LogLevel);

            public bool IsEnabled(LogLevel level)
            {
                // Levels at or above the configured APM.LogLevel are logged.
                return level >= Level;
            }

            /// <summary>
            /// Error, Critical, Information and Warning pass the raw state to log4net; every other
            /// level is formatted first and written as Debug.
            /// </summary>
            public void Log<TState>(LogLevel level, TState state, System.Exception e, Func<TState, System.Exception, string> formatter)
            {
                switch (level)
                {
                    case LogLevel.Error:
                        logger.Error(state, e);
                        break;
                    case LogLevel.Critical:
                        logger.Fatal(state, e);
                        break;
                    case LogLevel.Information:
                        logger.Info(state, e);
                        break;
                    case LogLevel.Warning:
                        logger.Warn(state, e);
                        break;
                    default:
                        logger.Debug(formatter(state, e));
                        break;
                }
            }
        }
        public class CreatedAPMTransactionData
        {
            public DistributedTracingData tracingData;
            public string incomingTraceparent;
            public ITransaction transaction;
        }
        private static readonly ILog logger = LogManager.GetLogger(typeof(APMClient));

        /// <summary>
        /// One client command, traced as a transaction named by its GUID until End renames it and
        /// adds the user labels.
        /// </summary>
        private class ClientCommandExecution
        {
            private string commandGUID;
            public ITransaction executer;
            public double duration = 0;
            public ClientCommandExecution(string guid)
            {
                commandGUID = guid;
                executer = Agent.Tracer.StartTransaction(commandGUID, "command");
            }
            public void End(IAPMClientCommand commandProperties)
            {

                executer.Name = commandProperties.CommandName;
                executer.Context.User = new User() { Id = commandProperties.StaffId, UserName = commandProperties.Login, Email = "" };
                executer.SetLabel("ExecutedVia", commandProperties.ExecutedVia);
                executer.SetLabel("LogOnUserLogin", commandProperties.LogOnUserLogin);
                executer.SetLabel("LogOnUserStaffId", commandProperties.LogOnUserStaffId);
                executer.SetLabel("Login", commandProperties.Login);
                executer.SetLabel("StaffId", commandProperties.StaffId);
                executer.SetLabel("Method", commandProperties.Method);
                executer.SetLabel("ClientHostAddress", commandProperties.ClientHostAddress);
                executer.SetLabel("UserRoles", commandProperties.UserRoles);
                executer.SetLabel("JobRole", commandProperties.JobRole);
                executer.SetLabel("WindowType", commandProperties.WindowType);
                executer.End();
            }

            /// <summary>
            /// Command duration is the sum of its web call durations, not wall-clock time between
            /// them; two calls of 40 ms and 60 ms give 100 ms even if they were seconds apart.
            /// </summary>
            internal void addDuration(double spanDuration)
            {
                duration += spanDuration;
                executer.Duration = duration;
            }

            public DistributedTracingData GetOutgoingDistributedTracingData()
            {
                return executer.OutgoingDistributedTracingData;
            }
        }

        /// <summary>
        /// Called when an APM error occurred; the error is only written to the normal log so
        /// tracing never breaks the request.
        /// </summary>
        public static void LogException(System.Exception ex)
        {
            // This method is called when an APM error occurred
            // Can't really do anything about the error condition here, so just log the exception
            // to the normal log system

            logger.Warn("APM log error", ex);
        }

        public int CLientCommandWaitingListSize => APMClientAppSettings.CLientCommandWaitingListSize;
        private LRUCache<string, ClientCommandExecution> currentExecutions;
        private Func<System.Exception,bool> ShouldCaptureException;
        private ClientCommandExecution addClientCommandExecution(string commandGUID)
        {
            if (currentExecutions == null)
                return null;
            var ret = new ClientCommandExecution(commandGUID);
            // If another thread stored this GUID first, the add reports false and the stored entry
            // is used instead, so all web calls of one command share one parent transaction.
            var s = currentExecutions.AddOrUpdateTimestamp(commandGUID, ret);
            if(s==false) currentExecutions.TryGet(commandGUID, out ret);
            return ret;
        }
        private ClientCommandExecution findCommand(string commandGUID)
        {
            if (currentExecutions == null)
                return null;
            if (currentExecutions.TryGet(commandGUID, out var cl)) return cl;
            return null;
        }

        public void AddClientTransaction(IAPMClientCommand commandProperties)
        {
            if (!Configured) return;

            // Only the part before the first dot identifies the command, so "abc.3" and "abc.7"
            // both end the command stored under "abc".
            var commandGUID = commandProperties.CommandGUID?.Split('.')[0];
            var execution = commandGUID == null ? null : findCommand(commandGUID);

            if (execution != null)
            {
                execution.End(commandProperties);
                // Removing after End keeps a later report with the same GUID from ending the same
                // transaction twice.
                currentExecutions.Remove(commandGUID);
            }
            else
            {
                // No web call was seen for this command (or it was already evicted), so a fresh
                // transaction is started and ended at once to still record the command; it is
                // never added to the list. A null GUID also lands here.
                execution = new ClientCommandExecution(commandGUID);
                execution.End(commandProperties);
            }
        }

        private DistributedTracingData addWebServiceCallToCommand(string name)
        {
            try
            {
                var ClientCallGuid = (string)LogicalThreadContext.Properties["ClientCallGuid"];
                // A call GUID without a dot is not tied to a client command, so no parent command
                // is created for it.
                if (ClientCallGuid == null || !ClientCallGuid.Contains("."))
                    return null;

                string commandGUID = ClientCallGuid.Split('.')[0];

                // Get existing command or create a new one
                var execution = findCommand(commandGUID);
                if (execution == null)
                {
                    execution = addClientCommandExecution(commandGUID);
                }
                // The command transaction's outgoing trace data becomes the parent of the web
                // call's transaction, which groups web calls under the command.
                return execution?.GetOutgoingDistributedTracingData();
            }
            catch (System.Exception ex)
            {
                LogException(ex);
                return null;
            }
        }
        public static IExecutionSegment getCurrentExecution()
        {
            if (Agent.Tracer?.CurrentSpan != null)
                return Agent.Tracer?.CurrentSpan;
            return Agent.Tracer?.CurrentTransaction;
        }
        private void addWebServiceDurationToCommand(double? Duration)
        {
            try
            {
                // Without a duration there is nothing to add, so the command is left as it is.
                if (Duration.HasValue)
                {
                    var ClientCallGuid = (string)LogicalThreadContext.Properties["ClientCallGuid"];
                    if (ClientCallGuid == null || !ClientCallGuid.Contains("."))
                        return;
                    string commandGUID = ClientCallGuid.Split('.')[0];
                    var execution = findCommand(commandGUID);
                    if (execution != null)
                    {
                        execution.addDuration(Duration.Value);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogException(ex);
            }
        }

        public bool Configured => Agent.IsConfigured;

        public APMClient(string serviceName, string serviceVersion, Func<System.Exception, bool> ShouldCaptureException = null)
        {

            // The agent is set up only once per process; later instances skip setup and keep
            // currentExecutions null, which findCommand treats as no command found.
            if (!Configured && APMClientAppSettings.Enabled)
            {
                // The branch name, when present, is appended so each branch reports as its own
                // service, and dots are replaced by underscores in the final name.
                var serviceNameWithBranch = string.IsNullOrWhiteSpace (ServerMetaUtils.DevelBranchName) ? serviceName : serviceName + "-" + ServerMetaUtils.DevelBranchName;
                serviceNameWithBranch = serviceNameWithBranch.Replace(".", "_");
                if(APMClientAppSettings.ServiceNamePostFix.HasValue)
                {
                    serviceNameWithBranch = serviceNameWithBranch + "-" + APMClientAppSettings.ServiceNamePostFix.Value;
                }
                var environment = $"{ServerMetaUtils.CustomerName} - {ServerMetaUtils.EnvironmentName}";
                Setup(new AgentComponents(
                    new APMLogger(),
                    new ConfigurationReader(serviceNameWithBranch, serviceVersion, environment),
                    payloadSender: null));
                // Frames from the database and APM layers are dropped from span stack traces, so
                // traces point at the code that issued the query.
                AddFilter((ISpan span) =>
                {
                    span.StackTrace.RemoveAll((n) => n.ClassName.Contains("PrivaVia.Database."));
                    span.StackTrace.RemoveAll((n) => n.ClassName.Contains("PrivaVia.APM."));
                    return span;
                });

                this.ShouldCaptureException = ShouldCaptureException;
                // The waiting list is never smaller than 4, so the second LRU argument (a quarter
                // of the size) is at least 1; with the default of 1000 that gives 1000 and 250.
                var lruCacheSize = CLientCommandWaitingListSize<4 ? 4 : CLientCommandWaitingListSize;
                currentExecutions = new LRUCache<string, ClientCommandExecution>(lruCacheSize, lruCacheSize / 4);

            }
        }
        public static bool APMLogEnabled()
        {
            if (APMClientAppSettings.Enabled)
            {
                // When LogOnlyForUsers is set, only those logins (compared ignoring case) are
                // traced; with no current user the check fails and nothing is traced.
                if (APMClientAppSettings.LogOnlyForUsers.HasValue)
                {
                    var userService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
                    var CurrentUserInfo = userService?.Context?.CurrentUserInfo;
                    if (!APMClientAppSettings.LogOnlyForUsers.Value.Exists(s => s.Equals(CurrentUserInfo?.Login, StringComparison.OrdinalIgnoreCase)))
                        return false;
                }
                return true;
            }
            return false;
        }
        public async Task ExecuteAsyncTransaction(string name, string type, Func<Task> asyncExecuter)
        {
            // Is only executing as  transaction if a name is provided (and configured)
            var transaction = CreateAPMTransaction(name, type);
            if (transaction != null)
            {
                // Run executer
                try
                {
                    await asyncExecuter();
                }
                catch (System.Exception e)
                {
                    // The exception is recorded only when the filter accepts it, and it is always
                    // rethrown, so tracing never swallows a failure.
                    if(ShouldCaptureException != null && ShouldCaptureException(e))
                        transaction.transaction.CaptureException(e);
                    throw;
                }
                finally
                {
                    // Errors while ending the transaction are only logged, so a tracing failure
                    // cannot replace the exception from the executer.
                    try
                    {
                        transaction.transaction.End();
                        // Only transactions that came from a client command report their duration
                        // back to it; nested ones continue another trace and are skipped.
                        if (transaction.tracingData != null)
                            addWebServiceDurationToCommand(transaction.transaction.Duration);
                        // Restores the caller's traceparent so later sibling calls continue the
                        // outer trace rather than this finished transaction.
                        if (transaction.incomingTraceparent != null)
                            LogicalThreadContext.Properties["traceparent"] = transaction.incomingTraceparent;
                    }
                    catch (System.Exception ex)
                    {
                        LogException(ex);
                    }
                }
            }
            else
            {
                await asyncExecuter();
            }
        }
       public CreatedAPMTransactionData CreateAPMTransaction(string name, string type = null)
        {
            // An empty name, an unconfigured agent or a user excluded by LogOnlyForUsers means no
            // transaction, and callers then run their work without one.
            if (string.IsNullOrEmpty(name) || !Configured || !APMLogEnabled())
                return null;

            try
            {               
                var ret = new CreatedAPMTransactionData();
                 ret.incomingTraceparent = LogicalThreadContext.Properties["traceparent"]?.ToString();
                string newTraceParent = null;
                // A traceparent already on the logical thread means this call is nested inside
                // another traced call, so it continues that trace instead of attaching to a client
                // command.
                if (ret.incomingTraceparent != null)
                {
                    ret.tracingData = DistributedTracingData.TryDeserializeFromString(ret.incomingTraceparent);
                }
                else
                {
                    ret.tracingData = addWebServiceCallToCommand(name);
                    if (ret.tracingData != null)
                        newTraceParent = ret.tracingData.SerializeToString();
                }
                // With null tracing data the agent starts a new trace rather than continuing one.
                ret.transaction = Agent.Tracer.StartTransaction(name, type ?? ApiConstants.TypeRequest, ret.tracingData);
                // store traceparent so that it is passed along
                if(newTraceParent==null) newTraceParent = ret.transaction.OutgoingDistributedTracingData.SerializeToString();              
                // The traceparent is stored so nested calls on this logical thread continue this
                // trace; ExecuteAsyncTransaction restores the incoming value when the transaction
                // ends.
                LogicalThreadContext.Properties["traceparent"] = newTraceParent;
                var userService = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
                var CurrentUserInfo = userService?.Context?.CurrentUserInfo;

                if (CurrentUserInfo != null)
                    ret.transaction.Context.User = new User() { Id = CurrentUserInfo.StaffId.ToString(), UserName = CurrentUserInfo.Username, Email = "" };

                object ClientId = LogicalThreadContext.Properties["F2REST_ClientID"];
                if (ClientId != null)
                {
                    ret.transaction.SetLabel("F2REST_ClientID", ClientId.ToString());
                }
                return ret;
            }
            catch(System.Exception ex)
            {
                LogException(ex);
                return null;
            }

        }
        public void ExecuteSpan(string statement, string parameters, Func<int> executer)
        {
            // Spans need an open transaction; without one the statement still runs, untraced.
            if (!Configured || Agent.Tracer?.CurrentTransaction == null)
            {
                executer();
                return;
            }
            var timer = new Stopwatch();
            // The span name is cut to 100 characters while the full statement is kept in the Sql
            // label.
            var span = getCurrentExecution().StartSpan(statement.Truncate(100),"db","mssql","query");
            try
            {
                span.SetLabel("Sql", statement);
                if (!string.IsNullOrEmpty(parameters))
                    span.SetLabel("Parameters", parameters);
                timer.Start();
                int ret = executer();
            }
            catch (System.Exception e)
            {
                // The failure is recorded on the span and rethrown; the finally block still ends
                // the span.
                span.CaptureException(e);
                throw;
            }
            finally
            {
                timer.Stop();
                // The span duration is set from the stopwatch, which starts just before the
                // executer runs, so label setup time is not counted.
                span.Duration = (double)timer.ElapsedMilliseconds;
                span.End();
            }
        }
    }
}
