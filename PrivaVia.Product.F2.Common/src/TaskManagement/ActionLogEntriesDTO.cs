/*
 * Carries one action-log row for display in three shapes: a plain entry, a group header whose
 * IsGroup is true, and a group member that also records its GroupId. Both subclasses pass every
 * argument to the base constructor, which localizes the message and the action title on the way
 * in, so the stored values are already display text. The XmlInclude registrations let
 * XmlSerializer write and read the subclasses wherever the base type is declared.
 */
using System;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement;

[XmlInclude(typeof(ActionLogGroupEntryDTO))]
[XmlInclude(typeof(ActionLogGroupItemEntryDTO))]
public class ActionLogEntryDTO : ICollectionViewItemIdentifier
{
    /// <summary>
    /// Sets nothing; XmlSerializer needs a parameterless constructor to rebuild instances.
    /// </summary>
    public ActionLogEntryDTO()
    {
        
    }

    public ActionLogEntryDTO(
        long id,
        TaskGuideLogType actionType,
        string taskKey,
        DateTime timeStamp,
        bool success,
        string message,
        string actionTitle,
        string userName,
        Guid? extensionRowId,
        int? position,
        bool showRowNumber,
        bool unseenAlert,
        string taskGuideKey,
        bool localize)
    {
        Id = id;
        ActionType = actionType;
        TaskKey = taskKey;
        TimeStamp = timeStamp;
        Success = success;
        // The message goes through TryDeserializeAndLocalize and the title through Localize with
        // taskGuideKey; both honour the localize flag, and taskGuideKey itself is not kept.
        Message = TaskGuideUtility.TryDeserializeAndLocalize(message, localize);
        ActionTitle = TaskGuideUtility.Localize(actionTitle, taskGuideKey, localize);
        UserName = userName;
        ExtensionRowId = extensionRowId;
        Position = position;
        ShowRowNumber = showRowNumber;
        UnseenAlert = unseenAlert;
    }

    public long Id { get; set; }
    public TaskGuideLogType ActionType { get; set; }
    public string TaskKey { get; set; }
    public DateTime TimeStamp { get; set; }
    public bool Success { get; set; }
    public string Message { get; set; }
    public string ActionTitle { get; set; }
    public string UserName { get; set; }
    public Guid? ExtensionRowId { get; set; }
    public int? Position { get; set; }
    public bool ShowRowNumber { get; set; }
    public bool UnseenAlert { get; set; }

    public virtual bool IsGroup => false;
    public virtual bool IsGroupItem => false;

    /// <summary>
    /// Neither this class nor its subclasses override Equals, so this compares references rather
    /// than Id.
    /// </summary>
    public bool AreEqual(ICollectionViewItemIdentifier obj)
    {
        return Equals(obj);
    }

    /// <summary>
    /// The identifier comes from Id alone, so entries with the same Id return the same value.
    /// </summary>
    public int GetIdentifier()
    {
        return Id.GetHashCode();
    }
}

public class ActionLogGroupEntryDTO : ActionLogEntryDTO
{
    public ActionLogGroupEntryDTO()
    {
        
    }

    public ActionLogGroupEntryDTO(
        long id,
        TaskGuideLogType actionType,
        string taskKey,
        DateTime timeStamp,
        bool success,
        string message,
        string actionTitle,
        string userName,
        Guid? extensionRowId,
        int? position,
        bool showRowNumber,
        bool unseenAlert,
        string taskGuideKey,
        bool localize)
        : base(id, actionType, taskKey, timeStamp, success, message, actionTitle, userName, extensionRowId, position, showRowNumber, unseenAlert, taskGuideKey, localize)
    {

    }

    public override bool IsGroup => true;
}

public class ActionLogGroupItemEntryDTO : ActionLogEntryDTO
{
    public ActionLogGroupItemEntryDTO()
    {
        
    }

    /// <summary>
    /// Here groupId comes before taskGuideKey, unlike the base parameter order. GroupId is stored
    /// after the base constructor has localized the text.
    /// </summary>
    public ActionLogGroupItemEntryDTO(
        long id,
        TaskGuideLogType actionType,
        string taskKey,
        DateTime timeStamp,
        bool success,
        string message,
        string actionTitle,
        string userName,
        Guid? extensionRowId,
        int? position,
        bool showRowNumber,
        bool unseenAlert,
        long groupId,
        string taskGuideKey,
        bool localize)
    : base(id, actionType, taskKey, timeStamp, success, message, actionTitle, userName, extensionRowId, position, showRowNumber, unseenAlert, taskGuideKey, localize)
    {
        GroupId = groupId;
    }

    public long GroupId { get; set; }

    public override bool IsGroupItem => true;
}
