/*
 * When a case is created, seeds its extension data from an optional default-values XML file under
 * the application's Extensions folder. If the file is absent, the handler does nothing.
 */
using System.IO;
using PrivaVia.Cabinet.Server.Server.Case.DomainEvents;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Extensions.DomainEventHandlers
{
    public class CaseCreatedDomainEventHandler : IDomainEventHandler<CaseCreatedDomainEvent>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CaseCreatedDomainEventHandler));

        public void Handle(CaseCreatedDomainEvent e)
        {
            string filePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Extensions", "CaseExtensionData-DefaultValues.xml");
            if (File.Exists(filePath))
            {
                Logger.DebugFormat("Loading file '{0}' and creating case extension data.", filePath);
                string sxml = File.ReadAllText(filePath);
                var extensionDataHandler = new ExtensionDataHandler();
                // The file's whole text is stored unparsed as "CaseExtensionData" for the new
                // case's node, keyed by the case node type.
                extensionDataHandler.CreateOrUpdate((int)PrivaVia.Product.F2.Common.NodeTypes.EsdhCase, e.Case.NodeId, "CaseExtensionData", sxml);
            }
        }
    }
}
