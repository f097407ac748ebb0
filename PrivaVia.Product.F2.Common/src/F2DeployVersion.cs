/*
 * Builds the server's four-part version from fixed main, sub and release numbers plus a patch
 * number taken from a change-list string, and checks a client's version string against it. The
 * minimum client version equals the server version, so only a client whose parsed version matches
 * passes.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    public static class F2DeployVersion
    {
        public const int BuiltFromMainVersionNumber = 12;

        private const int mainVersionNumber = 24;
        private const int subVersionNumber = 10;
        private const int releaseVersionNumber = 25;

        private static string changeList = "10250";

        private static IEnumerable<int> VersionSequence
        {
            get
            {
                yield return mainVersionNumber;
                yield return subVersionNumber;
                yield return releaseVersionNumber;
                yield return PatchVersionNumber;
            }
        }

        /// <summary>
        /// Strips '$' and 'Change: ' from the change list before parsing, then keeps the value
        /// below 65536: 10250 stays 10250, while 70000 would become 4464.
        /// </summary>
        public static int PatchVersionNumber => int.Parse(changeList.Replace("$", "").Replace("Change: ", "")) % (1 << 16);
        /// <summary>
        /// Joins the four parts, giving 24.10.25.10250 with the values shown.
        /// </summary>
        public static string VersionString => string.Join(".", VersionSequence);
        public static string MinimumClientVersionString => VersionString;

        public static System.Version Version => new System.Version(VersionString);
        public static System.Version MinimumClientVersion => new System.Version(MinimumClientVersionString);
        
        public static void VerifyClientVersion(string clientVersion, out bool restartRequired)
        {
            var localize = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

            restartRequired = false;

            bool tmpDllsAreNotUsed = true;
            // Equal strings return at once; otherwise the client string is parsed and compared
            // with the minimum, an older client getting the upgrade message and a newer one the
            // mismatch message.
            if (VersionString != clientVersion)
            {
                var clientVersionCompareToMinimum = new System.Version(clientVersion).CompareTo(MinimumClientVersion);
                if (clientVersion == null | clientVersionCompareToMinimum < 0)
                {
                    throw new WrongClientVersion(localize("F2 server have been upgraded\nYou have to upgrade the client to version: '{0}'"),
                                                 VersionString);
                }
                else if (clientVersionCompareToMinimum > 0)
                {
                    throw new WrongClientVersion(localize("The F2 client version does not match the server. Please use version '{0}'."),
                                                 VersionString);
                }
                else
                {
                    // Reached when the strings differ but parse to the same version, for example a
                    // patch written as 010250.
                    restartRequired = true;
                }

            }
        }
    }
}
