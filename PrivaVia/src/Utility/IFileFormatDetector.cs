/*
 * Tests whether a stream's content is in the implementer's format.
 */
using System.IO;

namespace PrivaVia.Utility
{
   public interface IFileFormatDetector
   {
      bool IsFormat(Stream stream);
   }
}
