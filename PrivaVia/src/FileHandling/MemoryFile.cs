/*
 * Pairs a file name with its raw bytes, held in memory.
 */
namespace PrivaVia.FileHandling
{
    public class MemoryFile
    {
        public byte[] Content { get; set; }

        public string FileName { get; set; }
    }
}
