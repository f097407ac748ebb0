/*
 * Holds one drive-import job as a row of the DriveImportOperation relation: the source folder, the
 * target F2 folder node, a status with text, and the settings given to each imported dossier.
 * CreateDefaultImport gives a pending, recursive job whose dossiers are in progress, archived, and
 * placed in the Archive location with the normal archive location type. The folder path setter
 * normalizes its value so that a non-empty path ends in exactly one directory separator.
 */
using System;
using System.IO;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.DriveImport
{
    /// <summary>
    ///   Describes two synchronous operations, one porting the F2 tables for this entity and later a metadata.xml + file structure from a drive.
    ///   The tables are ported asynchronously.
    /// </summary>
    [Relation("DriveImportOperation")]
    public class DriveImportOperation
    {
        /// <summary>
        /// Auto-incremented primary key; a new instance starts at 0.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        private string _topFileFolderPath;
        public string TopFileFolderPath
        {
            get { return _topFileFolderPath; }
            set
            {
                // Null and empty values pass through unchanged; otherwise all trailing separators
                // are trimmed and one is added back, so on Windows C:\Data\\ and C:\Data both
                // become C:\Data\.
                if (string.IsNullOrEmpty(value) == false)
                {
                    value = value.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }

                _topFileFolderPath = value;
            }
        }

        public long? TopF2FolderNodeId { get; set; }

        public bool RecurseSubDirectories { get; set; }

        public OperationStatusTypes OperationStatus { get; set; }

        public string OperationStatusText { get; set; }

        public int? OperationCreatedBy { get; set; }

        public DossierStatusTypes DossierStatus { get; set; }

        public F2Dossier.AccessTypes DossierAccessType { get; set; }

        public int? DossierResponsibleMembershipId { get; set; }

        /// <summary>
        ///   Do _not_ directly use _Location_, which is deprecated in favor of Archive. 
        /// </summary>
        public DossierLocation.Locations DossierLocation { get; set; }

        public int? DossierSecurityGroupId { get; set; }

        public F2Dossier.ArchiveLocationType DossierArchiveLocation { get; set; }

        public bool DossierArchived { get; set; }

        public DriveImportOperation() { }

        /// <summary>
        /// The access type comes from F2Dossier.GetDossierDefaultAccessType(false); the job has no
        /// top folder, target node, creator, responsible or security group until the caller sets
        /// them.
        /// </summary>
        public static DriveImportOperation CreateDefaultImport()
        {
            return new DriveImportOperation
            {
                RecurseSubDirectories = true,
                OperationStatus = OperationStatusTypes.Pending,
                DossierStatus = DossierStatusTypes.InProgress,
                DossierAccessType = F2Dossier.GetDossierDefaultAccessType(false),
                DossierLocation = PrivaVia.Product.F2.Common.DossierLocation.Locations.Archive,
                DossierArchiveLocation = F2Dossier.ArchiveLocationType.Normal,
                DossierArchived = true
            };
        }

        public override string ToString()
        {
            return $"ID: {Id}, state: {OperationStatus}, top folder: '{TopFileFolderPath}', recurse: {RecurseSubDirectories}";
        }

        /// <summary>
        /// Values start at 1, so a default-constructed instance holds 0, which matches no member.
        /// </summary>
        public enum OperationStatusTypes
        {
            Pending = 1,
            Indexing = 2,
            Importing = 3,
            Completed = 4,
            Failed = 5,
        }
    }
}
