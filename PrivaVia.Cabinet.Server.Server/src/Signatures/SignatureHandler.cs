/*
 * Wraps a generic data handler for Signature rows. Every read and delete is filtered by user id,
 * so a lookup never returns another user's signature. The type queries treat SignatureType as bit
 * flags, and the existence checks let callers test a title or type for clashes before they create
 * or update.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.Signatures;

namespace PrivaVia.Cabinet.Server.Server.Signatures;

public class SignatureHandler
{
    private GenericHandler<Signature> Handler { get; set; }

    public SignatureHandler()
    {
        Handler = new GenericHandler<Signature>();
    }

    /// <summary>
    /// Despite the parameter name, the string is matched against the title, and the first match or
    /// null is returned.
    /// </summary>
    public Signature GetSignature(long userId, string id)
    {
        return Handler.Read("UserId=@param1 and title=@param2", userId, id).FirstOrDefault();
    }

    public Signature GetSignature(long userId, long id)
    {
        return Handler.Read("UserId=@param1 and id=@param2", userId, id).FirstOrDefault();
    }
    public Signature GetSignature(long userId, SignatureTypes signatureType)
    {
        // Bitwise match: with type 6, rows of type 2 or 4 match, but a row of type 1 never does,
        // because that value is excluded.
        return Handler.Read("UserId=@param1 and ((SignatureType & @param2) != 0 and SignatureType != 1)", userId, signatureType).FirstOrDefault();
    }

    public void AddSignature(Signature signature)
    {
        Handler.Create(signature);
    }

    public IList<Signature> GetSignatures(long userId)
    {
        return Handler.Read("UserId=@param1", userId);
    }

    public void Delete(long userId, long id)
    {
        Handler.Delete("UserId=@param1 and id=@param2", userId, id);
    }

    public Signature CreateSignature(Signature s)
    {
        // The new key is read back with Get, so the returned object also carries derived fields
        // such as HasImages.
        var newKey = (long)Handler.Create(s);
        return Handler.Get(newKey, false);
    }

    public void UpdateSignature(Signature s)
    {
        Handler.Update(s);
    }

    public bool SignatereExist(string title, long userId)
    {
        return Handler.Read("Title=@param1 and userId=@param2", title, userId).Count() > 0;
    }

    /// <summary>
    /// Excludes the signature's own id, so renaming a signature to its current title is not
    /// reported as a clash.
    /// </summary>
    public bool SignatereExist(string title, long id, long userId)
    {
        return Handler.Read("Title=@param1 and Id != @param2 and userId=@param3", title, id, userId).Count() > 0;
    }

    public bool SignatereExist(long userId, SignatureTypes signatureType)
    {
        return Handler.Read("UserId = @param1 and ((SignatureType & @param2) != 0 and SignatureType != 1)", userId, (int)signatureType).Count() > 0;
    }

    /// <summary>
    /// Same bitmask rule as above, with excludeId left out, for checks made while updating an
    /// existing signature.
    /// </summary>
    public bool SignatereExist(long userId, SignatureTypes signatureType, long excludeId)
    {
        return Handler.Read("UserId = @param1 and ((SignatureType & @param2) != 0 and SignatureType != 1) and id!=@param3", userId, (int)signatureType, excludeId).Count() > 0;
    }
}
