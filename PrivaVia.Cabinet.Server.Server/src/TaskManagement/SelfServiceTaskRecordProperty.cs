/*
 * Maps a row of TaskGuideSelfServiceTaskRecordProperty: a name, expression and type that belongs
 * to one SelfServiceTaskProperty through ParentProperty_Id. That key has a public setter because
 * SelfServiceTaskPropertyHandler.Save assigns the parent's generated Id just before it inserts
 * each record.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideSelfServiceTaskRecordProperty", BaseTypeRelationColumn = nameof(ParentProperty_Id))]
    public class SelfServiceTaskRecordProperty
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long ParentProperty_Id { get; set; }

        public string PropertyName { get; set; }

        public string Expr { get; set; }

        public string Type { get; set; }

        public SelfServiceTaskRecordProperty()
        {
        }
        public SelfServiceTaskRecordProperty(string name, string expr, string type)
        {
            PropertyName = name;
            Expr = expr;
            Type = type;
        }
    }
} 
