using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    /// <summary>
    /// DocHandlerAppSettings is a static class for specifying application settings used by DocHandler
    /// </summary>
    public static class DocHandlerAppSettings
    {
        /// <summary>
        /// Specifies whether or not to insert new documents at the top of lists
        /// </summary>
        public static readonly DBAppSetting<DocumentInsertPosition> InsertNewDocumentDisplayType =
            new DBAppSetting<DocumentInsertPosition>(
                appSettingKey: "InsertNewDocumentDisplayType",
                defaultValue:DocumentInsertPosition.Bottom,
                description: "Where to insert attached dossiers/documents - Top/Bottom",
                privileges: DBAppSettingPrivileges.PrivaViaSetter,
                groups: DBAppSettingGroupEnum.Documents);
        
        /// <summary>
        /// gets InsertNewDocumentDisplayType as Server's defined NodeHandler.DocumentInsertPosition
        /// </summary>
        public static NodeHandler.DocumentInsertPosition InsertDocumentDefaultDisplayType{
            // Only the numeric value 0 maps to Top; any other stored value, including an
            // out-of-range number, falls through to Bottom.
            get{
                // The two enums are bridged through their int values, so
                // NodeHandler.DocumentInsertPosition must keep Top and Bottom with these same
                // numbers for the cast to land on the right member.
                return (NodeHandler.DocumentInsertPosition) (
                    ((int)InsertNewDocumentDisplayType.Value == 0) ? (int)NodeHandler.DocumentInsertPosition.Top : (int)NodeHandler.DocumentInsertPosition.Bottom);
            }
        }
        /// <summary> The directory where uploaded file attachments are stored. </summary>
        public static readonly AppSetting<string> UploadDir = new AppSetting<string>("UploadDir", (string)null);

        /// <summary> The file where Upload validation rules are defined. </summary>
        public static readonly AppSetting<string> UploadValidationConfigFile = new AppSetting<string>("UploadValidationConfigFile", null,false);

        /// <summary> The file where Custom Upload validation rules are defined. </summary>
        public static readonly AppSetting<string> CustomUploadValidationConfigFile = new AppSetting<string>("CustomUploadValidationConfigFile", string.Empty, false);

        /// <summary> Where new documents are inserted in lists. </summary>
        public enum DocumentInsertPosition
        {
            /// <summary>
            /// The getter above compares against 0 directly, so renumbering Top changes which
            /// stored setting means Top.
            /// </summary>
            Top = 0,
            Bottom = 1
        }
    }
}
