/*
 * Bundles what a manager tab loads in one response. It holds a header, an ad hoc body and a
 * structured meeting body. The ad hoc body carries a case folder tree, two id lists and per-id
 * sync flags. The structured body carries the agenda, the minutes, the dossier buckets, the
 * cancelled parties and a completion flag.
 */
using PrivaVia.Product.F2.Common.FolderTrees.CaseDossiers;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.F2Manager
{
    public class F2ManagerAndRelatedDataDTO
    {
        public F2ManagerTabHeaderDTO Header { get; set; }
        public AdhocBodyDTO AdhocBody { get; set; }
        public StructuredBodyDTO StructuredBody { get; set; }

        public class AdhocBodyDTO
        {
            public CaseFoldersDTO FolderStructure { get; set; }
            public List<long> SyncList { get; set; }
            public List<long> PickList { get; set; }
            public List<SyncListElem> SyncListData { get; set; }

            /// <summary>
            /// Only SyncListData is created empty here. SyncList, PickList and FolderStructure stay
            /// null until they are assigned, so readers must null-check them.
            /// </summary>
            public AdhocBodyDTO ()
            {
                SyncListData = new List<SyncListElem>();
            }

            public class SyncListElem
            {
                public long Id { get; set; }
                public bool ToBeRated { get; set; }
                public bool ExportDisallowed { get; set; }
            }
        }

        public class StructuredBodyDTO
        {
            public Agenda Agenda { get; set; }
            public Minutes Minutes { get; set; }
            public List<MeetingDossiersBucket> DossiersBuckets { get; set; }
            public List<long> CancelledParties { get; set; }
            public bool Completed { get; set; }
        }

    }
}
