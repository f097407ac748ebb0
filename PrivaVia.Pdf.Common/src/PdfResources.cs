using System;
using System.Collections.Generic;

namespace PrivaVia.Pdf.Common
{
    public enum PdfTempResourceLocation
    {
        User,
        Document,
        TempFile
    }

    // Descriptor for a temporary resource after preconversion.
    [Serializable]
    public class PdfTempResource
    {
        public PdfTempResource()
        {
        }

        // The file name of the preconversion resource in the tmp dir.
        public string ResourceName { get; set; }

        // Where this resource should be stored after conversion.
        public PdfTempResourceLocation StorageLocation { get; set; }

        // The target file name of the preconversion resource.
        public string TargetFileName { get; set; }

        // The node Id of the associated document
        // if available and StorageLocation is 'Document'
        public long? TargetDocumentNodeId { get; set; }

        // The document version of the associated document
        // if available and StorageLocation is 'Document'
        public short? TargetDocumentVersion { get; set; }
    }

    // Describes the result of a preconversion.
    [Serializable]
    public class PdfPreConversionResult
    {
        /// <summary>
        /// The params form copies the array into a new list.
        /// </summary>
        public PdfPreConversionResult(string newInputFile, params PdfTempResource[] tempResources)
            : this(newInputFile, (IEnumerable<PdfTempResource>) tempResources)
        {
        }

        /// <summary>
        /// Json.NET uses this constructor. tempResources must not be null, because the List
        /// constructor throws on null.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public PdfPreConversionResult(string newInputFile, IEnumerable<PdfTempResource> tempResources)
        {
            NewInputFile = newInputFile;
            TempResources = new List<PdfTempResource>(tempResources);
        }

        public string NewInputFile { get; set; }
        public List<PdfTempResource> TempResources { get; set; }
    }
}
