using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Product.F2.Common.GridSettings;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Windows;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a default user list setting.
    /// </summary>
    [Relation("F2DefaultUserListSettings")]
    public class F2DefaultUserListSettings
    {
        /// <summary>
        /// The id.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// The default user settings id.
        /// </summary>
        public int F2UserDefaultSettingsId
        {
            get;
            set;
        }

        /// <summary>
        /// The list id.
        /// </summary>
        public string ListId
        {
            get;
            set;
        }

        /// <summary>
        /// The result type.
        /// </summary>
        public SearchResultType ResultType
        {
            get;
            set;
        }

        /// <summary>
        /// Whether or not the preview is visible.
        /// </summary>
        public bool PreviewVisible
        {
            get;
            set;
        }

        /// <summary>
        /// The orientation of the preview.
        /// </summary>
        public PrivaViaOrientation PreviewOrientation
        {
            get;
            set;
        }

        /// <summary>
        /// The orientation of the case grid.
        /// </summary>
        public PrivaViaOrientation CaseGridOrientation
        {
            get;
            set;
        }

        /// <summary>
        /// Weather or not to show the search fields.
        /// </summary>
        public bool ShowSearchFields
        {
            get;
            set;
        }

        /// <summary>
        /// Parameterless constructor used when rows are materialised from the
        /// F2DefaultUserListSettings table.
        /// </summary>
        public F2DefaultUserListSettings()
        {

        }
        /// <summary>
        /// Copies the layout fields of a user's list settings into a template row; Id stays 0 so
        /// the insert assigns it.
        /// </summary>
        public F2DefaultUserListSettings(int defaultSettingsId, F2UserListSettings listSettings)
        {
            this.F2UserDefaultSettingsId = defaultSettingsId;
            this.ListId = listSettings.ListId;
            this.ResultType = listSettings.ResultType;
            this.PreviewVisible = listSettings.PreviewVisible;
            this.PreviewOrientation = listSettings.PreviewOrientation;
            this.CaseGridOrientation = listSettings.CaseGridOrientation;
            this.ShowSearchFields = listSettings.ShowSearchFields;
        }

        /// <summary>
        /// The DTO carries no Id or template id, only the list layout, so the result cannot be
        /// matched back to a row on its own.
        /// </summary>
        public F2UserListSettingsDTO ToDTO()
        {
            return new F2UserListSettingsDTO()
            {
                ListId = this.ListId,
                ResultType = this.ResultType,
                PreviewVisible = this.PreviewVisible,
                PreviewOrientation = this.PreviewOrientation,
                CaseGridOrientation = this.CaseGridOrientation,
                ShowSearchFields = this.ShowSearchFields
            };
        }
    }
}
