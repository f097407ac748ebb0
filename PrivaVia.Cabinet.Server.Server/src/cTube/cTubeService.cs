/*
 * Serves cTube to callers: the per-user start-up opt-out is passed through to
 * cTubeDisabeStartUpHandler, and GetcTubeStructure builds the list of cTube folders from disk. It
 * maps the site, top folder and start-up file settings to server paths with backslashes, lists the
 * top folder's immediate subfolders as elements, and separates out the start-up element. A missing
 * top folder is logged and yields an empty structure rather than an error.
 */
using System.IO;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.cTube;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.cTube
{
    public class cTubeService
    {
        protected readonly static ILog logger = LogManager.GetLogger(typeof(cTubeService));

        private ICurrentUserService CurrentUserService { get; set; }
        private cTubeDisabeStartUpHandler cTubeDisabeStartUpHandler { get; set; }

        public cTubeService()
        {
            CurrentUserService = ObjectContainer.Instance.Resolve<ICurrentUserService>();
            cTubeDisabeStartUpHandler = new cTubeDisabeStartUpHandler();
        }

        /// <summary>
        ///     Returns whether the current user has chosen to hide the cTube start up headline on startup
        /// </summary>
        public bool cTubeShowStartUpForCurrentUser()
        {
            // Inverts the handler's disabled flag, so this returns true when the user has not
            // opted out.
            bool canShow = !cTubeDisabeStartUpHandler.IsCurrentStartUpcTubeDisabledForCurrentUser();
            return canShow;
        }

        public void DisableCurrentStartUpForCurrentUser()
        {
            cTubeDisabeStartUpHandler.DisableCurrentStartUpForCurrentUser();
        }

        public void EnableCurrentStartUpForCurrentUser()
        {
            cTubeDisabeStartUpHandler.EnableCurrentStartUpForCurrentUser();
        }

        /// <summary>
        ///     Get the current cTube structure
        /// </summary>
        /// <returns>Structure containing the files under cTube</returns>
        public cTubeStructure GetcTubeStructure()
        {
            var fileStructure = new cTubeStructure();

            // Each path builds on the previous one: the site, then the top folder inside it, then
            // the start-up file inside the top folder; forward slashes become backslashes
            // throughout.
            string sitePath = FileUtils.MapToServerPath(cTubeAppSettings.Site).Replace("/", "\\");
            string folderPath = FileUtils.MapToServerPath(Path.Combine(sitePath, cTubeAppSettings.TopFolder)).Replace("/", "\\");
            string startUpFilePath = FileUtils.MapToServerPath(Path.Combine(folderPath, cTubeAppSettings.StartUpFile)).Replace("/", "\\");

            // Lower-cased before it is handed to each cTubeStructureElement.
            startUpFilePath = (startUpFilePath == null ? "" : startUpFilePath.ToLower());

            if (!Directory.Exists(folderPath))
            {
                logger.ErrorFormat(
                    "The top folder node for cTube '{0}' does not exist - create the folder or change the settings 'cTube.Site' and 'cTube.TopFolder' to point to a folder that exists",
                    folderPath);
                return fileStructure;
            }

            if (folderPath != null)
                fileStructure = getcTubeFileStructure(folderPath, startUpFilePath, sitePath);

            return fileStructure;
        }

        private cTubeStructure getcTubeFileStructure(string topFolderPath, string startUpFilePath, string cTubeSitePath)
        {
            var files = new cTubeStructure();
            // Determine subdirectories under folder
            foreach (var element in Directory.EnumerateDirectories(topFolderPath, "*", SearchOption.TopDirectoryOnly))
            {
                // Only immediate subfolders are listed; each element is given the start-up path
                // and site path, and its StartUpElement flag is read below.
                files.cTubeFileStructure.Add(new cTubeStructureElement(element, startUpFilePath, cTubeSitePath));
            }

            var startUpElement = files.cTubeFileStructure.FirstOrDefault(e => e.StartUpElement);
            if (startUpElement == null)
                // The ctube start-up element is not inside cTubeFileStructure (is outside the cTube structure)
                files.StartUpFileStructure = new cTubeStructureElement(startUpFilePath, startUpFilePath, cTubeSitePath, true /* setAsStartUpElement */);
            else
            {
                // The matching folder is taken out of the list, so it appears only as
                // StartUpFileStructure.
                files.StartUpFileStructure = startUpElement;
                files.cTubeFileStructure.Remove(startUpElement);
            }

            // A start-up element without a server path is dropped, leaving StartUpFileStructure
            // null for callers.
            if (files.StartUpFileStructure.ServerPath == null)
                files.StartUpFileStructure = null;
            return files;
        }
    }
}
