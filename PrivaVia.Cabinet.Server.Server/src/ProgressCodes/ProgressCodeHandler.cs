/*
 * Stores, validates and queries progress-code records through a generic handler bound to the
 * current user's logging provider. Saving validates first, then creates or updates, and returns
 * the full list. A code that is still in use can be deactivated, since the Active flag hides it
 * from the active list. A code that is not in use can be deleted outright. Usage is checked with
 * raw SQL against cases and a reference table.
 */
namespace PrivaVia.Cabinet.Server.Server.ProgressCodes
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using PrivaVia.Castle;
    using PrivaVia.Cabinet.Server.Server.PublicDisclosure;
    using PrivaVia.Database;
    using PrivaVia.Database.Generic;
    using PrivaVia.ErrorHandling;
    using PrivaVia.Cabinet.Server.LoggingProvider;
    using PrivaVia.Product.F2.Common;
    using PrivaVia.Product.F2.Common.CurrentUser;
    using PrivaVia.Product.F2.Common.ProgressCodes;
    using PrivaVia.Utility;
    using log4net;
    using DateTime = System.DateTime;
    using ILog = log4net.ILog;

    public class ProgressCodeHandler : NotificationReceiver
    {
        private EsdhUserInfo userInfo;
        private GenericHandler<ProgressCode> handler;
        /// <summary>
        /// Localizes the messages of the exceptions thrown below. Positional arguments fill the {0}
        /// placeholders.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog logger = LogManager.GetLogger(typeof(ProgressCodeHandler));

        /// <summary>
        /// Resolves the current user from the container and hands it to the other constructor.
        /// </summary>
        public ProgressCodeHandler()
            : this(PrivaVia.Castle.ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {
        }

        public ProgressCodeHandler(EsdhUserInfo userInfo)
        {
            this.userInfo = userInfo;
            // The relation name lets the logging provider record changes against the progress-code
            // relation for this user.
            var relationName = GenericHandler<ProgressCode>.GetRelationName(typeof(ProgressCode));

            handler = new GenericHandler<ProgressCode>(
                this, LoggingProviderFactory.Construct(relationName, this.userInfo));
        }

        /// <summary>
        /// A soft delete that keeps the row. GetProgressCodes(false) filters on Active = 1, so the
        /// code drops out of the active list only.
        /// </summary>
        public void DeactivateProgressCode(ProgressCode progressCode)
        {
            progressCode.Active = false;
            handler.Update(progressCode);
        }

        /// <summary>
        /// Both validations run before any write, so invalid input changes nothing. A present Id
        /// means update and a missing Id means create. The result always includes inactive codes.
        /// </summary>
        public SaveProgressCodeResult SaveProgressCode(ProgressCode progressCode)
        {
            ValidateSaveArgs(progressCode);
            ValidateExternalId(progressCode);

            var result = new SaveProgressCodeResult();

            if (progressCode.Id.HasValue)
            {
                handler.Update(progressCode);
                result.SavedProgressCodeId = progressCode.Id.Value;
            }
            else
            {
                // CreationDate is set only when creating, so an update keeps whatever value the
                // caller sent.
                progressCode.CreationDate = DateTime.Now;
                result.SavedProgressCodeId = (long)handler.Create(progressCode);
            }

            result.ProgressCodes = GetProgressCodes(true);

            return result;
        }

        /// <summary>
        /// Validates that the arguments to save progress code are valid, throws an exception otherwise.
        /// </summary>
        /// <param name="progressCode">The progress code to save.</param>
        private static void ValidateSaveArgs(ProgressCode progressCode)
        {
            // Code must hold a non-whitespace character, while ExternalId is checked only for null
            // or empty, so a single space passes as an external id.
            if (string.IsNullOrWhiteSpace(progressCode.Code))
            {
                throw new ArgumentException(_("A progress code can not have an empty title."));
            }

            if (string.IsNullOrEmpty(progressCode.ExternalId))
            {
                throw new ArgumentException(_("A progress code can not have an empty external id."));
            }
        }

        /// <summary>
        /// Validates that the external ID of the progress code is correctly assigned.
        /// </summary>
        /// <param name="progressCode">The progress code to save.</param>
        private void ValidateExternalId(ProgressCode progressCode)
        {
            // When an existing code keeps its stored external id, the lookup is skipped. Otherwise
            // that lookup would find the row itself and report it as a duplicate.
            if (progressCode.Id.HasValue)
            {
                var existingProgressCode = this.GetById(progressCode.Id.Value, false);

                if (existingProgressCode.ExternalId == progressCode.ExternalId)
                {
                    //The external ID was not changed, so nothing needs to be validated.
                    return;
                }
            }

            // The filter has no Active condition, so an external id held by an inactive code also
            // counts as taken.
            var exists = this.handler.Read("ExternalId = @param1", progressCode.ExternalId).Any();
            if (exists)
            {
                throw new ProgressCodeDuplicateExternalIdException(progressCode.ExternalId);
            }
        }

        /// <summary>
        /// true reads every row and false only active ones. Either way the list is sorted by Code
        /// in memory before it is returned.
        /// </summary>
        public List<ProgressCode> GetProgressCodes(bool includeInactive)
        {
            List<ProgressCode> progressCodes = null;

            if (includeInactive)
                progressCodes = handler.ReadAll(null);
            else
                progressCodes = handler.Read("Active = 1", new Dictionary<string, object>());

            return
                (from p in progressCodes
                 orderby p.Code
                 select p).ToList();
        }

        public ProgressCode GetById(long id, bool useLock)
        {
            return handler.Get(id, useLock);
        }

        /// <summary>
        /// Returns a list because this handler does not enforce unique codes. By default inactive
        /// codes are included.
        /// </summary>
        public List<ProgressCode> GetByCode(string code, bool includeInactive = true)
        {
            var filter = "code = @param1";
            if (!includeInactive)
                filter += " and Active = 1";

            return handler.Read(filter, code);
        }

        /// <summary>
        /// The parameter is matched against ExternalId, not Code. Only the first match is returned,
        /// or null when none exists.
        /// </summary>
        public ProgressCode GetByExternalID(string code, bool includeInactive = true)
        {
            var filter = "ExternalId = @param1";
            if (!includeInactive)
                filter += " and Active = 1";

            return handler.Read(filter, code).FirstOrDefault();
        }

        public bool ProgressCodeIsInUse(ProgressCode progressCode)
        {
            // Throws ValidationException for an unsaved code before Id.Value is read below.
            CheckId(progressCode);

            /*
                Checks if the id of the progress code is in use, either in the F2Case table,
            or in Identity.ReferenceProgressCode which is used in the form case plugin.
            */
            var sql = @"Select top 1 1 from F2Case where progressCodeId = @progressCodeId
                      union
                     Select top 1 1 from IdentityReferenceProgressCode where [Name] = @progressCodeName";

            // Each branch returns at most one row and UNION merges equal rows, so the result has
            // zero or one row. The first branch matches by id and the second matches by name
            // against Code.
            var dbHandler = new DBHandler();
            var cmd = dbHandler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@progressCodeId", progressCode.Id.Value);
            cmd.Parameters.AddWithValue("@progressCodeName", progressCode.Code);
            DataSet ds = dbHandler.SqlQuery(cmd);

            return ds.Tables[0].Rows.Count > 0;
        }

        public void DeleteProgressCode(ProgressCode progressCode)
        {
            CheckId(progressCode);
            // This deletes by id with no usage check. ProgressCodeService calls
            // ProgressCodeIsInUse before it gets here.
            handler.DeleteById(progressCode.Id.Value);
        }

        /// <summary>
        /// Looks up by code with inactive codes included, and only the first match counts. An
        /// unknown code returns false.
        /// </summary>
        public bool ProgressCodeIsInactive(string code)
        {
            var progressCode = this.GetByCode(code).FirstOrDefault();
            if (progressCode != null)
                return !progressCode.Active;

            return false;
        }

        /// <summary>
        /// Same rule by id: a code that is not found is reported as not inactive.
        /// </summary>
        public bool ProgressCodeIsInactive(int id)
        {
            var progressCode = this.GetById(id, false);
            if (progressCode != null)
                return !progressCode.Active;

            return false;
        }

        private void CheckId(ProgressCode progressCode)
        {
            if (!progressCode.Id.HasValue)
                throw new ValidationException(
                    _("The progress code with title '{0}' can not be deleted as the id is missing.", progressCode.Code));
        }
    }
}
