/*
 * Indexes the top-level .docx files of a directory at construction, keyed by file name without
 * extension and compared case-insensitively. Each lookup reads the file's bytes fresh, so later
 * edits to a file are seen but files added later are not. Unknown names return null, and the
 * Before and After hooks do nothing.
 */
using System;
using System.IO;
using System.Collections.Generic;


namespace PrivaVia.OpenXml.Merge
{
    public class SimpleFileSystemPhraseContentProvider : IPhraseContentProvider
    {
        readonly Dictionary<string, FileInfo> phraseDefinitions = new Dictionary<string, FileInfo>(StringComparer.InvariantCultureIgnoreCase);

        public SimpleFileSystemPhraseContentProvider(string directory)
        {
            var thedocuments = Directory.GetFiles(directory, "*.docx");
            foreach(var docpath in thedocuments)
            {
                var phraseName = Path.GetFileNameWithoutExtension(docpath);
                phraseDefinitions[phraseName] = new FileInfo(docpath);
            }

        }

        public byte[] GetPhraseDefinitionContent(string phraseName)
        {
            if (phraseDefinitions.ContainsKey(phraseName))
            {
                return File.ReadAllBytes(phraseDefinitions[phraseName].FullName);
            }

            return null;
        }
        public void BeforeReplacingPhrases() {}
        public void AfterReplacingPhrases() { }
    }
}
