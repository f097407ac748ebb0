using System;

namespace OutputManager.Messages
{
    /// <summary>
    /// Command for sending to remote print and let another service do the Pdf generation
    /// 
    /// Context = Strålfors
    /// DossierNodeId = A sessionId in a saga or the Dossier Id
    /// </summary>
    public class SendToRemotePrintArgs
    {
        /// <summary>
        /// Used to check Document Availability of Pdf for speed up
        /// First consumer to send <see cref="SendToRemotePrintReply"/> (each request get its own requestId recognized by recallToken,see below) is presumed to be the one, because any other consumer will know it will take longer
        /// </summary>
        public long DossierNodeId { get; set; }
        public string DispatchId { get; set; }
        /// <summary>
        /// When sending documents related to a special compagny
        /// </summary>
        public ContextType Context { get; set; }
        public PostalType PostalType { get; set; }
        /// <summary>
        /// Which channel to choose to send a Pdf to remote print (digital, paper letter posting or automatic selection)
        /// </summary>
        public ChannelSelectionType Channel { get; set; }
        /// <summary>
        /// This setting will add a delay to the issuing of a letter.
        /// Use when bundling documents.
        /// 
        /// IMPORTANT: In combination with automatic channel selection, this has the potential to trigger medias that could normally be skipped.
        /// </summary>
        public DateTime? DelayUntil { get; set; }
        /// <summary>
        /// "Correlation-ish" token for next step Consumers to reply back with
        /// </summary>
        public Guid RecallToken { get; set; }

        /// <summary>
        /// Public parameterless constructor lets serializers build the message; it skips the null
        /// check on DispatchId, so DispatchId can be null only here.
        /// </summary>
        [Obsolete("For serialization only!")]
        public SendToRemotePrintArgs() { }

        public SendToRemotePrintArgs(long dossierNodeId, string dispatchId, ContextType context, PostalType postalType, ChannelSelectionType channel, Guid recallToken)
        {
            this.DossierNodeId = dossierNodeId;
            // DispatchId is the only argument rejected on null; a null value throws
            // ArgumentNullException before any later field is set.
            this.DispatchId = dispatchId ?? throw new ArgumentNullException(nameof(dispatchId));
            this.Context = context;
            this.PostalType = postalType;
            this.Channel = channel;
            this.RecallToken = recallToken;
        }

        /// <summary>
        /// Private so callers pass a relative delay; the stored DelayUntil is always an absolute
        /// time worked out from it.
        /// </summary>
        private SendToRemotePrintArgs(long dossierNodeId, string dispatchId, ContextType context, PostalType postalType, ChannelSelectionType channel, DateTime delayUntil, Guid recallToken)
            : this(dossierNodeId, dispatchId, context, postalType, channel, recallToken)
        {
            this.DelayUntil = delayUntil;
        }

        /// <summary>
        /// DelayUntil uses local time, DateTime.Now plus delay: a two-hour delay created at 09:00
        /// becomes 11:00 local. A negative delay gives a time already past.
        /// </summary>
        public SendToRemotePrintArgs(long dossierNodeId, string dispatchId, ContextType context, PostalType postalType, ChannelSelectionType channel, TimeSpan delay, Guid recallToken)
            : this(dossierNodeId, dispatchId, context, postalType, channel, DateTime.Now + delay, recallToken)
        { }

        /// <summary>
        /// Channel is not included in this text.
        /// </summary>
        public override string ToString()
            => $"SendToRemotePrintArgs: DossierNodeId - {DossierNodeId}, DispatchId - {DispatchId}, Context - {Context}, PostalType - {PostalType}, DelayUntil - {DelayUntil}, RecallToken - {RecallToken}";
    }

    /// <summary>
    /// Reply to a SendToRemotePrintArgs; the first reply received for a RecallToken is taken as the
    /// answer.
    /// </summary>
    public class SendToRemotePrintReply
    {
        public long DossierNodeId { get; set; }
        public string DispatchId { get; set; }
        public string Message { get; set; }
        public bool Success { get; set; }
        public ContextType Context { get; set; }
        public bool WasSentWithDelay { get; set; }
        /// <summary>
        /// Null when nothing was sent.
        /// </summary>
        public DateTime? MessageSentTime { get; set; }
    }
}
