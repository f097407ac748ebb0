/*
 * Maps one TaskGuideAssignedDossier row, which links a task guide instance to a dossier node with
 * an assign role and an optional extension row. Each Derived property carries a correlated
 * subquery on NodeId as its SQL, taking top 1. These subqueries read the dossier's dates, title,
 * number, archived flag and last editor from EsdhDossierBase, F2Dossier and Doc.
 */
using PrivaVia.Database.Generic;
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement;

[Relation("TaskGuideAssignedDossier")]
public class AssignedDossierDTO : ICollectionViewItemIdentifier
{
    /// <summary>
    /// Id is the auto-incrementing primary key. It feeds GetIdentifier but not Equals.
    /// </summary>
    [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public long TaskGuideInstance_Id { get; set; }
    public string ItemKey { get; set; }
    public long NodeId { get; set; }
    public AssignAsEnum AssignedAs { get; set; }
    public Guid? ExtensionRowId { get; set; }

    [Mapping(Field.Derived, Sql = @"(select top 1 createdDate from EsdhDossierBase where EsdhDossierBase.nodeId = TaskGuideAssignedDossier.NodeId)")]
    public DateTime CreatedDate { get; set; }

    [Mapping(Field.Derived, Sql = @"(select top 1 lastUpdated from EsdhDossierBase where EsdhDossierBase.nodeId = TaskGuideAssignedDossier.NodeId)")]
    public DateTime LastUpdatedDate { get; set; }

    /// <summary>
    /// The last editor's name is the DocTitle of the Doc row whose id is the dossier's
    /// lastUpdatedBy.
    /// </summary>
    [Mapping(Field.Derived, Sql = @"(select top 1 Doc.DocTitle
              from EsdhDossierBase d
              join Doc on Doc.id = d.lastUpdatedBy
              where d.nodeId = TaskGuideAssignedDossier.NodeId)")]
    public string LastUpdatedByName { get; set; }

    [Mapping(Field.Derived, Sql = @"(select top 1 mailSendDate from EsdhDossierBase where EsdhDossierBase.nodeId = TaskGuideAssignedDossier.NodeId)")]
    public DateTime? SentDate { get; set; }

    [Mapping(Field.Derived, Sql = @"(select top 1 Archived from F2Dossier where F2Dossier.nodeId = TaskGuideAssignedDossier.NodeId)")]
    public bool IsJournalized { get; set; }

    [Mapping(Field.Derived, Sql = @"(select top 1 title from EsdhDossierBase where EsdhDossierBase.nodeId = TaskGuideAssignedDossier.NodeId)")]
    public string Title { get; set; }

    [Mapping(Field.Derived, Sql = @"(select top 1 documentNumber from F2Dossier where F2Dossier.nodeId = TaskGuideAssignedDossier.NodeId)")]
    public long DocumentNumber { get; set; }
    
    #region ICollectionViewItemIdentifier

    public bool AreEqual(ICollectionViewItemIdentifier obj) => Equals(obj);

    public int GetIdentifier() => Id.GetHashCode();

    #endregion
    
    #region Object

    /// <summary>
    /// Two entries are equal when they point at the same dossier node with the same
    /// LastUpdatedDate, whatever their Id. Hashing on NodeId alone gives equal entries the same
    /// hash.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (obj is AssignedDossierDTO other)
        {
            return NodeId == other.NodeId && LastUpdatedDate == other.LastUpdatedDate;
        }
        
        return false;
    }

    public override int GetHashCode()
    {
        return NodeId.GetHashCode();
    }

    #endregion
}
