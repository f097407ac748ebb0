/*
 * Maps rows of the CShareDocumentXml table, each linking one shared document node and its dossier
 * to a share through CShareId. Create inserts a row and returns its auto-incremented key as a
 * long; Get returns every row for one share id.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.DocumentSharing;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.CShare
{
    [Relation("CShareDocumentXml")]
    public class CShareDocument
    {
        [Mapping(Field = Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public long CShareId { get; set; }

        public string DossierTitle { get; set; }
        public long DossierNodeId { get; set; }

        public long DocumentNodeId { get; set; }
        public int F2DocumentType { get; set; }

        /// <summary>
        /// Derived from the two stored dossier fields and marked ignored, so the mapper does not
        /// treat it as a column.
        /// </summary>
        [Mapping(Field = Field.Ignored)]
        public (long DosserNodeId, string DossierTitle) Dossier { get => (DossierNodeId, DossierTitle); }
    }

    internal sealed class CShareDocumentHandler
    {
        private GenericHandler<CShareDocument> Handler { get; } = new GenericHandler<CShareDocument>();

        public long Create(CShareDocument document) => (long)Handler.Create(document);

        public List<CShareDocument> Get(long cShareId) => this.Handler.Read("cShareId = @param1", cShareId);
    }
}
