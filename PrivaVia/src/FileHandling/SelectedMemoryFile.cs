/*
 * Adds an MD5 text to a memory file so collection views can match items by name and checksum.
 */
using PrivaVia.Utility;

namespace PrivaVia.FileHandling
{
    public class SelectedMemoryFile : MemoryFile, ICollectionViewItemIdentifier
    {
        public string ContentMD5Sum { get; set; }

        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            SelectedMemoryFile other = obj as SelectedMemoryFile;

            // Null or non-SelectedMemoryFile input yields false; names and sums compare with
            // ordinal, case-sensitive equality.
            return other != null &&
                   other.FileName == this.FileName &&
                   other.ContentMD5Sum == this.ContentMD5Sum;
        }

        public int GetIdentifier()
        {
            return HashCodeHelper.CalculateHash(FileName, ContentMD5Sum);
        }
    }
}
