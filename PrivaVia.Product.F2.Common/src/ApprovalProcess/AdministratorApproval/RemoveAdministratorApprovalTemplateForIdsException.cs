using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;

/// <summary>
/// Exception to ask user if they wish to continue with deletion (which will delete other administrator approvales on higher levels)
/// </summary>
[System.Serializable]
public class RemoveAdministratorApprovalTemplateForIdsException : UserConfirmationException
{
    /// <summary>
    /// The stored key strings differ from the property names, so go through the properties rather
    /// than raw Data keys.
    /// </summary>
    private const String SelectedIdsKey = "Ids";
    private const String AffectedIdsKey = "IdToBeConfirmed";

    /// <summary>
    /// List of selected Ids
    /// </summary>
    public List<int> Ids
    {
        // A missing or null entry yields a new empty list on every read, so items added to that
        // list are not kept; assign the property instead.
        get { return this.Data[SelectedIdsKey] as List<int> ?? new List<int>(); }
        set { this.Data[SelectedIdsKey] = value; }
    }

    /// <summary>
    /// List of additional Ids that will be changed if the code is confirmed
    /// </summary>
    public List<int> AffectedIds
    {
        get { return this.Data[AffectedIdsKey] as List<int> ?? new List<int>(); }
        set { this.Data[AffectedIdsKey] = value; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    public RemoveAdministratorApprovalTemplateForIdsException()
    {
    }

    /// <summary>
    /// Constructor for deserialization
    /// </summary>
    /// <param name="info"></param>
    /// <param name="context"></param>
    public RemoveAdministratorApprovalTemplateForIdsException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="askUserMessage"></param>
    /// <param name="askUserCaption"></param>
    /// <param name="ids">List of selected Ids</param>
    /// <param name="affectedIds">List of additional Ids that will be changed if the code is confirmed</param>
    public RemoveAdministratorApprovalTemplateForIdsException(string askUserMessage, string askUserCaption, List<int> ids, List<int> affectedIds)
        : base(askUserMessage, askUserCaption)
    {
        // Null arguments are stored as null and read back as empty lists.
        Ids = ids;
        AffectedIds = affectedIds;
    }
}
