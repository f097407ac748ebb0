/*
 * Holds one PDF conversion queue entry as plain data: the document and node it belongs to, retry
 * data (attempt count, next attempt time, last error), priority, flags for existing automatic or
 * manual PDFs, deletion and forced re-transformation, the PDF bytes and a partial-state string. An
 * entry is built empty, from all fifteen values, or as a reflection-based copy of another entry.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.PdfGenerator.Server
{
    public class PdfQueueEntry
    {
        /// <summary>
        /// Leaves every property at its default: zero for numbers, false for flags, and null for
        /// the strings, NextAttempt and PdfContent.
        /// </summary>
        public PdfQueueEntry()
        {
        }

        /// <summary>
        /// The argument order differs from the property order (nodeId is third, priority ninth), so
        /// callers must match positions carefully.
        /// </summary>
        public PdfQueueEntry(long id, long docId, long nodeId, string docName, string fileextension, int numOfAttempts, DateTime? nextAttempt, string latestErrorMessage, int priority, bool autoPdfExist, bool manualPdfExist, byte[] pdfcontent, bool forceNewTransformation, bool documentDeleted, string partialState)
        {
            this.Id = id;
            this.DocId = docId;
            this.NodeId = nodeId;
            this.DocName = docName;
            // This goes through the property setter, so the stored extension is lowercased.
            this.FileExtension = fileextension;
            this.NumOfAttempts = numOfAttempts;
            this.NextAttempt = nextAttempt;
            this.LatestErrorMessage = latestErrorMessage;
            this.Priority = priority;
            this.AutoPdfExist = autoPdfExist;
            this.ManualPdfExist = manualPdfExist;
            // The array reference is stored as given, so later changes to the caller's array are
            // visible through PdfContent.
            this.PdfContent = pdfcontent;
            this.ForceNewTransformation = forceNewTransformation;
            this.DocumentDeleted = documentDeleted;
            this.PartialState = partialState;
        }

        public PdfQueueEntry(PdfQueueEntry pdfQueueEntry)
        {
            // copy all properties from pdfQueueEntry to this
            ReflectionHelper.MapPropertiesRecursive(pdfQueueEntry, this);
        }

        public long Id { get { return _id; } set { _id = value; } }
        private long _id;

        public long DocId { get { return _docId; } set { _docId = value; } }
        private long _docId;

        public string DocName { get { return _docName; } set { _docName = value; } }
        private string _docName;

        /// <summary>
        /// Non-empty values are lowercased on set, so "DOCX" becomes "docx"; null and the empty
        /// string are stored unchanged.
        /// </summary>
        public string FileExtension
        {
            get { return _fileExtension; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                    _fileExtension = value.ToLower();
                else
                    _fileExtension = value;
            }
        }
        private string _fileExtension;

        public int NumOfAttempts { get { return _numOfAttempts; } set { _numOfAttempts = value; } }
        private int _numOfAttempts;

        public DateTime? NextAttempt { get { return _nextAttempt; } set { _nextAttempt = value; } }
        private DateTime? _nextAttempt;

        public string LatestErrorMessage { get { return _latestErrorMessage; } set { _latestErrorMessage = value; } }
        private string _latestErrorMessage;

        public int Priority { get { return _priority; } set { _priority = value; } }
        private int _priority;

        public bool AutoPdfExist { get { return _autoPdfExist; } set { _autoPdfExist = value; } }
        private bool _autoPdfExist;

        public bool ManualPdfExist { get { return _manualPdfExist; } set { _manualPdfExist = value; } }
        private bool _manualPdfExist;

        public byte[] PdfContent { get { return _pdfContent; } set { _pdfContent = value; } }
        private byte[] _pdfContent;

        public bool DocumentDeleted { get; set; }

        public long NodeId { get; set; }

        public bool ForceNewTransformation { get; set; }

        public string PartialState { get; set; }
    }
}
