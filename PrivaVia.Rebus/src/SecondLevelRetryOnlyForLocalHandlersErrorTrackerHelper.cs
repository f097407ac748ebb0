/*
 * Wraps Rebus's in-memory error tracker so that second-level retries run only for message types
 * listed in BusDriver.locallyHandledFailures, and so that a failure in a handler marked
 * NoRetryAttribute becomes final at once. RegisterError records the error with the inner tracker,
 * then inspects the handlers invoked for the current message; if they carry the attribute, the
 * message id is remembered. HasFailedTooManyTimes reports true for a remembered id until CleanUp
 * removes it, and otherwise defers to the inner tracker's count. Attribute lookups are cached per
 * handler and message type pair.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Rebus.Handlers;
using Rebus.Logging;
using Rebus.Messages;
using Rebus.Pipeline;
using Rebus.Pipeline.Receive;
using Rebus.Retry;
using Rebus.Retry.ErrorTracking;
using Rebus.Retry.Simple;
using Rebus.Threading;
using Rebus.Time;
using Rebus.Transport;

namespace PrivaVia.Rebus
{
	internal class SecondLevelRetryOnlyForLocalHandlersErrorTrackerHelper : IErrorTracker
	{
		/// <summary>
		/// Created in the constructor with the same settings; counting, exception storage and
		/// descriptions are delegated to it.
		/// </summary>
		private IErrorTracker realErrorTracker;
		/// <summary>
		/// Concurrent because the tracker is called from several worker threads; reflection results
		/// never change for a given pair, so they are cached for the process lifetime.
		/// </summary>
		private readonly ConcurrentDictionary<HandlerTypeMessageTypePair, bool> hasNoRetryAttributeCache = new ConcurrentDictionary<HandlerTypeMessageTypePair, bool>();
		/// <summary>
		/// Used as a set of message ids whose handler forbids retries; the stored value is ignored.
		/// </summary>
		private readonly ConcurrentDictionary<string, bool> failedHasNoRetryAttributeMessages = new ConcurrentDictionary<string, bool>();

		public SecondLevelRetryOnlyForLocalHandlersErrorTrackerHelper(RetryStrategySettings retryStrategySettings,
			IAsyncTaskFactory asyncTaskFactory, IRebusTime rebusTime,
			IExceptionLogger exceptionLogger, IExceptionInfoFactory exceptionInfoFactory)
		{
			realErrorTracker = new InMemErrorTracker(retryStrategySettings, asyncTaskFactory, rebusTime,
				exceptionLogger, exceptionInfoFactory);
		}

		public async Task CleanUp(string messageId)
		{
			await realErrorTracker.CleanUp(messageId);
			bool result;
			// Removing the mark lets a later delivery with the same id be counted normally again.
			failedHasNoRetryAttributeMessages.TryRemove(messageId, out result);
		}

		public Task<IReadOnlyList<ExceptionInfo>> GetExceptions(string messageId)
		{
			return realErrorTracker.GetExceptions(messageId);
		}

		public Task<string> GetFullErrorDescription(string messageId)
		{
			return realErrorTracker.GetFullErrorDescription(messageId);
		}

		public async Task<string> GetShortErrorDescription(string messageId)
		{
			// Reports only the count, for example "3 unhandled exceptions", and leaves the full
			// text to GetFullErrorDescription.
			return $"{(await realErrorTracker.GetExceptions(messageId)).Count} unhandled exceptions";
		}

		private async Task<bool> HasFailedTooManyTimesCore(string messageId)
		{
			bool hasNoRetry;
			// A remembered NoRetry failure is final after one attempt, whatever the inner count.
			if (failedHasNoRetryAttributeMessages.TryGetValue(messageId, out hasNoRetry))
				return true;

			return await realErrorTracker.HasFailedTooManyTimes(messageId);
		}

		public async Task<bool> HasFailedTooManyTimes(string messageId)
		{
			// Ids with this suffix are second-level attempts; all other ids use the normal check.
			if (!messageId.EndsWith("-2nd-level"))
				return await HasFailedTooManyTimesCore(messageId);

			var currentMessageContext = MessageContext.Current;
			var currentTransportMessage = currentMessageContext.TransportMessage;
			// Without a transport message or a type header the local-handler rule cannot be
			// applied, so the normal count decides.
			if (currentTransportMessage == null)
				return await HasFailedTooManyTimesCore(messageId);

			string messageTypeName;
			if (!currentTransportMessage.Headers.TryGetValue(Headers.Type, out messageTypeName))
				return await HasFailedTooManyTimesCore(messageId);

			var messageType = Type.GetType(messageTypeName);
			// A type not listed for local handling gets no second-level retries and is treated as
			// failed at once.
			if (!BusDriver.locallyHandledFailures.Contains(messageType))
				return true;

			return await HasFailedTooManyTimesCore(messageId);
		}

		public Task MarkAsFinal(string messageId)
		{
			return realErrorTracker.MarkAsFinal(messageId);
		}

		public async Task RegisterError(string messageId, Exception exception)
		{
			await realErrorTracker.RegisterError(messageId, exception);

			// Without handler invokers or a message body type there is nothing to check for the
			// attribute, and only the inner tracker's record remains.
			var handlerInvokers = MessageContext.Current.IncomingStepContext?.Load<HandlerInvokers>();
			if (handlerInvokers == null)
				return;

			var messageType = MessageContext.Current.Message?.Body?.GetType();
			if (messageType == null)
				return;

			bool? hasNoRetry = null;
			foreach (var handlerInvoker in handlerInvokers)
			{
				if (!(handlerInvoker.Handler is IHandleMessages))
					continue;

				bool currentNoRetry = HasNoRetryAttribute(handlerInvoker.Handler.GetType(), messageType);
				// All handlers for the message must agree; a mismatch throws after the error has
				// already been recorded with the inner tracker.
				if (hasNoRetry != null && hasNoRetry.Value != currentNoRetry)
				{
					throw new NotSupportedException("Multiple handlers with different HasNoRetryAttribute is not supported");
				}

				// The first matching handler sets the value the others are compared against.
				if (hasNoRetry == null)
					hasNoRetry = currentNoRetry;
			}

			if (hasNoRetry == null)
				return;

			// Only true marks the id; false leaves the normal retry count in charge.
			if (hasNoRetry.Value)
			{
				failedHasNoRetryAttributeMessages[messageId] = true;
			}
		}



		private bool HasNoRetryAttribute(Type handlerType, Type messageType)
		{
			// GetOrAdd may run the factory more than once under contention, which is harmless
			// because every run yields the same answer.
			var result = hasNoRetryAttributeCache.GetOrAdd(new HandlerTypeMessageTypePair(handlerType, messageType), htmt =>
			{
				// An attribute on the handler class applies to every message it handles.
				if (htmt.HandlerType.GetCustomAttribute<NoRetryAttribute>() != null)
					return true;

				// Matches IHandleMessages interfaces whose argument accepts the message, so a
				// handler of a base type or interface also counts for a derived message.
				foreach (var handleMessageImplementation in htmt.HandlerType.GetInterfaces()
					.Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IHandleMessages<>)
						&& t.GetGenericArguments()[0].IsAssignableFrom(htmt.MessageType)))
				{
					var handleMethod = handleMessageImplementation.GetMethod("Handle");

					// Each IHandleMessages interface the handler implements for this message type,
					// or for one of its base types or interfaces, is checked.
					var map = htmt.HandlerType.GetInterfaceMap(handleMessageImplementation);

					// The interface map finds the implementing method even when it is implemented
					// explicitly, so an attribute placed there is still found.
					MethodInfo targetMethod = null;
					for (int i = 0; i < map.InterfaceMethods.Length; i++)
					{
						if (map.InterfaceMethods[i].Equals(handleMethod))
						{
							targetMethod = map.TargetMethods[i];
							break;
						}
					}

					if (targetMethod != null && targetMethod.GetCustomAttribute<NoRetryAttribute>() != null)
						return true;
				}

				return false;
			});

			return result;
		}

		/// <summary>
		/// Cache key comparing both types by reference, so the same handler type has a separate
		/// entry for each message type.
		/// </summary>
		private struct HandlerTypeMessageTypePair
		{
			public Type HandlerType { get; private set; }
			public Type MessageType { get; private set; }

			public HandlerTypeMessageTypePair(Type handlerType, Type messageType)
				: this()
			{
				HandlerType = handlerType;
				MessageType = messageType;
			}

			public override bool Equals(object obj)
			{
				if (!(obj is HandlerTypeMessageTypePair))
					return false;

				var pair = (HandlerTypeMessageTypePair)obj;
				return pair.HandlerType == HandlerType && pair.MessageType == MessageType;
			}

			public override int GetHashCode()
			{
				// Combines as (23 * 37 + handlerHash) * 37 + messageHash, wrapping silently on
				// overflow in the default unchecked context.
				int hash = 23;
				hash = hash * 37 + HandlerType.GetHashCode();
				hash = hash * 37 + MessageType.GetHashCode();
				return hash;
			}
		}
	}
}
