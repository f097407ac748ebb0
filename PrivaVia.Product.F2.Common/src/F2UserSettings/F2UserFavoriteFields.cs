/*
 * Pairs a stored favorite search field row, F2UserFavoriteFields, with FavoriteSearchField, the
 * working object built from it or from raw values. The row constructor copies template, name and
 * search type and leaves Group null. IsSameSearchField treats two fields as equal when template
 * and search type match, whatever their name or group.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.F2UserSettings
{
    public class FavoriteSearchField
    {
        #region Constructors

        public FavoriteSearchField()
        {

        }


        /// <summary>
        /// Only this constructor sets IsSelected to true; the other two leave it false. A null row
        /// throws NullReferenceException.
        /// </summary>
        public FavoriteSearchField(F2UserFavoriteFields f2UserFavoriteFields)
        {
            FieldTemplate = f2UserFavoriteFields.SearchFieldTemplate;
            Name = f2UserFavoriteFields.SearchFieldName;
            IsSelected = true;
            SearchType = f2UserFavoriteFields.SearchType;

        }

        public FavoriteSearchField(string fieldTemplate, string name, string group, string searchType)
        {
            FieldTemplate = fieldTemplate;
            Name = name;
            Group = group;
            SearchType = searchType;
        }
        #endregion

        #region Properties

        public string FieldTemplate { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
        public string Group { get; set; }
        public string SearchType { get; set; }
        #endregion

        /// <summary>
        /// Uses ordinal string equality, so two null templates count as equal. A null f throws
        /// NullReferenceException.
        /// </summary>
        public bool IsSameSearchField(FavoriteSearchField f)
        {
            return FieldTemplate == f.FieldTemplate && SearchType == f.SearchType;
        }


    }


    [Relation("F2UserFavoriteFields")]
    public class F2UserFavoriteFields
    {
        #region Properties

        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; set; }

        public long StaffId { get; set; }

        public string SearchType { get; set; }

        public string SearchFieldTemplate { get; set; }

        public string SearchFieldName { get; set; }



        #endregion
    }
}
