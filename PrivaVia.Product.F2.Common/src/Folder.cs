using System;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// A personal or shared folder node (table Folders). FolderType 1 marks a cSearch results
    /// folder and 2 a management cabinet results folder; an untyped folder is a plain one.
    /// </summary>
    [Serializable]
    [Relation("Folders", BaseTypeRelationColumn = "nodeId")]
    public class Folder : NodeBase
    {
        /// <summary>
        /// The numbers match TreeFolderTypes 1 to 6.
        /// </summary>
        public enum FolderTypes
        {
            Normal = 0,
            cSearch = 1,
            Search = cSearch,
            ManagementCabinet = 2,
            Mc = ManagementCabinet,
            ManagementCabinetResult = ManagementCabinet,
            Portfolio = 4,
            PersonalFolder = 5,
            SharedFolder = 6,
        }

        [Mapping(ColumnName = "FolderType")]
        public FolderTypes? Type { get; set; }

        public string Description { get; set; }

        [Mapping(Field.Ignored)]
        [NonUIProperty]
        public int? RefreshIntervalWhenActiveDossiers { get; set; }

        [Mapping(Field.Ignored)]
        [NonUIProperty]
        public int? RefreshIntervalWhenActiveCases { get; set; }

        [Mapping(Field.Ignored)]
        [NonUIProperty]
        public int? RefreshIntervalWhenActiveDocuments { get; set; }

        [Mapping(Field.Ignored)]
        [NonUIProperty]
        public int? RefreshIntervalWhenActiveRequisitions { get; set; }

        [NonUIProperty]
        public override NodeTypes NodeType { get => NodeTypes.Folder; }
    }
}
