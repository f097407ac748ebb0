/*
 * Persists per-user window settings, one row per WindowName for the StaffId of the user passed at
 * construction. A save stamps that StaffId on every item and then upserts each item. The upsert
 * looks up the row by window name and staff member, updates it under the stored Id when found, and
 * creates it otherwise. The save-and-return variant rereads all of the user's rows after saving.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using log4net;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class F2UserWindowSettingsHandler
    {
        private readonly EsdhUserInfo UserInfo;
        private readonly GenericHandler<F2UserWindowSettings> Handler;
        private readonly ILog logger;

        public F2UserWindowSettingsHandler(EsdhUserInfo userInfo)
        {
            UserInfo = userInfo;
            Handler = new GenericHandler<F2UserWindowSettings>();
            logger = LogManager.GetLogger(typeof(F2UserWindowSettings));
        }

        public List<F2UserWindowSettings> GetWindowSettingsForUser()
        {
            logger.Debug("Getting F2UserWindowSettings for user " + UserInfo.Username);
            var para = new Dictionary<string, object> { { "@staffId", UserInfo.StaffId } };
            return Handler.Read("staffId = @staffId", para);
        }

        public void SaveWindowSettingsForUser(IEnumerable<F2UserWindowSettings> windowSettings)
        {
            logger.DebugFormat("Saving F2UserWindowSettings for user {0}", UserInfo.Username);

            foreach (var pw in windowSettings)
            {
                // The incoming StaffId is replaced, so settings can only be written for the
                // constructing user, and the following lookup matches on the same staff member.
                pw.StaffId = UserInfo.StaffId;
                CreateOrUpdateSetup(pw);
            }
        }

        public List<F2UserWindowSettings> SaveAndReturnWindowSettingsForUser(IEnumerable<F2UserWindowSettings> windowSettings)
        {
            SaveWindowSettingsForUser(windowSettings);
            return GetWindowSettingsForUser();
        }

        private F2UserWindowSettings GetWindowSetting(string windowName)
        {
            var para = new Dictionary<string, object>
            {
                {"@windowName", windowName}, {"@staffId", UserInfo.StaffId}
            };
            // The match is on both WindowName and StaffId. With no match the result is null, which
            // leads to a create. With several matches, the first row returned is the one updated.
            return Handler.Read("WindowName = @windowName and StaffId = @staffId", para).FirstOrDefault();
        }

        private void CreateOrUpdateSetup(F2UserWindowSettings windowSetting)
        {
            // Reading the existing row and then creating or updating it are wrapped together in
            // the delegate given to ConvertDuplicateKeyViolation.
            Handler.ConvertDuplicateKeyViolation(() =>
            {
                var dbSetup = GetWindowSetting(windowSetting.WindowName);
                if (dbSetup == null)
                {
                    Handler.Create(windowSetting);
                }
                else
                {
                    // Taking the stored Id lets Update overwrite the matched row rather than
                    // relying on the Id sent by the client.
                    windowSetting.Id = dbSetup.Id;
                    Handler.Update(windowSetting);
                }
            });
        }
    }
}
