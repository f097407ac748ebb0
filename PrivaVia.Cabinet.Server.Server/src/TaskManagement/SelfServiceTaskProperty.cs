/*
 * Maps a row of the TaskGuideSelfServiceTaskProperty table: a named expression and type attached
 * to one task guide item, with its record properties held in a child list. Callers attach the
 * owning item through RegisterExternals and then call RegisterForeignKeys, which copies that
 * item's Id into TaskGuideTaskItem_Id. Calling them in reverse order dereferences a null Parent.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement;

[Relation("TaskGuideSelfServiceTaskProperty", BaseTypeRelationColumn = nameof(TaskGuideTaskItem_Id))]
public class SelfServiceTaskProperty
{
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public long Id { get; protected set; }

    public long TaskGuideTaskItem_Id { get; protected set; }

    public string PropertyName { get; set; }

    public string Expr { get; set; }

    public string Type { get; set; }

    [Mapping(Field.ObjectRelation)]
    public TaskGuideItem Parent { get; protected set; }

    [Mapping(Field.ObjectRelation)]
    public List<SelfServiceTaskRecordProperty> RecordProperties { get; set; }

    public SelfServiceTaskProperty()
    {
    }

    public SelfServiceTaskProperty(string name, string expr, string type)
    {
        PropertyName = name;
        Expr = expr;
        Type = type;
    }

    public void RegisterExternals(TaskGuideItem parent)
    {
        Parent = parent;
    }

    public void RegisterForeignKeys()
    {
        TaskGuideTaskItem_Id = Parent.Id;
    }
} 
