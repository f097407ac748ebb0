using System.IO;

namespace PrivaVia.FileHandling
{
    /// <summary>
    /// Concatenates files together.
    /// Constructer with initial file which is the file you append to!
    /// </summary>
    public class FileConcat
    {
        private string _Filename;

        public FileConcat(string InitialFile)
        {
            _Filename = InitialFile;
        }

        public void AddFile(string Filename)
        {
            // Append mode creates the target file if it is missing. Each source line is written
            // with the writer's own line terminator.
            TextWriter tw = new StreamWriter(_Filename, true);
            TextReader tr = new StreamReader(Filename);

            while (tr.Peek() >= 0)
            {
                tw.WriteLine(tr.ReadLine());
            }

            tr.Close();
            tw.Close();
        }
    }
}
