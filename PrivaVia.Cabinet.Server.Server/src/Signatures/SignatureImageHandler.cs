/*
 * Reads, inserts and deletes the image rows that belong to one signature, found by its
 * Signature_Id. Each image is given an MD5 hash of its bytes before it is inserted.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Signatures;

public class SignatureImageHandler
{
    private GenericHandler<SignaturImage> Handler { get; set; }

    public SignatureImageHandler()
    {
        Handler = new GenericHandler<SignaturImage>();
    }

    public List<SignaturImage> GetImages(long parentSignatureId)
    {
        return Handler.Read("Signature_Id=@param1", parentSignatureId);
    }

    public void AddImages(List<SignaturImage> images)
    {
        foreach (var image in images)
        {
            // The hash is set on the object before Create, so it is stored together with the row.
            image.MD5 = MD5.CalculateByteArrayHash(image.Content);

            Handler.Create(image);
        }
    }

    public void DeleteImages(long parentId)
    {
        // Removes all images of the parent signature in one statement.
        Handler.Delete("Signature_Id=@param1", parentId);
    }
}
