/*
 * Reads and rewrites the searchable-element constituent rows that belong to one extension data
 * entry, keyed by the ExtensionData_id column, through a GenericHandler. The extension data id is
 * bound as @param1 rather than written into the filter text.
 */
using System.Collections.Generic;
using System.Data;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public class ExtensionDataSearchableElementConstituentHandler
    {
        private GenericHandler<ExtensionDataSearchableElementConstituent> Handler { get; set; }

        public ExtensionDataSearchableElementConstituentHandler()
        {
            Handler = new GenericHandler<ExtensionDataSearchableElementConstituent>();
        }

        public DataRowCollection GetFromExtensionDataId(long extensionDataId)
        {
            Dictionary<string, object> parameters = new();
            parameters["@param1"] = extensionDataId;
            return Handler.ReadDataRows("ExtensionData_id = @param1", parameters, -1, "Id");
        }

        /// <summary>
        /// Replacement is delete-then-insert: every existing row for the id is removed, then each
        /// constituent is stamped with the id and created. An empty list leaves no rows for that
        /// id.
        /// </summary>
        public void CreateOrReplaceExisting(long extensionDataId, List<ExtensionDataSearchableElementConstituent> constituents)
        {
            Dictionary<string, object> parameters = new();
            parameters["@param1"] = extensionDataId;
            Handler.Delete("ExtensionData_id = @param1", parameters);

            foreach (var constituent in constituents)
            {
                constituent.ExtensionData_id = extensionDataId;
                Handler.Create(constituent);
            }
        }
    }
}
