using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Mail;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.MailImportMessages;

/// <summary>
/// Carries what is needed to retry an import from a mailbox found empty.
/// </summary>
public class EmptyMailBoxEvent
{
    public EmptyMailBoxEvent()
    {
        // Folders starts as an empty list so readers can enumerate it without a null check; a
        // setter or deserializer can still assign null.
        Folders = new List<FolderImportSpec>();
    }

    /// <summary>
    /// Try again if no mails are found in the mailbox.
    /// </summary>
    public bool TryAgainIfNoMails { get; set; }

    /// <summary>
    /// The mailbox to import from.
    /// </summary>
    public string MailBox { get; set; }

    /// <summary>
    /// The mail information.
    /// </summary>
    public MailInfo MailInfo { get; set; }

    public List<FolderImportSpec> Folders { get; set; }

    public string MailTransferFolderId { get; set; }

    /// <summary>
    /// Null means no requeue time is set.
    /// </summary>
    public DateTime? PutBackInCueTime { get; set; }
}

public class FolderImportSpec
{
    /// <summary>
    /// The parameterless constructor lets serializers build the spec before setting its properties.
    /// </summary>
    public FolderImportSpec()
    {
    }

    public FolderImportSpec(string name, string folderId, bool isInbox, ImportAccessTypes accessType)
    {
        Name        = name;
        FolderId    = folderId;
        IsInbox     = isInbox;
        AccessType  = accessType;
    }

    public string Name { get; set; }

    public string FolderId { get; set; }

    public bool IsInbox { get; set; }

    public ImportAccessTypes AccessType { get; set; }
}
