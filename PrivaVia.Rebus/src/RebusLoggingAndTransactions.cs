/*
 * Adapts Rebus to the application's logging, transport logging, transaction scopes, database units
 * of work and send helpers. RebusLogger renders Rebus log calls through RebusLoggerFactory and
 * writes them to the application logger, while RebusMessageLogger decorates a transport and logs
 * the label of each received message. RebusTransactionManager stores the current scope wrapper in
 * HTTP context items when available, else in a thread-static field, so Complete or CompleteSync
 * must run where the matching Start or StartSync stored it. RebusUnitOfWorkForDBHandler opens a
 * database transaction in its constructor; Commit, Rollback and Cleanup each create a new
 * DBHandler and act on whatever transaction it reports.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Windows;
using global::Rebus.Bus;
using Castle.Windsor;
using RebusSaga = global::Rebus.Sagas.Saga;
using global::Rebus.Handlers;
using global::Rebus.Logging;
using global::Rebus.Messages;
using global::Rebus.Pipeline;
using global::Rebus.Pipeline.Receive;
using global::Rebus.Retry;
using global::Rebus.Retry.ErrorTracking;
using global::Rebus.Retry.Simple;
using global::Rebus.Serialization;
using global::Rebus.Subscriptions;
using global::Rebus.Sagas;
using global::Rebus.Threading;
using global::Rebus.Transport;
using global::Rebus.Time;
using System.Diagnostics;
using System.Globalization;

namespace PrivaVia.Rebus
{
    #region Logging

    public class RebusLogger : global::Rebus.Logging.ILog
	{
		/// <summary>
		/// Used only to render a Rebus format string with its arguments into the final text.
		/// </summary>
		private RebusLoggerFactory RebusLoggerFactory;
		/// <summary>
		/// Shared by every instance, so all Rebus log output lands under one logger name.
		/// </summary>
		private static readonly PrivaVia.Log.ILog logger = PrivaVia.Log.LogManager.GetLogger(typeof(RebusLogger));

		public RebusLogger(RebusLoggerFactory rebusLoggerFactory)
		{
			RebusLoggerFactory = rebusLoggerFactory;
		}

		/// <summary>
		/// Each method renders the message through the factory and passes it, plus any exception,
		/// to the same level of the application logger.
		/// </summary>
		public void Debug(string message, params object[] objs)
		{
			logger.Debug(RebusLoggerFactory.RenderMessage(message, objs));
		}

		public void Error(string message, params object[] objs)
		{
			logger.Error(RebusLoggerFactory.RenderMessage(message, objs));
		}

		public void Error(Exception exception, string message, params object[] objs)
		{
			logger.Error(RebusLoggerFactory.RenderMessage(message, objs), exception);
		}

		public void Info(string message, params object[] objs)
		{
			logger.Info(RebusLoggerFactory.RenderMessage(message, objs));
		}

		public void Warn(string message, params object[] objs)
		{
			logger.Warn(RebusLoggerFactory.RenderMessage(message, objs));
		}

		public void Warn(Exception exception, string message, params object[] objs)
		{
			logger.Warn(RebusLoggerFactory.RenderMessage(message, objs), exception);
		}
	}
    #endregion

    #region Transport related

    /// <summary>
    /// Decorator over another transport: every call is forwarded unchanged, and only Receive adds
    /// logging.
    /// </summary>
    public class RebusMessageLogger : ITransport
	{
		private ITransport InnerTransport;
		private static PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(RebusMessageLogger));

		public RebusMessageLogger(ITransport innerTransport)
		{
			InnerTransport = innerTransport;
		}

		public string Address => InnerTransport.Address;

		public void CreateQueue(string address)
		{
			InnerTransport.CreateQueue(address);
		}

		public async Task<TransportMessage> Receive(ITransactionContext context, CancellationToken cancellationToken)
		{
			var msg = await InnerTransport.Receive(context, cancellationToken);

			// A null result, which Rebus transports return when nothing is waiting, is passed
			// through without logging.
			if (msg != null)
				Logger.Debug($"Received message: {msg.GetMessageLabel()}");

			return msg;
		}

		/// <summary>
		/// Outgoing messages are not logged.
		/// </summary>
		public Task Send(string destinationAddress, TransportMessage message, ITransactionContext context)
		{
			return InnerTransport.Send(destinationAddress, message, context);
		}
	}

	#endregion

	#region Transaction management
    /// <summary>
    /// Wrapper type to mark a transaction scope as a rebus transaction scope specifically 
    /// (to differentiate it from other scopes on the current scope variable)
    /// </summary>
    public class RebusSyncTransactionContextScope : IDisposable
    {
        public RebusTransactionScope Context { get; protected set; }

        public RebusSyncTransactionContextScope(RebusTransactionScope context)
        {
            Context = context;
        }

        /// <summary>
        /// Synchronous completion; pairs with StartSync.
        /// </summary>
        public void Complete()
        {
            Context.Complete();
        }

        public void Dispose()
        {
            Context.Dispose();
        }
    }


    /// <summary>
    /// Wrapper type to mark a transaction scope as a rebus transaction scope specifically 
    /// (to differentiate it from other scopes on the current scope variable)
    /// </summary>
    public class RebusTransactionContextScope : IDisposable
    {
        public RebusTransactionScope Context { get; protected set; }

        public RebusTransactionContextScope(RebusTransactionScope context)
        {
            Context = context;
        }

        /// <summary>
        /// Asynchronous completion; pairs with Start.
        /// </summary>
        public async Task Complete()
        {
            await Context.CompleteAsync();
        }

        /// <summary>
        /// Disposing without an earlier Complete leaves the transaction uncompleted, which is how a
        /// caller forfeits it.
        /// </summary>
        public void Dispose()
        {
            Context.Dispose();
        }
    }

    /// <summary>
    /// Static entry points that create Rebus transaction scopes and complete the one most recently
    /// stored for the current request or thread.
    /// </summary>
    public class RebusTransactionManager
    {
        /// <summary>
        /// Moved to a separate property to allow us to ensure we always set and get via the HTTP context items if available.
        /// </summary>
        protected static object CurrentScope
        {
            get
            {
                // A null result means there is no HTTP context, and the thread-static field is
                // used instead under the same role.
                var context = BusDriver.GetHttpContextItems();
                if (context != null) return context["current-rebus-scope"];
                else return _currentScope;
            }
            set
            {
                var context = BusDriver.GetHttpContextItems();
                if (context != null) context["current-rebus-scope"] = value;
                else _currentScope = value;
            }
        }

        /// <summary>
        /// Each thread sees its own value, so outside an HTTP request an await that resumes on
        /// another thread will not find the scope stored before it.
        /// </summary>
        [ThreadStatic]
        protected static object _currentScope;


        /// <summary>
        /// Start an asynchronous rebus transaction.
        /// You can forfeit the transaction by just not calling Complete on the Context 
        /// Wrapper Async Method
        /// </summary>
        public static RebusTransactionContextScope Start()
        {
            // Replaces whatever scope was stored before, without disposing it.
            var scope = new RebusTransactionContextScope(new RebusTransactionScope());
            CurrentScope = scope;
            return scope;
        }
        /// <summary>
        /// Start a synchronous rebus transaction.
        /// You can forfeit the transaction by just not calling Complete on the Context 
        /// Wrapper Async Method
        /// </summary>
        public static RebusSyncTransactionContextScope StartSync()
        {
            var scope = new RebusSyncTransactionContextScope(new RebusTransactionScope());
            CurrentScope = scope;
            return scope;
        }
        public static async Task Complete()
        {
            // Only an async wrapper can be completed here; after StartSync this throws, naming the
            // stored object in the message.
            var cast = CurrentScope as RebusTransactionContextScope;
            if (cast != null) await cast.Complete();
            else throw new InvalidOperationException($"Cannot complete rebus transaction using async - current context was not DefaultTransactionContext (was {CurrentScope}).");
        }

        public static void CompleteSync()
        {
            // Mirror of Complete for scopes created by StartSync.
            var cast = CurrentScope as RebusSyncTransactionContextScope;
            if (cast != null) cast.Complete();
            else throw new InvalidOperationException($"Cannot complete rebus transaction using sync - current context was not DefaultSyncTransactionContext (was {CurrentScope}).");
        }

        public static void Dispose()
        {
            // Disposes Rebus's ambient transaction context directly rather than the stored
            // wrapper, and leaves CurrentScope as it was.
            AmbientTransactionContext.Current.Dispose();
        }
        /// <summary>
        /// Reads Rebus's ambient context, not CurrentScope, so it reflects any active Rebus
        /// transaction however it was started.
        /// </summary>
        public static bool HasTransaction => AmbientTransactionContext.Current != null;


    }
    #endregion

    #region UnitOfWork

    /// <summary>
    /// Per-message hooks for committing or rolling back the work done while handling a message and
    /// then releasing its resources.
    /// </summary>
    public interface IRebusUnitOfWork
    {
        void Commit(IMessageContext context);
        void Rollback(IMessageContext context);
        void Cleanup(IMessageContext context);
    }

    public enum RebusTransactionHandlingType
    {
        AutomaticTransactionForAllMessageHandlers,
        ManualTransactionHandlingInMessageHandlers
    }

    public class RebusUnitOfWorkForDBHandler : IRebusUnitOfWork
    {
        protected static readonly PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(RebusUnitOfWorkForDBHandler));

        /// <summary>
        /// Set once in the constructor from the message's TransactionAttribute; when true,
        /// missing-transaction warnings are suppressed because the handler manages the transaction
        /// itself.
        /// </summary>
        bool EnforceCustomTransactionHandlingForMessage { get; set; }

        /// <summary>
        /// Always uses automatic mode, so a transaction is opened unless the message is marked
        /// Custom.
        /// </summary>
        public static IRebusUnitOfWork Factory (IMessageContext context)
        {
            return new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.AutomaticTransactionForAllMessageHandlers, context);
        }

        public RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType txType, IMessageContext context)
        {
            DBHandler db = new DBHandler();
            EnforceCustomTransactionHandlingForMessage = HasCustomTransactionHandling(context);

            // With manual handling or a Custom attribute no transaction is opened here and the
            // handler is expected to open one.
            if (txType == RebusTransactionHandlingType.AutomaticTransactionForAllMessageHandlers && !EnforceCustomTransactionHandlingForMessage)
            {
                try
                {
                    db.StartTransaction();
                    // Tags the database session with the message label so database work can be
                    // traced to the message being handled.
                    if (context.Message != null)
                        db.SetSessionContextInfo(context.Message.GetMessageLabel());
                }
                catch (Exception e)
                {
                    // The connection is closed before rethrowing so a failed start does not leave
                    // it open, and the exception fails processing of the message.
                    Logger.Warn("Starttransaction failed", e);
                    db.Close();
                    throw;
                }
            }
        }

        bool HasCustomTransactionHandling(IMessageContext context)
        {
            // A missing attribute yields null, which compares unequal to Custom, so such messages
            // use automatic handling.
            var att = AttributeUtils.GetMessageAttribute<TransactionAttribute>(context);
            return att?.Mode == TransactionMode.Custom;
        }


        public void Commit(IMessageContext context)
        {
            DBHandler db = new DBHandler();
            if (db.HasTransaction())
            {
                // Clears the session tag set in the constructor before the transaction ends.
                db.SetSessionContextInfo("");
                db.Commit();
            }
            else
            {
                // A Custom handler may already have committed or rolled back, so an absent
                // transaction is only reported for automatic handling.
                if (!EnforceCustomTransactionHandlingForMessage)
                    Logger.Warn("Trying to commit DBHandler context - but there was no transaction");
            }
        }

        public void Rollback(IMessageContext context)
        {
            DBHandler db = new DBHandler();
            if (db.HasTransaction())
            {
                db.SetSessionContextInfo("");
                db.Rollback();
            }
            else
            {
                if (!EnforceCustomTransactionHandlingForMessage)
                    Logger.Warn("Trying to rollback DBHandler context - but there was no transaction");
            }
        }

        public void Cleanup(IMessageContext context)
        {
            // Closes unconditionally, whether the message was committed, rolled back or never had
            // a transaction.
            new DBHandler().Close();
        }
    }

    #endregion

    #region Utils

    /// <summary>
    /// Placed on a message type and read through AttributeUtils; Mode Custom turns off the
    /// automatic database transaction.
    /// </summary>
    public class TransactionAttribute : Attribute
    {
        public TransactionMode Mode { get; private set; }

        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }
    }

    public enum TransactionMode
    {
        Default,
        Custom
    }

    public static class RebusUtils
    {
        /// <summary>
        /// Parses the sent-time header as an ISO 8601 round-trip value, keeping its offset, and
        /// returns the equivalent UTC time; outside message handling or without the header this
        /// throws.
        /// </summary>
        public static DateTime GetCurrentMessageSentTime()
        {
            return DateTimeOffset.ParseExact(
                global::Rebus.Pipeline.MessageContext.Current.Headers["rbs2-senttime"], "O", CultureInfo.InvariantCulture).UtcDateTime;
        }

        /// <summary>
        /// Moves the current message to an error queue specified in the configuration.
        /// </summary>
        public static async Task MoveCurrentMessageToErrorQueue (this IBus bus)
		{
            var rebusConfig = BusDriver.GetRebusRoutingConfigurationSection(true);

            // Records the configured input queue as the source so the error queue entry shows
            // where the message came from.
            var headers = new Dictionary<string, string>
            {
                {"rbs2-source-queue", rebusConfig.inputQueue}
            };

            // Forwards the transport message currently being handled, with the added header, to
            // the configured error queue.
            await bus.Advanced.TransportMessage.Forward(rebusConfig.errorQueue, headers);
        }

        public static async Task SendWithPriority<TMessage>(this IBus bus, TMessage message, int priority)
        {
            // The priority travels as a header holding the integer as text, for example "-100"
            // from SendWithLowPriority.
            var headers = new Dictionary<string, string>
            {
                {"rbs2-msg-priority", priority.ToString()}
            };
            await bus.Send(message, headers);
        }
        public static Task SendWithLowPriority<TMessage>(this IBus bus, TMessage message)
        {
            // Low and high are fixed at -100 and 100; other values go through SendWithPriority
            // directly.
            return SendWithPriority(bus, message, -100);
        }
        public static Task SendWithHighPriority<TMessage>(this IBus bus, TMessage message)
        {
            return SendWithPriority(bus, message, 100);
        }
    }

    #endregion
}
