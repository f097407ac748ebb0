using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using CuttingEdge.Conditions;
using PrivaVia.Product.F2.Common.NgDP;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Instance
{
    /// <summary>
    /// This links a case node to the guide attached to it. TaskGuide_Id and TaskGuideKey are both
    /// null while no guide is attached.
    /// </summary>
    [Relation("TaskGuideInstance")]
    public class TaskGuideInstance
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long? TaskGuide_Id { get; protected set; }
        public string TaskGuideKey { get; protected set; }
        public long CaseNodeId { get; protected set; }
        public LayoutVersionEnum DefaultLayoutVersion { get; protected set; }

        /// <summary>
        /// Only used in I2, everywhere else we expect the Self Service Task to be mainDocument.
        /// </summary>
        public NgDPMainDocumentType DefaultNgDPMainDocument { get; protected set; }

        /// <summary>
        /// This throws MissingResourceException instead of returning null, so callers should check
        /// HasTaskGuide first if a missing guide is expected.
        /// </summary>
        [Mapping(Field.Ignored)]
        public long TaskGuideId
        {
            get
            {
                if (!TaskGuide_Id.HasValue)
                {
                    throw new MissingResourceException(_("Task guide is removed from the case on the server. Please reload the case."));
                }

                return TaskGuide_Id.Value;
            }
        }


        /// <summary>
        /// Some TaskGuideInstances does not have a TaskGuide, and should therefore not fire any fileaction.
        /// Eg. The root node of ClientCase.OriginalTaskGuideInstance should not have any TaskGuide.
        /// </summary>
        [Mapping(Field.Ignored)]
        public bool HasTaskGuide => TaskGuide_Id.HasValue && TaskGuideKey != null;


        public TaskGuideInstance()
        {

        }

        /// <summary>
        /// task Guide is not required, since case root node will not have any guide
        /// </summary>
        public TaskGuideInstance(
            long? taskGuide_Id,
            string taskGuideKey,
            long caseNodeId,
            LayoutVersionEnum defaultLayoutVersion,
            NgDPMainDocumentType defaultNgDPMainDocument)
        {
            TaskGuide_Id = taskGuide_Id;
            TaskGuideKey = taskGuideKey;
            CaseNodeId = caseNodeId;
            DefaultLayoutVersion = defaultLayoutVersion;
            DefaultNgDPMainDocument = defaultNgDPMainDocument;
        }

        /// <summary>
        /// Attaching a guide needs a non-null key. Otherwise HasTaskGuide would stay false even
        /// though an id is set.
        /// </summary>
        public void SetNewGuide(long taskGuideId, string taskGuideKey, LayoutVersionEnum defaultLayoutVersion, NgDPMainDocumentType defaultNgDPMainDocument)
        {
            Condition.Requires(taskGuideKey).IsNotNull();

            TaskGuide_Id = taskGuideId;
            TaskGuideKey = taskGuideKey;
            DefaultLayoutVersion = defaultLayoutVersion;
            DefaultNgDPMainDocument = defaultNgDPMainDocument;
        }

        /// <summary>
        /// Both fields are cleared together, so HasTaskGuide becomes false and TaskGuideId starts
        /// to throw. The layout and document defaults are kept.
        /// </summary>
        public void DetachGuide()
        {
            TaskGuide_Id = null;
            TaskGuideKey = null;
        }
    }
}
