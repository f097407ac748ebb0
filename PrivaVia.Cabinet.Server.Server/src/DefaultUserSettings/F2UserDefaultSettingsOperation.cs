using System;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    /// <summary>
    /// A class to represent a F2 user setting operation.
    /// </summary>
    [Relation("F2UserDefaultSettingsOperation")]
    public class F2UserDefaultSettingsOperation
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
        /// The staff id of the user performing the operation.
        /// </summary>
        public int UserStaffId
        {
            get;
            set;
        }

        /// <summary>
        /// The type of operation.
        /// </summary>
        public string OperationType
        {
            get;
            set;
        }

        /// <summary>
        /// The iod of the default user setting.
        /// </summary>
        public int DefaultUserSettingId
        {
            get;
            set;
        }

        /// <summary>
        /// The date and time of when the operation was performed.
        /// </summary>
        public DateTime OperationTime
        {
            get;
            set;
        }

        /// <summary>
        /// Parameterless constructor required for row materialisation.
        /// </summary>
        public F2UserDefaultSettingsOperation()
        {

        }

        /// <summary>
        /// The operation time is stamped at construction, not at insert, so a delay before saving
        /// is not reflected.
        /// </summary>
        public F2UserDefaultSettingsOperation(int userStaffId, string operationType, int defaultUserSettingId)
        {
            UserStaffId = userStaffId;
            OperationType = operationType;
            DefaultUserSettingId = defaultUserSettingId;
            OperationTime = DateTimeUtility.GetPrivaViaNow();
        }
    }
}
