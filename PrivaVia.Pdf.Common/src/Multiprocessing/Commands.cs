/*
 * Defines the objects exchanged as messages. PdfConversionTask describes one conversion job and is
 * identified only by its TaskId. TaskCompletedInfo carries a result or an error back for that
 * TaskId. The other classes are commands, requests, replies and notifications whose type alone, or
 * a few properties, make up the message; being in a PrivaVia namespace, they pass CommHelper's
 * type allowlist.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PrivaVia.Pdf.Common.Configuration;

namespace PrivaVia.Pdf.Common.Multiprocessing {

    /// <summary>
    /// Only members marked DataMember belong to the contract. Application has no mark, so
    /// contract-based serializers leave it out, and a copy rebuilt by them has Application null.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PdfConversionTask {

        [DataMember]
        public Guid TaskId { get; private set; }

        [DataMember]
        public string FilePath { get; private set; }

        [DataMember]
        public string DestFilePath { get; private set; }

        [DataMember]
        public long? DocumentId { get; private set; }

        [DataMember]
        public bool MayRemoveInputFile { get; private set; }

        [DataMember]
        public string TempPath { get; private set; }

        [DataMember]
        public TimeSpan Timeout { get; private set; }

        [DataMember]
        public TimeSpan WithProgressTimeout { get; private set; }

        [DataMember]
        public PdfConversionTaskKind Kind { get; private set; }

        [DataMember]
        public string Engine { get; private set; }

        [DataMember]
        public string Description { get; private set; }

        public PdfApplication Application { get; private set; }

        /// <summary>
        /// filePath must not be null; the other strings may be. Each construction draws a new
        /// TaskId, so two tasks built from the same arguments are still unequal.
        /// </summary>
        public PdfConversionTask(PdfConversionTaskKind kind, string engine, string filePath, string destFilePath, TimeSpan timeout, TimeSpan withProgressTimeout, PdfApplication application, string tempPath = null, long? documentId = null, string description = null, bool mayRemoveInputfile = false) {
            if (filePath == null) throw new ArgumentNullException("filePath");
            Kind = kind;
            Engine = engine;
            TaskId = Guid.NewGuid();
            FilePath = filePath;
            DestFilePath = destFilePath;
            TempPath = tempPath;
            // When DisableTimeout is set, both timeouts become int.MaxValue milliseconds, about
            // 24.8 days, whatever was passed in.
            Timeout = PdfConfiguration.DisableTimeout ? TimeSpan.FromMilliseconds(int.MaxValue) : timeout;
            WithProgressTimeout = PdfConfiguration.DisableTimeout ? TimeSpan.FromMilliseconds(int.MaxValue) : withProgressTimeout;
            Application = application;
            DocumentId = documentId;
            Description = description ?? TaskId.ToString();
            MayRemoveInputFile = mayRemoveInputfile;
        }

        public override int GetHashCode() { return TaskId.GetHashCode(); }

        /// <summary>
        /// Equality and hash use only TaskId, so a task can be found in sets and dictionaries by
        /// its id.
        /// </summary>
        public override bool Equals(object obj) { return obj is PdfConversionTask && TaskId.Equals(((PdfConversionTask)obj).TaskId); }

        /// <summary>
        /// Shows only the part of Engine before the first comma; for example, "A.B.Engine, A.B" is
        /// shown as "A.B.Engine".
        /// </summary>
        public override string ToString() { return string.Format("PdfConversionTask: {0} ({1}: {2} of \"{3}\" -> \"{4}\" with {5}, TempPath={6}, Timeout={7})", Description, TaskId, Kind, FilePath, DestFilePath, Engine.Split(',')[0], TempPath, Timeout); }
    }

    /// <summary>
    /// Carries no data; the message's type alone is the command.
    /// </summary>
    internal class ShutdownCommand { }

    internal class SlaveConfigurationUpdateCommand {

        public List<Tuple<string, string>> AppSettings { get; set; }

        public string TempFilePath { get; set; }

        public string TempResourcesPath { get; set; }
    }

    internal class GetConfigurationSectionRequest {

        public string Section { get; set; }
    }

    /// <summary>
    /// Holds the section value on success or the exception on failure. Exception types pass
    /// CommHelper's binder.
    /// </summary>
    internal class GetConfigurationSectionReply {

        public object Value { get; set; }

        public Exception Error { get; set; }
    }

    internal class SetProcessPoolConfigurationCommand {

        public PdfSlavePoolElement Configuration { get; set; }
    }

    internal class AddFileForDeletionRequest {

        public string FilePath { get; set; }
    }

    internal class DeletePendingFilesRequest { }

    internal class SlaveNeedsRestartException : Exception { }

    [Serializable]
    internal class SlaveReadyNotify { }

    [Serializable]
    public class TaskCompletedInfo {

        public Guid TaskId { get; set; }

        public object Result { get; set; }

        public Exception Error { get; set; }

        public bool RestartRequired { get; set; }

        /// <summary>
        /// An empty Guid is refused with ArgumentException, so every completion names a TaskId.
        /// </summary>
        public TaskCompletedInfo(Guid taskId, object result, Exception error = null, bool restartRequired = false) {
            if (taskId == Guid.Empty) throw new ArgumentException("taskId");
            TaskId = taskId;
            Result = result;
            Error = error;
            RestartRequired = restartRequired;
        }
    }
}
