/*
 * Shared base for the default setting services. It resolves the current user, owns the handlers
 * for setting items, role types and operations, and provides the create and update flows that
 * subclasses call with a callback. Each flow writes the item row, logs an operation, reloads the
 * item and then hands it to the callback, which stores the type-specific rows and builds the DTO.
 * It also converts between list setting types and the type names used in list ids.
 */
using System;

using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.DefaultUserSettings;
using PrivaVia.Product.F2.Common.ListSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.DefaultUserSettings
{
    public class F2DefaultSettingsService
    {
        protected static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// Resolved from the container on every access, so CurrentUserInfo reflects the container's
        /// context at the moment of the call.
        /// </summary>
        protected static ICurrentUserService CurrentUserService
        {
            get => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
        }
        protected static ICurrentUserInformation CurrentUserInformation
        {
            get => CurrentUserService.Context;
        }

        protected static EsdhUserInfo CurrentUserInfo
        {
            get => CurrentUserInformation.CurrentUserInfo;
        }
        F2UserDefaultSettingsOperationHandler OperationHandler { get; }
        protected F2UserDefaultSettingRoletypesHandler DefaultSettingRoletypesHandler { get; }
        protected F2UserDefaultSettingsItemHandler DefaultSettingsItemHandler { get; }

        public F2DefaultSettingsService()
        {
            // The handlers receive the user info as read at construction.
            OperationHandler = new F2UserDefaultSettingsOperationHandler(CurrentUserInfo);
            DefaultSettingRoletypesHandler = new F2UserDefaultSettingRoletypesHandler(CurrentUserInfo);
            DefaultSettingsItemHandler = new F2UserDefaultSettingsItemHandler(CurrentUserInfo);
        }

        protected T CreateDefaultSetting<T>(CreateDefaultSettingArgs args, Func<F2UserDefaultSettingsItem, T> createSetting) where T : DefaultSettingsDTO
        {
            // The item has to exist before the callback runs, because the callback keys its rows
            // on the new item's Id.
            int targetDefaultSettingsId = DefaultSettingsItemHandler.CreateDefaultSettingItem(args.Name, args.DocId, args.SettingsType, args.Active);

            CreateOperation(OperationType.Create, targetDefaultSettingsId);

            // The item is reloaded rather than built from args, so the callback sees stored
            // values, including the generated id.
            F2UserDefaultSettingsItem defaultSettingsItem = DefaultSettingsItemHandler.GetMappingFromId(targetDefaultSettingsId);
            return createSetting(defaultSettingsItem);
        }

        protected T UpdateDefaultSetting<T>(DefaultSettingsDTO defaultSetting, Func<F2UserDefaultSettingsItem, T> updateSetting) where T : DefaultSettingsDTO
        {
            // Validation runs before the write, so a changed type or user aborts the update with
            // nothing stored.
            ValidateUpdateArgs(defaultSetting.Id, defaultSetting.UserDocId, defaultSetting.SettingsType);
            DefaultSettingsItemHandler.UpdateDefaultSetting(new F2UserDefaultSettingsItem(defaultSetting));

            CreateOperation(OperationType.Update, defaultSetting.Id);

            F2UserDefaultSettingsItem defaultSettingsItem = DefaultSettingsItemHandler.GetMappingFromId(defaultSetting.Id);
            return updateSetting(defaultSettingsItem);
        }

        protected int CreateOperation(OperationType type, int defaultSettingId)
        {
            // The operation records the acting staff id, the enum name as text and the setting id.
            return OperationHandler.CreateOperation(new F2UserDefaultSettingsOperation(CurrentUserInfo.StaffId, type.ToString(), defaultSettingId));
        }

        void ValidateUpdateArgs(int settingsId, int userDocId, SettingsTypes settingsType)
        {
            F2UserDefaultSettingsItem userDefaultSettings = DefaultSettingsItemHandler.GetMappingFromId(settingsId);

            // Compares the incoming values with the stored item, so an update cannot change either
            // the type or the owning user.
            if (settingsType != userDefaultSettings.SettingsType)
                throw new ArgumentException($"The settingsType have been altered from {userDefaultSettings.SettingsType} to {settingsType}");

            if (userDocId != userDefaultSettings.UserDocId)
                throw new ArgumentException($"The user has been changed from {userDefaultSettings.UserDocId} to {userDocId}");
        }

        /// <summary>
        /// Meeting maps to "MeetingItem", not "Meeting". Unhandled types map to an empty string,
        /// which CreateListId turns into null.
        /// </summary>
        protected static string CreateListTypeName(ListSettingsType gridSettingsType)
        {
            switch (gridSettingsType)
            {
                case ListSettingsType.List:
                    return "List";
                case ListSettingsType.Folder:
                    return "Folder";
                case ListSettingsType.MeetingForum:
                    return "MeetingForum";
                case ListSettingsType.Meeting:
                    return "MeetingItem";
                default:
                    return "";
            }
        }

        protected static ListSettingsType GetSettingsTypeFromList(string list)
        {
            // Case-insensitive inverse of CreateListTypeName, so "FOLDER" and "folder" both give
            // Folder, and unknown names give Other.
            switch (list.ToLower())
            {
                case "list":
                    return ListSettingsType.List;
                case "folder":
                    return ListSettingsType.Folder;
                case "meetingforum":
                    return ListSettingsType.MeetingForum;
                case "meetingitem":
                    return ListSettingsType.Meeting;
                default:
                    return ListSettingsType.Other;
            }
        }
    }
}
