/*
 * Wraps the Elastic APM agent so callers can open spans and transactions in a using block while
 * keeping the log4net logical-thread property "traceparent" in step with the active trace. The
 * ExecuteInAPM methods build a disposable context that starts the segment and writes its outgoing
 * traceparent into the log context. On Dispose it ends the segment and puts back the value it
 * replaced, so nested blocks must be disposed innermost first. Other static methods rename or
 * label the agent's current transaction, or build a transaction from a dictionary of
 * "newtraceparent" values.
 */
using System;
using System.Collections.Generic;
using Elastic.Apm;
using Elastic.Apm.Api;
using log4net;

namespace PrivaVia.APM
{
    public class APMGlobal
    {
		#region Member variables and corresponding static methods
		/// <summary>
		/// Must be assigned before ExecuteInAPMSpan or ExecuteInAPMTransaction is used, because the
		/// context constructor calls APMLogEnabled on it outside its try block.
		/// </summary>
		public static APMClient APMClient = null;
		#endregion

		private class ExecuteSpanContext : IDisposable
		{
            private bool _configured = false;
            private IExecutionSegment _spanOrTransaction = null;
            /// <summary>
            /// Holds the traceparent to restore on Dispose: the log context's earlier value for a
            /// span, or the incoming traceparent for a transaction.
            /// </summary>
            private string _oldTraceparent = null;

            public ExecuteSpanContext(string name, string typeExternal, bool span, (string, string)[] labels)
            {
                if( APMClient.APMLogEnabled() )
                {
                    try
                    {
                        // This is set before any creation step, so Dispose still restores
                        // _oldTraceparent even if creation throws or yields null.
                        _configured = true;
                        if( span )
                        {
                            // The value is read before createSpan so that the outer traceparent
                            // can be put back when this span ends.
                            _oldTraceparent = LogicalThreadContext.Properties["traceparent"] as string;
                            _spanOrTransaction = createSpan( name, typeExternal, labels );
                        }
                        else
                            _spanOrTransaction = createTransaction( name, typeExternal, labels );

                        // A null segment, from there being no current transaction or from a failed
                        // create, leaves the log context unchanged here.
                        if( _spanOrTransaction != null )
                            LogicalThreadContext.Properties["traceparent"] = _spanOrTransaction.OutgoingDistributedTracingData.SerializeToString();
                    }
                    catch( Exception ex )
                    {
                        APMClient.LogException( ex );
                    }
                }
            }

            /// <summary>
            /// Returns null when the agent has no current transaction, so a span is skipped rather
            /// than started on its own. Otherwise it starts a child of whatever
            /// APMClient.getCurrentExecution returns.
            /// </summary>
            private ISpan createSpan(string name, string type, params (string, string)[] labels)
            {
                if( Agent.Tracer.CurrentTransaction != null )
                {
                    try
                    {
                        var apmSpan = APMClient.getCurrentExecution().StartSpan( name, type, null, null );

                        //set custom labels
                        SetLabels( apmSpan, labels );

                        return apmSpan;
                    }
                    catch( Exception ex )
					{
						APMClient.LogException( ex );
                    }
                }

                return null;
            }

            /// <summary>
            /// On success this also fills _oldTraceparent from the created data, and the
            /// constructor relies on that instead of reading the log context.
            /// </summary>
            private IExecutionSegment createTransaction(string name, string type, params (string, string)[] labels)
            {
                try
				{
					APMClient.CreatedAPMTransactionData createdTransaction = APMGlobal.APMClient.CreateAPMTransaction( name, type );

					if( createdTransaction != null )
					{
                        SetLabels( createdTransaction.transaction, labels );
                        _oldTraceparent = createdTransaction.incomingTraceparent;
                        return createdTransaction.transaction;
                    }    
                }
                catch( Exception ex )
                {
                    APMClient.LogException( ex );
                }

                return null;
            }

			public void Dispose()
            {
				try
				{
					if( !_configured ) return;

                    if( _spanOrTransaction != null )
                        _spanOrTransaction.End();

                    // Restores the value saved at creation, so after a transaction the log context
                    // goes back to the incoming traceparent. After a span it goes back to the
                    // traceparent that was set when the span was opened.
                    LogicalThreadContext.Properties["traceparent"] = _oldTraceparent;
                }
				catch (Exception ex)
				{
					APMClient.LogException( ex );
				}
            }
		}

        /// <summary>
        /// A null segment is ignored, so a failed create never gets labels.
        /// </summary>
        private static void SetLabels(IExecutionSegment spanOrTransaction, params (string, string)[] labels)
        {
			if( spanOrTransaction != null )
			{
                foreach( var label in labels )
                {
                    spanOrTransaction.SetLabel( label.Item1, label.Item2 );
                }
            }
        }

        /// <summary>
        /// Does nothing when the agent has no current transaction. A null, empty or blank title
        /// keeps the existing name, while the labels are still applied.
        /// </summary>
        public static void UpdateCurrentTransaction(string taskTitle, params (string, string)[] labels)
        {
            if( !APMClientAppSettings.Enabled ) return;

			try
			{
				var transaction = Agent.Tracer.CurrentTransaction;
				if( transaction != null )
				{
                    if( !string.IsNullOrWhiteSpace( taskTitle ) ) transaction.Name = taskTitle;

					foreach( var label in labels )
					{
                        transaction.SetLabel( label.Item1, label.Item2 );
                    }
				}
            }
			catch( Exception ex )
            {
                APMClient.LogException( ex );
            }
		}

		private static string GetValueOrNull(string key, IDictionary<string, string> values)
        {
			if( values.TryGetValue( key, out var value ) ) return value;
			return null;
        }

		/// <summary>
		/// Returns null when APM is disabled, when the "newtraceparent" key is absent, or when any
		/// step throws.
		/// </summary>
		public static string StartNewTransaction(IDictionary<string, string> values)
        {
			if( !APMClientAppSettings.Enabled ) return null;

			try
			{
				if( values.TryGetValue( "newtraceparent", out var traceparent ) )
				{
                    var traceParentType = GetValueOrNull( "newtraceparent-type", values ) ?? "other";
					// The "newtraceparent" value is passed as the name and stays the name unless
					// "newtraceparent-name" is given. The type falls back to "other".
					var transaction = Agent.Tracer.StartTransaction( traceparent, traceParentType );

					var traceParentName = GetValueOrNull( "newtraceparent-name", values );
					if( traceParentName != null )
						transaction.Name = traceParentName;

					transaction.SetLabel( "IpAddress", GetValueOrNull( "newtraceparent-ip", values ) );
					transaction.SetLabel( "UserAgent", GetValueOrNull( "newtraceparent-useragent", values ) );
					transaction.SetLabel( "Key", GetValueOrNull( "newtraceparent-key", values ) );
					// The transaction is ended straight away, so it carries only its name, type
					// and three labels, any of which may be null.
					transaction.End();

					var oldTransactionOutgoingTraceparent = transaction.OutgoingDistributedTracingData.SerializeToString();
					LogicalThreadContext.Properties["traceparent"] = oldTransactionOutgoingTraceparent;

					// The returned string is the same one just stored in the log context.
					return transaction.OutgoingDistributedTracingData.SerializeToString();
				}
            }
			catch( Exception ex )
            {
                APMClient.LogException( ex );
            }

			return null;
		}

		public static IDisposable ExecuteInAPMSpan(string name, string typeExternal, params (string key, string value)[] labels)
		{
			return new ExecuteSpanContext( name, typeExternal, true, labels );
		}

		/// <summary>
		/// A span named after the calling member, with no type and no labels.
		/// </summary>
		public static IDisposable ExecuteInAPMSpan([System.Runtime.CompilerServices.CallerMemberName] string name = null)
		{
			// With two string arguments this call binds to the params overload with an empty label
			// array.
			return ExecuteInAPMSpan( name, null );
		}

		public static IDisposable ExecuteInAPMTransaction(string name, string typeExternal = null)
		{
			// An empty array is passed rather than null, so SetLabels can enumerate it without a
			// check.
			return new ExecuteSpanContext( name, typeExternal, false, Array.Empty<(string key, string value)>() );
		}
	}
}
