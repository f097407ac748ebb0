/*
 * Models notes stored on a node (OldRequisition) that can be endorsements or requisitions, with a
 * seen state, deadline and receiver. Alongside it are a last-updated record and DTO and argument
 * types that link organizations to lists of enum type ids. OldRequisition maps to the
 * OldRequisition relation, and its user and unit names come from derived SQL lookups. Its type
 * lists and completability flags are ignored by the mapping and must be set by other code. Copying
 * goes through ReflectionHelper with a cached property list, and CurrentReadState works out a read
 * state from IsEndorsement, IsRequisition and SeenDate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PrivaVia;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using System.Reflection;

namespace PrivaVia.Product.F2.Common
{
  public class OldRequisitionLastUpdatedInfo
  {
    public long Id { get; set; }
    public DateTime LastUpdated { get; set; }
    public string LastUpdatedByUserName { get; set; }

    public OldRequisitionLastUpdatedInfo() { }

    public OldRequisitionLastUpdatedInfo(long id, DateTime lastUpdated, string lastUpdatedByUserName)
    {
      Id = id;
      LastUpdated = lastUpdated;
      LastUpdatedByUserName = lastUpdatedByUserName;
    }
  }

  [Serializable]
  [Relation("OldRequisition")]
  public class OldRequisition : ICloneable
  {
    /// <summary>
    /// The property list is read once per type and reused by the copy constructor and CopyAllFrom,
    /// so reflection over OldRequisition runs only at type initialization.
    /// </summary>
    private static PropertyInfo[] propertyInfo = typeof(OldRequisition).GetProperties();

    [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
    public long Id { get; set; }

    public long NodeId { get; set; }
    
    public bool IsEndorsement { get; set; }

    public enum NoteReadState
    {
      Read,
      Unread,
      ReadRequisition,
      UnreadRequisition
    }


    public DateTime CreatedDate { get; set; }

    public int CreatedBy { get; set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from [user] where userId=createdBy")]
    public string CreatedByUserName { get; set; }

    public int CreatedByUnit { get; set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from [organization] where organizationId=createdByUnit")]
    public string CreatedByUnitName { get; set; }

    public bool? IsRequisition { get; set; }

    public bool? IsCompleted { get; set; }

    public DateTime? DeadLine { get; set; }

    public DateTime? SeenDate { get; set; }

    public int? SeenBy { get; set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from [user] where userId=seenBy")]
    public string SeenByUserName { get; set; }

    public int? ReceiverId { get; set; }

    [Mapping(Field.Derived, Sql = "SELECT docTitle from [user] where userId=receiverId")]
    public string ReceiverUserName { get; set; }

    public string Description { get; set; }

    public int? ToBeSeenBy { get; set; }

    public bool Expires { get; set; }

    public DateTime LastUpdated { get; set; }

    [Mapping(ColumnName = "LastUpdatedBy")]
    public int LastUpdatedByUserId { get; set; }

    /// <summary>
    /// isnull turns a missing user into an empty string, so this name is empty rather than null
    /// when no user row matches.
    /// </summary>
    [Mapping(Field.Derived, Sql = "isnull((select docTitle from [user] where userId=LastUpdatedBy), '')")]
    public string LastUpdatedByUserName { get; set; }

    [Mapping(Field.Ignored)]

    public List<EnumTypeItem> OldRequisitionTypes { get; set; }

    [Mapping(Field.Ignored)]
    public string OldRequisitionTypesString { get; set; }

    [Mapping(Field.Ignored)]
    public bool IsCompletableByCurrentUser { get; set; }

    [Mapping(Field.Ignored)]
    public string IsCompletableByCurrentUserReason { get; set; }

    /// <summary>
    /// Starts with an empty type list so callers can add items without a null check.
    /// </summary>
    public OldRequisition()
    {
      OldRequisitionTypes = new List<EnumTypeItem>();
    }

    /// <summary>
    /// Copies property values from copyFrom using the cached property list. Unlike the default
    /// constructor, it creates no list of its own for OldRequisitionTypes.
    /// </summary>
    public OldRequisition(OldRequisition copyFrom)
    {
      ReflectionHelper.MapProperties(copyFrom, this, typeof(OldRequisition), propertyInfo);
    }

    public void CopyAllFrom(OldRequisition copyFrom)
    {
      ReflectionHelper.MapProperties(copyFrom, this, typeof(OldRequisition), propertyInfo);
    }

    /// <summary>
    /// Delegates to the copy constructor, so the clone gets this instance's property values.
    /// </summary>
    public object Clone()
    {
      return new OldRequisition(this);
    }

    [Mapping(Field.Ignored)]
    public NoteReadState CurrentReadState
    {
      get
      {
        // Notes that are not endorsements keep this default and always report Read.
        NoteReadState noteState = NoteReadState.Read;
        if (IsEndorsement)
        {
          // A null IsRequisition counts as false and takes the plain note branch. For example, an
          // endorsement with IsRequisition true and no SeenDate gives UnreadRequisition, and with
          // a SeenDate it gives ReadRequisition.
          if (IsRequisition.HasValue && IsRequisition.Value)
          {
            if (SeenDate.HasValue)
              noteState = NoteReadState.ReadRequisition;
            else
              noteState = NoteReadState.UnreadRequisition;
          }
          else
          {
            if (SeenDate.HasValue)
              noteState = NoteReadState.Read;
            else
              noteState = NoteReadState.Unread;
          }
        }

        return noteState;
      }
    }
  }

  public class CreateOrganizationEnumTypeRequirementArgs
  {
    public long OrganizationId { get; set; }
    /// <summary>
    /// No constructor sets this list, so it stays null until a caller assigns it.
    /// </summary>
    public List<long> EnumTypeIds { get; set; }
  }

  public class DeleteOrganizationEnumTypeRequirementArgs
  {
    public long OrganizationId { get; set; }
    public List<long> EnumTypeIds { get; set; }
  }

  public class OrganizationEnumTypeRequirementDTO
  {
    public long OrganizationId { get; set; }
    public List<long> EnumTypeIds { get; set; }

    /// <summary>
    /// Starts with an empty id list rather than null.
    /// </summary>
    public OrganizationEnumTypeRequirementDTO()
    {
      this.EnumTypeIds = new List<long>();
    }
  }

  public class SelectedOrganizationEnumTypeRequirementDTO
  {
    public List<OrganizationEnumTypeRequirementDTO> SelectedEnumTypes { get; set; }

    public SelectedOrganizationEnumTypeRequirementDTO()
    {
      // Starts with an empty list so a caller can add requirement DTOs directly.
      this.SelectedEnumTypes = new List<OrganizationEnumTypeRequirementDTO>();
    }
  }
}
