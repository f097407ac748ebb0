using System.IO;

namespace PrivaVia.Windows.FileHandling
{
    /// <summary>
    /// Cleans up after an application whose lock file names this type on its first line
    /// ("!!" followed by the type name).
    /// </summary>
    public interface ICleanupHandler
    {
        /// <summary>
        /// Reads the rest of the lock file; true lets the lock file and its folder be removed.
        /// </summary>
        bool CleanUp(StreamReader lockFile);
    }
}
