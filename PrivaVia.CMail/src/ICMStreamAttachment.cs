/*
 * Contract for an attachment whose content can be read as a Stream.
 */
using System.IO;

namespace PrivaVia.CMail
{
    public interface ICMStreamAttachment : ICMAttachment
    {
        Stream GetStream();
    }
}
