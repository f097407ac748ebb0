using PrivaVia.F2.Messages;

using System;
using System.Collections.Generic;

namespace PrivaVia.F2.Artifacts.RebusMessages
{
    /// <summary>
    /// Message used for communication of the result of the Create Artifact Report
    /// </summary>
    public class CreateArtifactReportMessage : ArtifactSharedMessageInfo
    {
        /// <summary>
        /// Id of the info log 
        /// </summary>
        public long? ArtifactUploadInfoId { get; set; }

        /// <summary>
        /// Send results
        /// </summary>
        public List<SendArtifactResult> SendResults { get; set; }

        /// <summary>
        /// Exception occured
        /// </summary>
        public Exception ExceptionOccured { get; set; }

        /// <summary>
        /// Upload time
        /// </summary>
        public DateTime UploadTime { get; set; }

        /// <summary>
        /// Uploaded file names
        /// </summary>
        public List<string> UploadedFileNames { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        public CreateArtifactReportMessage() { }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="message"></param>
        /// <param name="sendResults"></param>
        /// <param name="artifactUploadInfoId"></param>
        /// <param name="exceptionOccured"></param>
        /// <param name="uploadTime"></param>
        /// <param name="uploadedFileNames"></param>
        public CreateArtifactReportMessage(ArtifactSharedMessageInfo message, List<SendArtifactResult> sendResults,
                                           long? artifactUploadInfoId, Exception exceptionOccured, 
                                           DateTime uploadTime, List<string> uploadedFileNames)
            :base(message)
        {
            // The shared context has already been copied by the base constructor before these
            // report fields are set. The lists and the exception are stored as the caller passed
            // them, without copying, so later changes to those lists show up in this message. Null
            // is accepted for every argument here. A null ArtifactUploadInfoId and a null
            // ExceptionOccured are both allowed by their types.
            ArtifactUploadInfoId = artifactUploadInfoId;
            SendResults = sendResults;
            ExceptionOccured = exceptionOccured;
            // UploadTime is stored with whatever DateTimeKind the caller used. No conversion is
            // done here.
            UploadTime = uploadTime;
            UploadedFileNames = uploadedFileNames;
        }
    }
}
