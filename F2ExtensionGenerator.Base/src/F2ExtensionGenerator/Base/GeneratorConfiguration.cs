/*
 * Maps a base directory onto a fixed tree of Libraries, Source and Binaries folders and holds
 * settings for a generator run. Each directory property joins its parent's path with a fixed name
 * and creates the folder on every read. Reading a nested property such as CommonSourceDirectory
 * therefore also creates Source. BaseDirectory must be set before any directory property or file
 * search is used, because Path.Combine and EnumerateFiles throw on null.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace F2ExtensionGenerator.Base
{

    public class GeneratorConfiguration
    {
        public string BaseDirectory { get; set; }

        public IEnumerable<string> GetBaseDirectoryFiles()
        {
            // Searches BaseDirectory and all its subfolders for files ending in .config. The
            // result is lazy, so paths are found as the caller iterates.
            IEnumerable<string> files = Directory.EnumerateFiles(BaseDirectory, "*.config", SearchOption.AllDirectories);
            return files;
        }


        // directories to the fixed portion of the directory structure (this is the contract expected of the tool).
        // ( .. Does automatic creation, if the specified directory does not exist ... )
        public string LibrariesDirectory      { get { return EnsureDirectoryExists(System.IO.Path.Combine(BaseDirectory, "Libraries")); } }
        public string SourceDirectory         { get { return EnsureDirectoryExists(System.IO.Path.Combine(BaseDirectory, "Source"));    } }

          public string CommonSourceDirectory   { get { return EnsureDirectoryExists(System.IO.Path.Combine(SourceDirectory, "Common"));    } }
          public string WebSourceDirectory      { get { return EnsureDirectoryExists(System.IO.Path.Combine(SourceDirectory, "Web"));       } }
          public string F2ClientSourceDirectory { get { return EnsureDirectoryExists(System.IO.Path.Combine(SourceDirectory, "F2Client")); } }
            /// <summary>
            /// This resolves under Binaries/F2Client, not under Source, so reading it creates the
            /// Binaries chain of folders.
            /// </summary>
            public string F2ClientLayoutDirectory { get { return EnsureDirectoryExists(System.IO.Path.Combine(F2ClientBinaryDirectory, "Layouts")); } }
            public string F2ClientViewModelsDirectory { get { return EnsureDirectoryExists(System.IO.Path.Combine(F2ClientSourceDirectory, "ViewModels")); } }


        public string BinariesDirectory           { get { return EnsureDirectoryExists(System.IO.Path.Combine(BaseDirectory, "Binaries"));             } }
          public string CommonBinaryDirectory       { get { return EnsureDirectoryExists(System.IO.Path.Combine(BinariesDirectory, "Common"));           } }
          public string WebBinaryDirectory          { get { return EnsureDirectoryExists(System.IO.Path.Combine(BinariesDirectory, "Web"));              } }
          public string SubmissionServiceBinaryDirectory { get { return EnsureDirectoryExists(System.IO.Path.Combine(BinariesDirectory, "SubmissionService")); } }
          public string F2ClientBinaryDirectory     { get { return EnsureDirectoryExists(System.IO.Path.Combine(BinariesDirectory, "F2Client"));         } }


        // specified sources.
        public String XsdFilepath { get; set; }




        protected string EnsureDirectoryExists(string directory)
        {
            // CreateDirectory also builds any missing parent folders. Returning the same path lets
            // each getter stay a single expression.
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
            return directory;
        }




        public DateTime LatestCfgTime       { get; set; }


        public bool CollectAllErrors        { get; set; }


    }
}
