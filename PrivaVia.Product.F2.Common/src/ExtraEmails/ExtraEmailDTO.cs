/*
 * Value object for one extra email entry, compared field by field. Equals, AreEqual and
 * GetHashCode agree with each other, so instances work as hash keys and as collection-view items
 * identified by Id.
 */
using System;

namespace PrivaVia.Product.F2.Common.ExtraEmails;

[Serializable]
public class ExtraEmailDTO : ICollectionViewItemIdentifier, IEquatable<ExtraEmailDTO>
{
    public int Id { get; set; }
    public string Email { get; set; }
    public string Name { get; set; }
    public string Account { get; set; }
    public string Server { get; set; }
    public bool Fetch { get; set; }
    public bool CanSendFrom { get; set; }
    public bool AlwaysUseMailbox { get; set; }
    public bool ReplyFromExtraEmail { get; set; }

    /// <summary>
    /// The parameterless constructor exists for serializers; the Obsolete mark warns other callers
    /// away from it.
    /// </summary>
    [Obsolete("For serialization only")]
    public ExtraEmailDTO()
    {
    }

    public ExtraEmailDTO(int id, string email, string name, string account, string server, bool fetch, bool canSendFrom, bool alwaysUseMailbox, bool replyFromExtraEmail)
    {
        Id = id;
        Email = email;
        Name = name;
        Account = account;
        Server = server;
        Fetch = fetch;
        CanSendFrom = canSendFrom;
        AlwaysUseMailbox = alwaysUseMailbox;
        ReplyFromExtraEmail = replyFromExtraEmail;
    }

    /// <summary>
    /// Copy constructor. All members are strings, bools or an int, so the copy shares nothing
    /// mutable with the source.
    /// </summary>
    public ExtraEmailDTO(ExtraEmailDTO other) :
        this(other.Id, other.Email, other.Name, other.Account, other.Server, other.Fetch, other.CanSendFrom, other.AlwaysUseMailbox, other.ReplyFromExtraEmail)
    {
    }

    /// <summary>
    /// An object of any other ICollectionViewItemIdentifier type, or null, compares as unequal.
    /// </summary>
    public bool AreEqual(ICollectionViewItemIdentifier obj)
    {
        return Equals(obj as ExtraEmailDTO);
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ExtraEmailDTO);
    }

    public bool Equals(ExtraEmailDTO other)
    {
        if (other == null)
            return false;

        // All nine members must match. Two entries with the same Id but a different Server are
        // unequal.
        return Id == other.Id
            && Email == other.Email
            && Name == other.Name
            && Account == other.Account
            && Server == other.Server
            && Fetch == other.Fetch
            && CanSendFrom == other.CanSendFrom
            && AlwaysUseMailbox == other.AlwaysUseMailbox
            && ReplyFromExtraEmail == other.ReplyFromExtraEmail;
    }

    public override int GetHashCode()
    {
        // Hashing by Id alone is consistent with Equals, since equal objects always share an Id.
        // Changing Id while an instance sits in a hash set makes lookups miss it.
        return Id;
    }
    public int GetIdentifier() => Id;
}
