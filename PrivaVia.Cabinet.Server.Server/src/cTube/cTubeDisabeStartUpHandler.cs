/*
 * Records, per user, which cTube start-up page that user has turned off, as rows of user id and
 * start-up file path. Each public operation reads the current StartUpFile setting and the current
 * user's id, so after that setting changes, earlier opt-outs no longer match. Save inserts only
 * when no matching row exists, and enabling deletes every matching row.
 */
using System.Collections.Generic;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.cTube
{
    public class cTubeDisabeStartUpHandler
    {
        protected readonly static ILog logger = LogManager.GetLogger(typeof(cTubeDisabeStartUpHandler));

        protected ICurrentUserService CurrentUserService { get; set; }
        protected GenericHandler<cTubeDisableStartUp> Handler { get; set; }

        public cTubeDisabeStartUpHandler()
        {
            CurrentUserService = ObjectContainer.Instance.Resolve<ICurrentUserService>();
            Handler = new GenericHandler<cTubeDisableStartUp>();
        }

        public bool IsCurrentStartUpcTubeDisabledForCurrentUser()
        {
            string currentStartUp = (string)cTubeAppSettings.StartUpFile;
            int currentUserId = CurrentUserService.Context.CurrentUserId;

            List<cTubeDisableStartUp> startUps = GetFromUserIdAndDisabledStartUp(currentUserId, currentStartUp);
            // Any matching row counts as disabled, however many there are.
            return (startUps != null) && (startUps.Count > 0);
        }

        public void DisableCurrentStartUpForCurrentUser()
        {
            string currentStartUp = (string)cTubeAppSettings.StartUpFile;
            int currentUserId = CurrentUserService.Context.CurrentUserId;

            cTubeDisableStartUp startUp = new cTubeDisableStartUp(currentUserId, currentStartUp);
            Save(startUp);
        }

        public void EnableCurrentStartUpForCurrentUser()
        {
            string currentStartUp = (string)cTubeAppSettings.StartUpFile;
            int currentUserId = CurrentUserService.Context.CurrentUserId;

            List<cTubeDisableStartUp> loadedRows = GetFromUserIdAndDisabledStartUp(currentUserId, currentStartUp);
            // Removes every matching row, so the start-up shows again even if more than one was
            // stored.
            foreach (cTubeDisableStartUp row in loadedRows)
            {
                Handler.Delete(row);
            }
        }

        public void Save(cTubeDisableStartUp startUp)
        {
            var loadedRow = GetFromUserIdAndDisabledStartUp(startUp.UserId, startUp.DisabledStartUp);
            // Skipped when a row already exists, so disabling again leaves one row rather than
            // adding another.
            if ((loadedRow == null) || (loadedRow.Count == 0))
                Handler.Create(startUp);
        }

        public List<cTubeDisableStartUp> GetFromUserIdAndDisabledStartUp(int userId, string startUpcTube)
        {
            // Matches the path string as stored; whether case matters depends on the database
            // collation.
            return Handler.Read("UserId = @param1 and DisabledStartUp = @param2", userId, startUpcTube);
        }
    }
}
