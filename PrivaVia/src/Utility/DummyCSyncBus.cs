/*
 * Synchronous bus that records messages by writing them into a DummyCBus rather than keeping state
 * of its own, so values recorded here can be read from either object. Publish is the operation
 * that also appends to the shared PublishedMessages list. Subscribe and Unsubscribe do nothing.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Utility
{
	public class DummyCSyncBus : ICSyncBus
	{
		private DummyCBus ParentBus
		{
			get;
			set;
		}

		public DummyCSyncBus(ICBus bus)
		{
			// The cast throws InvalidCastException for any other ICBus. A null bus is accepted
			// here and fails with NullReferenceException on first use.
			ParentBus = (DummyCBus)bus;
		}

		/// <summary>
		/// The headers are ignored by every operation here.
		/// </summary>
		public void Defer(TimeSpan delay, object message, IDictionary<string, string> optionalHeaders = null)
		{
			ParentBus.LastDeferDelay = delay;
			ParentBus.LastDeferMessage = message;
		}

		public void DeferLocal(TimeSpan delay, object message, IDictionary<string, string> optionalHeaders = null)
		{
			ParentBus.LastDeferDelay = delay;
			ParentBus.LastDeferMessage = message;
		}

		public void Publish(object message, IDictionary<string, string> optionalHeaders = null)
		{
			ParentBus.LastPublishMessage = message;
			// Appends to the parent's list, which feeds LastPublishedMessageOfType and
			// LastPublishedMessages on both buses.
			ParentBus.PublishedMessages.Add(message);
		}

		public void Reply(object message, IDictionary<string, string> optionalHeaders = null)
		{
			ParentBus.LastReplyMessage = message;
		}

		public void Send(object message, IDictionary<string, string> optionalHeaders = null)
		{
			ParentBus.LastSendMessage = message;
		}

		public void SendLocal(object message, IDictionary<string, string> optionalHeaders = null)
		{
			ParentBus.LastSendLocalMessage = message;
		}

		public void Subscribe(Type eventType)
		{
		}

		public void Subscribe<TEvent>()
		{
		}

		public void Unsubscribe(Type eventType)
		{
		}

		public void Unsubscribe<TEvent>()
		{
		}

		/// <summary>
		/// Explicit ICSyncBus members take Dictionary headers and forward to the public overloads.
		/// </summary>
		void ICSyncBus.Defer(TimeSpan delay, object message, Dictionary<string, string> optionalHeaders)
		{
			Defer(delay, message, optionalHeaders);
		}

		void ICSyncBus.Publish(object eventMessage, Dictionary<string, string> optionalHeaders)
		{
			Publish(eventMessage, optionalHeaders);
		}

		void ICSyncBus.Reply(object replyMessage, Dictionary<string, string> optionalHeaders)
		{
			Reply(replyMessage, optionalHeaders);
		}

		void ICSyncBus.Send(object commandMessage, Dictionary<string, string> optionalHeaders)
		{
			Send(commandMessage, optionalHeaders);
		}

		void ICSyncBus.SendLocal(object commandMessage, Dictionary<string, string> optionalHeaders)
		{
			SendLocal(commandMessage, optionalHeaders);
		}

		/// <summary>
		/// Read-only pass-throughs, so Reset on the parent bus is visible here as well.
		/// </summary>
		public TimeSpan LastDeferDelay
		{
			get { return ParentBus.LastDeferDelay; }
		}

		public object LastDeferMessage
		{
			get { return ParentBus.LastDeferMessage; }
		}

		public object LastPublishMessage
		{
			get { return ParentBus.LastPublishMessage; }
		}

		public T LastPublishedMessageOfType<T>()
		{
			return ParentBus.LastPublishedMessageOfType<T>();
		}

		public List<object> PublishedMessages
		{
			get { return ParentBus.PublishedMessages; }
		}

		public object LastReplyMessage
		{
			get { return ParentBus.LastReplyMessage; }
		}

		public object LastSendMessage
		{
			get { return ParentBus.LastSendMessage; }
		}

		public object LastSendLocalMessage
		{
			get { return ParentBus.LastSendLocalMessage; }
		}
	}
}
