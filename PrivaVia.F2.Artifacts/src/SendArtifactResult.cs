/*
 * Data shapes for reporting artifact sends. Each SendArtifactResult holds a title, success and
 * dry-run flags and a tree of ResultMessage entries, SendArtifactResults groups them, and the
 * service-builder subclass adds four nullable flags.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.Artifacts;

public class SendArtifactResult {
        public bool Success { get; set; }
        public string Title { get; set; }

        public bool DryRun { get; set; }

        public List<ResultMessage> Messages { get; set; }

        /// <summary>
        /// Success starts false, and Messages starts empty so callers can add to it directly.
        /// </summary>
        public SendArtifactResult(string title, bool dryRun = false) {
            Title = title;
            DryRun = dryRun;
            Messages = new List<ResultMessage>();
        }
    }

    public class ResultMessage {
        public string Title { get; set; }

        public List<ResultMessage> SubMessages { get; set; }

        /// <summary>
        /// SubMessages starts empty, which lets messages nest to any depth.
        /// </summary>
        public ResultMessage(string label) {
            Title = label;
            SubMessages = new List<ResultMessage>();
        }
    }

    public class SendArtifactResults {
        public List<SendArtifactResult> Results;

        public SendArtifactResults() {
            Results = new List<SendArtifactResult>();
        }

        /// <summary>
        /// Keeps the given list itself, so passing null leaves Results null.
        /// </summary>
        public SendArtifactResults(List<SendArtifactResult> results) {
            Results = results;
        }
    }

    public class SendServiceBuilderArtifactResults : SendArtifactResults {
        /// <summary>
        /// Each flag can stay null, apart from true or false.
        /// </summary>
        public bool? HasSelfService;
        public bool? HasDts;
        public bool? HasTaskManagementCabinet;
        public bool? HasTaskFields;

        public SendServiceBuilderArtifactResults() {
        }

        public SendServiceBuilderArtifactResults(List<SendArtifactResult> results) : base(results) {
        }
    }
