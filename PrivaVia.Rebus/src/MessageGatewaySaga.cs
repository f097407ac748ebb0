using System.Linq;
using System.Threading.Tasks;

using PrivaVia.Utility;

using Rebus.Bus;
using Rebus.Handlers;
using Rebus.Messages;
using Rebus.Sagas;

using PrivaVia.Rebus.Messages;
using Rebus.Transport;
using System;
using System.Collections.Generic;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// Version of MessageGatewaySaga using Int (Integer) as Identifier type
    /// </summary>
    /// <typeparam name="TSaga">Type of concrete Saga to use.</typeparam>
    /// <typeparam name="TMessage">Type of Message which Saga will handle.</typeparam>
    public abstract class MessageGatewaySaga<TSaga, TMessage>
        : MessageGatewaySaga<TSaga, TMessage, int>
        where TMessage : GatewayMessage<int>
    {
        protected MessageGatewaySaga()
        {
        }
    }

    /// <summary>
    /// Rebus Saga for handling message routing and reliability for message types which extend GatewayMessage
    /// </summary>
    /// <typeparam name="TSaga">Type of concrete Saga to use.</typeparam>
    /// <typeparam name="TMessage">Type of Message which Saga will handle.</typeparam>
    /// <typeparam name="TId">Type of Int or String which is used as Identifier for Saga</typeparam>
    public abstract class MessageGatewaySaga<TSaga, TMessage, TId>
        : MessageGatewaySagaBase<TSaga, TMessage, TId>
        , IHandleMessages<ResetGatewayProcessingCommand>
        where TMessage : GatewayMessage<TId>
    {
        /// <summary>
        /// Besides the base correlation on the message index, a reset command finds its saga
        /// through the saga's Guid Id.
        /// </summary>
        protected override void CorrelateMessages(ICorrelationConfig<MessageGatewaySagaData<TSaga, TId>> config)
        {
            base.CorrelateMessages(config);
            config.Correlate<ResetGatewayProcessingCommand>(message => message.SagaId, sagaData => sagaData.Id);
        }

        /// <summary>
        /// Clearing ErrorCount gives the saga the whole Timeouts schedule again for the next
        /// delivery of the message.
        /// </summary>
        Task IHandleMessages<ResetGatewayProcessingCommand>.Handle(ResetGatewayProcessingCommand message)
        {
            Data.ErrorCount = 0;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// This is the default message gateway SAGA data object
    /// </summary>
    /// <typeparam name="TSaga">Type of concrete Saga to use.</typeparam>
    /// <typeparam name="TId">Type of Int or String which is used as Identifier for Saga</typeparam>
    public class MessageGatewaySagaData<TId, TSaga>
        : ISagaData
    {
        public System.Guid Id { get; set; }
        public int Revision { get; set; }

        public string MessageId { get; set; }

        public int ErrorCount { get; set; }

        public MessageGatewaySagaData()
        { }
    }

    /// <summary>
    /// Base class for concrete instances of MessageGatewaySaga
    /// </summary>
    /// <typeparam name="TSaga">Type of concrete Saga to use.</typeparam>
    /// <typeparam name="TMessage">Type of Message which Saga will handle.</typeparam>
    /// <typeparam name="TId">Type of Int or String which is used as Identifier for Saga</typeparam>
    public abstract partial class MessageGatewaySagaBase<TSaga, TMessage, TId>
        : Saga<MessageGatewaySagaData<TSaga, TId>>
        , IAmInitiatedBy<TMessage>
        where TMessage : GatewayMessage<TId>
    {
        /// <summary>
        /// Set by the container when the saga is activated.
        /// </summary>
        public IBus Bus { get; set; }

        public MessageGatewaySagaBase()
        {
            Logger = PrivaVia.Log.LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Shared localizer delegate for derived sagas, built once per closed generic type.
        /// </summary>
        static protected LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        protected abstract Task HandleWithRetry(TMessage message);
        protected PrivaVia.Log.ILog Logger { get; set; }
        protected TMessage Message { get; private set; }

        protected override void CorrelateMessages(ICorrelationConfig<MessageGatewaySagaData<TSaga, TId>> config)
        {
            // Messages with the same SagaIndexId go to one saga instance, which is how ErrorCount
            // builds up across deferred retries.
            config.Correlate<TMessage>(message => message.SagaIndexId, sagaData => sagaData.MessageId);
        }

        /// <summary>
        /// A fresh saga is started by TMessage; on a redelivery the stored ErrorCount picks the
        /// next delay.
        /// </summary>
        async Task IHandleMessages<TMessage>.Handle(TMessage msg)
        {
            Message = msg;
            Data.MessageId = msg.SagaIndexId;
            try
            {
                await HandleWithRetry(Message);
                // The saga is completed only after success, so its data stays alive while retries
                // are pending.
                MarkAsComplete();
            }
            catch (Exception e)
            {
                // ErrorCount indexes Timeouts: with the default 12 entries, the first failure
                // waits 5 s, the second 10 s, and the 13th failure gives up.
                if (Data.ErrorCount < Timeouts.Length)
                {
                    // A derived class can refuse a retry; that skips straight to the fatal path
                    // even when delays remain.
                    if (await OnMessageRetry(e, Data.ErrorCount))
                    {
                        TimeSpan timespan = Timeouts[Data.ErrorCount];
                        // Incremented after the delay is read, so the logged count is the number
                        // of failures so far.
                        Data.ErrorCount++;
                        Logger.Debug(String.Format("Message handling for {0} failed {1} times - trying again in {2:g} minutes (at {3}).",
                            msg, Data.ErrorCount, timespan, DateTime.Now + timespan), e);

                        // Returning normally after deferring lets the current delivery succeed;
                        // the deferred copy comes back to this same saga.
                        await Bus.Defer(timespan, msg);
                        return;
                    }
                }
                else
                {
                    // Count plus one, since this failure is not added to ErrorCount.
                    Logger.Fatal(String.Format("Message handling for {0} failed {1} times - giving up.", msg, Data.ErrorCount + 1), e);
                }

                // If OnMessageFatalError returns true, the message is treated as handled and not
                // moved to the error queue.
                if (!await OnMessageFatalError(e))
                {
                    Logger.Fatal("Moving message to error queue.", e);
                    // The saga Id is the value ResetGateway needs to restart the retry cycle.
                    Logger.InfoFormat("The gateway process ID is {0}. Use this for resetting the message gateway before moving failed message back to original destination queue.", Data.Id);

                    //In order not to break existing gateways, we move current transaction to the error queue.
                    //A re-deploy of the gateway project is required for this to take effect.

                    await RebusUtils.MoveCurrentMessageToErrorQueue(Bus);
                }
            }
        }

        /// <summary>
        /// Default allows every retry; override this or the two-argument form to veto.
        /// </summary>
        protected virtual Task<bool> OnMessageRetry(Exception ex)
        {
            return Task.FromResult(true);
        }

        protected virtual Task<bool> OnMessageRetry(Exception ex, int errorCount)
        {
            return OnMessageRetry(ex);
        }

        /// <summary>
        /// Default false sends fatally failed messages to the error queue.
        /// </summary>
        protected virtual Task<bool> OnMessageFatalError(Exception ex)
        {
            return Task.FromResult(false);
        }

        /// <summary>
        /// Overridable per saga; the length sets the maximum number of retries.
        /// </summary>
        protected virtual TimeSpan[] Timeouts
        {
            get { return MessageGatewaySagaConfiguration.Timeouts; }
        }
    }

    /// <summary>
    /// Allows configuration of timeout retry for message handling errors in MessageGatewaySaga
    /// </summary>
    public static class MessageGatewaySagaConfiguration
    {
        /// <summary>
        /// Null until first read or set; shared by every gateway saga that does not override
        /// Timeouts.
        /// </summary>
        static private TimeSpan[] _timeouts = null;
        static public TimeSpan[] Timeouts
        {
            get
            {
                if (_timeouts == null)
                    _timeouts = new TimeSpan[]
                    {
                        TimeSpan.FromSeconds(5),
                        TimeSpan.FromSeconds(10),
                        TimeSpan.FromSeconds(30),
                        TimeSpan.FromMinutes(1),
                        TimeSpan.FromMinutes(5),
                        TimeSpan.FromMinutes(10),
                        TimeSpan.FromMinutes(30),
                        TimeSpan.FromHours(1),
                        TimeSpan.FromHours(2),
                        TimeSpan.FromHours(4),
                        TimeSpan.FromHours(12),
                        TimeSpan.FromHours(12)
                    };

                return _timeouts;
            }
        }

        static public void SetTimeouts(IEnumerable<string> timeouts)
        {
            // Each string goes through TimeSpanUtility.Parse; an empty list means no retries at
            // all.
            _timeouts = (from t in timeouts.Cast<string>() select TimeSpanUtility.Parse(t)).ToArray();
        }
        static public void SetTimeouts(System.Configuration.CommaDelimitedStringCollection timeouts)
        {
            SetTimeouts(timeouts.Cast<string>());
        }
        /// <summary>
        /// The array is stored as given, so later changes by the caller affect all sagas.
        /// </summary>
        static public void SetTimeouts(TimeSpan[] timeouts)
        {
            _timeouts = timeouts;
        }
    }
}
