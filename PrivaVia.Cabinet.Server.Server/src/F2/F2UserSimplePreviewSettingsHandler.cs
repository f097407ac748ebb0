/*
 * Reads and writes a user's simple-preview settings rows, all scoped to the StaffId of the
 * EsdhUserInfo given at construction. Saving stamps each incoming item with that StaffId. It then
 * looks up the stored row for that staff member and the item's Key: a found row is updated in
 * place, and otherwise a new row is created. SaveAndReturnSimplePreviewForUser runs the save and
 * then rereads every row for the staff member, so it returns the stored state rather than the
 * input objects.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using log4net;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class F2UserSimplePreviewSettingsHandler
    {
        private GenericHandler<F2UserSimplePreviewSettings> Handler { get; set; }
        private readonly EsdhUserInfo UserInfo;
        private readonly ILog Logger;

        public F2UserSimplePreviewSettingsHandler(EsdhUserInfo uinf)
        {
            Handler = new GenericHandler<F2UserSimplePreviewSettings>();
            UserInfo = uinf;
            Logger = LogManager.GetLogger(typeof(F2UserSimplePreviewSettings));
        }

        public List<F2UserSimplePreviewSettings> GetSimplePreviewSettingsForUser()
        {
            Logger.Debug("Getting F2UserSimplePreviewSettings for user " + UserInfo.Username);
            var para = new Dictionary<string, object>() { { "@staffId", UserInfo.StaffId } };
            return Handler.Read("staffId = @staffId", para);
        }

        public void SaveSimplePreviewForUser(IEnumerable<F2UserSimplePreviewSettings> previewSettings)
        {
            Logger.Debug("Updating or creating F2UserSimplePreviewSettings for user " + UserInfo.Username);

            foreach (var pv in previewSettings)
            {
                // Any StaffId the caller set is overwritten, so a user can only write their own
                // rows, and the Key lookup in CreateOrUpdateSetup searches the same staff member's
                // rows.
                pv.StaffId = UserInfo.StaffId;
                CreateOrUpdateSetup(pv);
            }
        }

        public List<F2UserSimplePreviewSettings> SaveAndReturnSimplePreviewForUser(IEnumerable<F2UserSimplePreviewSettings> previewSettings)
        {
            SaveSimplePreviewForUser(previewSettings);
            return GetSimplePreviewSettingsForUser();
        }

        private F2UserSimplePreviewSettings GetSimplePreviewSetting(string key)
        {
            var para = new Dictionary<string, object> { { "@staffId", UserInfo.StaffId }, { "@key", key } };
            // Key is bracketed because KEY is a reserved word in T-SQL. If nothing matches,
            // FirstOrDefault yields null, which CreateOrUpdateSetup treats as "create".
            return Handler.Read("staffId = @staffId and [key] = @key", para).FirstOrDefault();
        }

        private void CreateOrUpdateSetup(F2UserSimplePreviewSettings previewSettings)
        {
            // The lookup and the following create or update run together inside the one delegate
            // passed to ConvertDuplicateKeyViolation.
            Handler.ConvertDuplicateKeyViolation(() =>
            {
                var dbSetup = GetSimplePreviewSetting(previewSettings.Key);
                if (dbSetup == null)
                {
                    Handler.Create(previewSettings);
                }
                else
                {
                    // Copying the stored Id makes Update target the existing row, whatever Id the
                    // incoming object carried.
                    previewSettings.Id = dbSetup.Id;
                    Handler.Update(previewSettings);
                }
            });
        }
    }
}
