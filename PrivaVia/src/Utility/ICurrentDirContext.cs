/*
 * Maps a given path through the current directory context.
 */
namespace PrivaVia.Utility
{
   public interface ICurrentDirContext
   {
      string MapPath(string path);
   }
}
