/*
 * Groups five optional field references that make up an address and forwards both reference
 * queries to each of them.
 */
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class PartyBaseAddressDefinition
    {
        public FieldRefDefinition Address1 { get; set; }
        public FieldRefDefinition Address2 { get; set; }
        public FieldRefDefinition PostalCode { get; set; }
        public FieldRefDefinition City { get; set; }
        public FieldRefDefinition CountryCode { get; set; }

        /// <summary>
        /// Null parts are skipped; each of the others adds its references to the shared fields set,
        /// resolved against the same data source.
        /// </summary>
        public void GetReferencedFields(ITaskGuideEnvironment env, DataSourceDefinition dataSource, HashSet<FieldReference> fields)
        {
            Address1?.GetReferencedFields(env, dataSource, fields);
            Address2?.GetReferencedFields(env, dataSource, fields);
            PostalCode?.GetReferencedFields(env, dataSource, fields);
            City?.GetReferencedFields(env, dataSource, fields);
            CountryCode?.GetReferencedFields(env, dataSource, fields);
        }

        /// <summary>
        /// Starts from Address1's sequence and chains each later part's result onto it with
        /// ConcatDefaultEmpty, in the order Address2, PostalCode, City, CountryCode.
        /// </summary>
        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            return Address1?.GetDisplayVarReferences(args).ConcatDefaultEmpty(Address2?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(PostalCode?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(City?.GetDisplayVarReferences(args))
                .ConcatDefaultEmpty(CountryCode?.GetDisplayVarReferences(args));
        }
    }
}
