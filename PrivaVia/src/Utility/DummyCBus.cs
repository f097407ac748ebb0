/*
 * Records the last message passed to each bus operation instead of delivering it, and returns an
 * already-completed task, so callers can inspect what was sent. The explicit ICBus members take
 * Dictionary headers and forward to the public IDictionary overloads. The internal setters and
 * PublishedMessages are also written by DummyCSyncBus, which wraps an instance of this class, so
 * both expose the same recorded state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrivaVia.Utility
{
	public class DummyCBus : ICBus
	{
		/// <summary>
		/// Returns every recorded value to its starting state. The delay resets to TimeSpan.Zero,
		/// and going through the getter guarantees the list exists before it is cleared.
		/// </summary>
		public virtual void Reset()
		{
			LastPublishMessage = null;
			LastSendMessage = null;
			LastReplyMessage = null;
			LastDeferMessage = null;
			LastDeferDelay = new TimeSpan();
			LastSendLocalMessage = null;
			PublishedMessages.Clear();
		}

		public Task Defer(TimeSpan delay, object message, IDictionary<string, string> optionalHeaders = null)
		{
			LastDeferDelay = delay;
			LastDeferMessage = message;
			return Task.FromResult(true);
		}

		public Task DeferLocal(TimeSpan delay, object message, IDictionary<string, string> optionalHeaders = null)
		{
			LastDeferDelay = delay;
			LastDeferMessage = message;
			return Task.FromResult(true);
		}

		/// <summary>
		/// Sets only LastPublishMessage. PublishedMessages is appended to by DummyCSyncBus.Publish,
		/// not here.
		/// </summary>
		public Task Publish(object eventMessage, IDictionary<string, string> optionalHeaders = null)
		{
			LastPublishMessage = eventMessage;
			return Task.FromResult(true);
		}

		public Task Reply(object replyMessage, IDictionary<string, string> optionalHeaders = null)
		{
			LastReplyMessage = replyMessage;
			return Task.FromResult(true);
		}

		public Task Send(object commandMessage, IDictionary<string, string> optionalHeaders = null)
		{
			LastSendMessage = commandMessage;
			return Task.FromResult(true);
		}

		public Task SendLocal(object commandMessage, IDictionary<string, string> optionalHeaders = null)
		{
			LastSendLocalMessage = commandMessage;
			return Task.FromResult(true);
		}

		public Task Subscribe(Type eventType)
		{
			return Task.FromResult(true);
		}

		public Task Subscribe<TEvent>()
		{
			return Task.FromResult(true);
		}

		public Task Unsubscribe(Type eventType)
		{
			return Task.FromResult(true);
		}

		public Task Unsubscribe<TEvent>()
		{
			return Task.FromResult(true);
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Explicit interface members forward to the public overloads, so both paths record
		/// identically.
		/// </summary>
		Task ICBus.Defer(TimeSpan delay, object message, Dictionary<string, string> optionalHeaders)
		{
			return Defer(delay, message, optionalHeaders);
		}

		Task ICBus.DeferLocal(TimeSpan delay, object message, Dictionary<string, string> optionalHeaders)
		{
			return DeferLocal(delay, message, optionalHeaders);
		}

		Task ICBus.Publish(object eventMessage, Dictionary<string, string> optionalHeaders)
		{
			return Publish(eventMessage, optionalHeaders);
		}

		Task ICBus.Reply(object replyMessage, Dictionary<string, string> optionalHeaders)
		{
			return Reply(replyMessage, optionalHeaders);
		}

		Task ICBus.Send(object commandMessage, Dictionary<string, string> optionalHeaders)
		{
			return Send(commandMessage, optionalHeaders);
		}

		Task ICBus.SendLocal(object commandMessage, Dictionary<string, string> optionalHeaders)
		{
			return SendLocal(commandMessage, optionalHeaders);
		}

		public TimeSpan LastDeferDelay
		{
			get;
			// Internal so DummyCSyncBus can write through to this instance.
			internal set;
		}

		public object LastDeferMessage
		{
			get;
			internal set;
		}

		public object LastPublishMessage
		{
			get;
			internal set;
		}

		/// <summary>
		/// Returns default(T) when no published message is of type T.
		/// </summary>
		public T LastPublishedMessageOfType<T>()
		{
			return PublishedMessages.OfType<T>().LastOrDefault();
		}

		List<object> _publishedMessages;

		/// <summary>
		/// Created on first read, so callers never see null unless a null is assigned through the
		/// setter.
		/// </summary>
		public List<object> PublishedMessages
		{
			get
			{
				if(_publishedMessages == null)
					_publishedMessages = new List<object>();
				return _publishedMessages;
			}
			internal set
			{
				_publishedMessages = value;
			}
		}

		public object LastReplyMessage
		{
			get;
			internal set;
		}

		public object LastSendMessage
		{
			get;
			internal set;
		}

		public object LastSendLocalMessage
		{
			get;
			internal set;
		}

		public List<object> LastPublishedMessages(int count)
		{
			// Keeps the last count messages in their original order. For [a,b,c,d] and count 2:
			// reversed d,c,b,a, take d,c, reverse back to c,d. A count above the size returns all,
			// and zero or less returns an empty list.
			return PublishedMessages.Reverse<object>().Take(count).Reverse().ToList();
		}

		public List<T> LastPublishedMessagesOfType<T>(int count)
		{
			// Filters before taking, so count refers to matching messages. For [x1,y1,x2,y2,x3]
			// and count 2 of X: reversed x3,x2,x1 after the filter, take x3,x2, result x2,x3.
			return PublishedMessages.Reverse<object>().OfType<T>().Take(count).Reverse().ToList();
		}
	}
}
