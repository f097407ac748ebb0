/*
 * Maps a row linking an organization to an enum type, with a database-generated key and a sync key
 * pulled from OrganizationDetails by a subquery.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server
{
    public class OrganizationEnumTypeRequirement
    {
        /// <summary>
        /// The key is assigned by the database on insert, so a new instance is created without
        /// setting it.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true, ColumnName = "Id")]
        public long Id { get; set; }

        public long OrganizationId { get; set; }

        public long EnumTypeId { get; set; }

        /// <summary>
        /// Read-only column filled by a subquery from OrganizationDetails and never written back.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select synchronizationKey from OrganizationDetails where OrganizationDetails.organizationId = OrganizationEnumTypeRequirement.OrganizationId")]
        public String OrganizationSyncKey { get; set; }
    }
}
