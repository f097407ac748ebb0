/*
 * Runs a stored delayed action from its type and serialized arguments. ExecuteAction picks the
 * args class and the DossierLocationService call that belong to the action type.
 * GenericExecuteAction deserializes the XML into that class and runs the callback while
 * impersonating the user in UserDocId. Inside that callback each case impersonates the user again,
 * this time through the staff lookup, before calling the service.
 */
using System;
using System.IO;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Cabinet.Server.Server.F2.Services;
using PrivaVia.Database;
using PrivaVia.Log;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    public static class DelayedTimerActionTypeExtensions
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DelayedTimerActionTypeExtensions));

        public static void ExecuteAction(this DelayedTimerActionType action, string serializedArgs)
        {
            switch (action)
            {
                case DelayedTimerActionType.AddToPersonalInbox:
                    logger.Debug($"Executing delayed AddToPersonalInbox");
                    // The stored args must have been written as DelayedActionAddToInboxArgs,
                    // because the XML is read back with that type.
                    GenericExecuteAction<DelayedActionAddToInboxArgs>(serializedArgs, args => Session.Impersonate(
                        EmployeeHandler.GetUserInfo(UserHandler.GetStaffId(args.UserDocId)),
                        uinf => new DossierLocationService().AddDossierToInbox(args.NodeId, args.UserDocId, args.PushMessage, args.SkipCreationOfDomainEvents)));
                    break;
                case DelayedTimerActionType.InsertDossierLocation:
                    logger.Debug($"Executing delayed InsertDossierLocation");
                    GenericExecuteAction<DelayedActionInsertDossierLocationArgs>(serializedArgs, args => Session.Impersonate(
                        EmployeeHandler.GetUserInfo(UserHandler.GetStaffId(args.UserDocId)),
                        uinf => new DossierLocationService().InsertDossierLocation(args.Location, args.NodeId, args.UserDocId)));
                    break;
                default:
                    // Any other enum value ends in NotImplementedException, so a new action type
                    // needs its own case here.
                    throw new NotImplementedException($"The delayed timer action type: '{action}' has not been implemented.");
            }
        }

        internal static void GenericExecuteAction<T>(string serializedArgs, Action<T> action) where T : DelayedTimerActionArgs
        {
            using var textReader = new StringReader(serializedArgs);
            // Deserialization uses the shared serializer for T, the same one the service used to
            // write the row.
            var args = XmlSerializerSingleton<T>.Deserialize(textReader);

            logger.Debug($"Executing delayed action for user with docId: {args.UserDocId}");

            // "Impersonate" the user that "send" the action and then execute the action
            Session.Impersonate(
                args.GetExecutingUserInfo(),
                uinf => action.Invoke(args));
        }

    }
}
