/*
 * Groups meeting dossiers under a bucket of a given type. Only Id and Type are stored; the dossier
 * list and the missing counts are in-memory only.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.MeetingOrganizer
{
    [Relation("MeetingDossiersBucket")]
    public class MeetingDossiersBucket
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }
        
        public MeetingDossiersBucketType Type { get; set; }

        [Mapping(Field.Ignored)]
        public List<MeetingDossier> MeetingDossiers { get; set; }

        /// <summary>
        /// These counts are not persisted and stay at zero unless set after loading.
        /// </summary>
        [Mapping(Field.Ignored)]
        public int MissingDossiers { get; set; }

        [Mapping(Field.Ignored)]
        public int MissingDocuments { get; set; }

        public MeetingDossiersBucket()
        {
            MeetingDossiers = new List<MeetingDossier>();
        }
    }
}
