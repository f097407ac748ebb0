/*
 * When a dossier is created, seeds its extension data from an optional default-values XML file
 * under the application's Extensions folder. If the file is absent, the handler does nothing.
 */
using System.IO;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Extensions.DomainEventHandlers
{
    public class DossierCreatedDomainEventHandler : IDomainEventHandler<DossierCreatedDomainEvent>
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DossierCreatedDomainEventHandler));

        public void Handle(DossierCreatedDomainEvent e)
        {
            string filePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Extensions", "DossierExtensionData-DefaultValues.xml");
            if (File.Exists(filePath))
            {
                Logger.DebugFormat("Loading file '{0}' and creating dossier extension data.", filePath);
                string sxml = File.ReadAllText(filePath);
                var extensionDataHandler = new ExtensionDataHandler();
                // The file's whole text is stored unparsed as "DossierExtensionData" for the new
                // dossier's node, keyed by the dossier node type.
                extensionDataHandler.CreateOrUpdate((int)PrivaVia.Product.F2.Common.NodeTypes.EsdhDossier, e.Dossier.NodeId, "DossierExtensionData", sxml);
            }
        }
    }
}
