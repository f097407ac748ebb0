using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Corresponds to a union between the tables <see cref="EnumTypeItem"/> and <see cref="EnumTypeItemDetails"/>.
    /// Fields in this class can be retrieved via EnumTypeItemAdminstration.    
    /// </summary>
    [Relation(null)]
    public class EnumTypeItemInfo : EnumTypeItem
    {
        #region General attributes
        /// <summary>
        /// Are there any children to the current item?
        /// </summary>
        [Mapping(Field.Derived, Sql = "cast(isnull((select top 1 1 from EnumTypeItems child where child.parentId = enumtypeitems.id), 0) as bit)")]
        public bool HasChildren { get; set; }

        /// <summary>
        /// EnumTypeItemDetails has at most one row per item, so this subquery yields a single
        /// value, or null when the item has no details row.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select helpTextTitle from enumTypeItemDetails where enumTypeItemId = EnumTypeItems.Id")]
        public string HelpTextTitle { get; set; }

        [Mapping(Field.Derived, Sql = "select helpText from enumTypeItemDetails where enumTypeItemId = EnumTypeItems.Id")]
        public string HelpText { get; set; }

        /// <summary>
        /// Keyword indices used for faster searches - not necessary filled out.
        /// </summary>
        [Mapping(Field.Derived)]
        public List<string> Indices { get; set; }

        /// <summary>
        /// The parent path is a "materialized path" which contains all items from root (e.g. journal plan) to the current item. 
        /// First item in list will be the system root, last will be the current item (<see cref="EnumTypeItemsQueryCreator.GetListOfComputedColumnFields"/>)
        /// </summary>
        [Mapping(Field.Derived)]
        public List<EnumTypeItem> ParentPath { get; set; }

        /// <summary>
        /// Null when the item has no details row, like HelpTextTitle and HelpText.
        /// </summary>
        [Mapping(Field.Derived, Sql = "select associatedTypeItemId from enumTypeItemDetails where enumTypeItemId = EnumTypeItems.Id")]
        public int? AssociatedTypeItemId { get; set; }

        [Mapping(Field.Derived)]
        public List<EnumTypeItemExternalLink> ExternalLinks { get; set; }

        [Mapping(Field.Derived, Sql = "select [Type] from EnumTypes where id = EnumTypeItems.typeId")]
        public EnumTypes EnumType { get; set; }

        [Mapping(Field.Derived, Sql = "select EnumTypes.[Title] from EnumTypes where id = EnumTypeItems.typeId")]
        public string EnumTypeTitle { get; set; }
        #endregion

        #region HierarchyInformation
        /// <summary>
        /// top 1 keeps the subquery scalar even when the path function returns several rows for the
        /// item.
        /// </summary>
        [Mapping(Field.Derived, Sql="select top 1 position from dbo.PathToEnumTypeItem(enumtypeitems.id,1) where enumTypeItemId = enumtypeitems.id")]
        public int EnumTypeItemLevel { get; set; }

        [Mapping(Field.Derived, Sql = "select EnumTypes.[MaxLevels] from EnumTypes where id = EnumTypeItems.typeId")]
        public int? EnumTypeItemMaxLevel { get; set; }
        #endregion

        /// <summary>
        /// When several requirement rows exist for the item, top 1 without an ORDER BY returns any
        /// one of them.
        /// </summary>
        [Mapping(Field.Derived,
            Sql = "select top 1 OrganizationId from OrganizationEnumTypeRequirement where OrganizationEnumTypeRequirement.EnumTypeId = enumtypeitems.id"
         )]
        public int? FirstRequirementOrganizationId { get; set; }


        /// <summary>
        /// The parent title is taken from the first path entry, the root. It is an empty string
        /// when ParentPath is null or empty.
        /// </summary>
        public KeyWord ToKeyword()
        {
            string parentTitle = this.ParentPath?.FirstOrDefault()?.Title ?? "";
            return new KeyWord(this, parentTitle);
        }

        /// <summary>
        /// Copies the base item through the base constructor. The fields added by this class stay
        /// at their defaults until they are loaded.
        /// </summary>
        public EnumTypeItemInfo(EnumTypeItem typeItem)
            : base(typeItem) { }

        /// <summary>
        /// Obsolete. Used to not be protected. Only there to make graphsynch not fail since it can only map public constructors.
        /// </summary>
        public EnumTypeItemInfo() {}
    }
}
