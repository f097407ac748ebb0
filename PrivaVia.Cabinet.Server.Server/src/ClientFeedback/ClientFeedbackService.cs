/*
 * Entry point for client feedback calls, resolving the current user context and delegating to
 * ClientFeedbackHandler. Error submissions require non-null arguments and feedback data, which the
 * condition checks enforce by throwing. Client info submissions with missing arguments or feedback
 * data are ignored without error.
 */
using PrivaVia.Cabinet.Server.Log.ClientErrorLog;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.ClientFeedback;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using log4net;
using PrivaVia.F2.Configuration;
using PrivaVia.Product.F2.Common;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.ClientFeedback
{
    public class ClientFeedbackService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ClientFeedbackService));
        private readonly ICurrentUserInformation CurrentUserInformation;
        private readonly ClientFeedbackHandler Handler;

        public ClientFeedbackService()
        {
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            Handler = new ClientFeedbackHandler();
        }

        public void SubmitClientError(SubmitClientErrorArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            Condition.Requires(args.FeedbackData, "args.FeedbackData").IsNotNull();
            // Logs the name from the server-side user context, not the staff id carried in the
            // feedback data.
            Logger.DebugFormat("Received error information from {0}", CurrentUserInformation.CurrentUserInfo.Username);
            Handler.SubmitClientError(args.FeedbackData, args.ZipContent, args.CurrentClientTime);
        }

        public void SubmitClientInfo(SubmitClientInfoArgs args)
        {
            // A null args object or null feedback data ends the call quietly, unlike
            // SubmitClientError.
            if (args?.FeedbackData == null) return;
            Handler.SubmitClientInfo(args.FeedbackData, args.ClientInfoJson);
        }
    }
}
