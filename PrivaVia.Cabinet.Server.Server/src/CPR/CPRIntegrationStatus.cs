/*
 * Maps rows of the CPRIntegrationStatus table, keyed by an auto-incremented Id, holding a
 * password, its status and when it last changed.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using System;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
    [Relation("CPRIntegrationStatus")]
    class CPRIntegrationStatus
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        public PasswordStatusType PasswordStatus { get; set; }
        public string Password { get; set; }
        public DateTime PasswordChanged { get; set; }
    }
}
