/*
 * Entry point for saving and reading extension data on a node. SaveExtensionData checks the
 * current user's write access according to node type and only then passes the data to
 * ExtensionDataHandler.CreateOrUpdate. Reading goes straight to the handler's dictionary lookup.
 */
using System.Collections.Generic;
using PrivaVia.CaseManagement.Extensibility.Server;
using PrivaVia.Cabinet.Server.Server.Case;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Extensions;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using static PrivaVia.Product.F2.Common.NodeAccess;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public class ExtensionDataService
    {
        private ICurrentUserInformation CurrentUserInformation;
        private CaseService CaseService;
        private ExtensionDataHandler ExtensionDataHandler;

        public ExtensionDataService()
        {
            // The current user context is resolved once, when the service is built, and reused for
            // every dossier access check.
            CurrentUserInformation = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
            CaseService = new CaseService();
            ExtensionDataHandler = new ExtensionDataHandler();
        }

        /// <summary>
        /// Only cases and dossiers are accepted. Cases use the write flag from CaseService.Read,
        /// dossiers ask AccessHandler directly, and any other nodeType raises ValidationException.
        /// Each failure throws before anything is written.
        /// </summary>
        public ExtensionData SaveExtensionData(int nodeType, long nodeId, string processName, string data)
        {
            if (nodeType == (int)NodeTypes.EsdhCase)
            {
                if (!CaseService.Read(nodeId).UserHasWriteAccess)
                    throw new AccessDeniedException();
            }
            else if (nodeType == (int)NodeTypes.EsdhDossier)
            {
                if (!AccessHandler.AccessRightWrite(nodeId, CurrentUserInformation.CurrentUserInfo))
                    throw new AccessDeniedException();
            }
            else
            {
                throw new ValidationException($"{nameof(ExtensionData)} for NodeType {nodeType} is not supported");
            }

            return new ExtensionDataHandler().CreateOrUpdate(nodeType, nodeId, processName, data);
        }

        public Dictionary<string, object> GetExtensionDataDictionary(int nodeType, long nodeId, string processName)
        {
            return ExtensionDataHandler.GetStandardDictionaryEntry(nodeType, nodeId, processName);
        }
    }
}
