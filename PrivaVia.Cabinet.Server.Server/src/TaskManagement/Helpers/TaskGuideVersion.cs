/*
 * Maps stored task guide version strings to ordinals so that features can be tested by version.
 * TimeOfVersion turns a string into its position in VersionEnum. SupportsFeature first rejects
 * unknown strings, then answers each feature either by an exact version match or by comparing
 * ordinals.
 */
using System;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers
{
    public static class TaskGuideVersion
    {
        public static string CurrentVersion => Version4;

        private static string Version0LayoutXml = "0LayoutXml";
        /// <summary>
        /// Version 1 is stored as null, so a null version string counts as version 1 rather than as
        /// unknown.
        /// </summary>
        private static string Version1 = null;
        private static string Version2 = "2";
        private static string Version3 = "3";
        private static string Version4 = "4";

        private static string ValidVersionsString = $"null, '{Version0LayoutXml}', '{Version2}', or '{Version3}'";

        /// <summary>
        /// Returns the VersionEnum position from 0 to 4, or -1 for any other string; "3" gives 3
        /// and null gives 1.
        /// </summary>
        private static int TimeOfVersion(string version)
        {
            if (version == Version0LayoutXml) return (int) VersionEnum.Version0LayoutXml;
            if (version == Version1) return (int) VersionEnum.Version1;
            if (version == Version2) return (int) VersionEnum.Version2;
            if (version == Version3) return (int) VersionEnum.Version3;
            if (version == Version4) return (int) VersionEnum.Version4;
            return -1;
        }

        /// <summary>
        /// Ordinal checks rely on VersionEnum listing versions oldest first. For
        /// UseGroupReferencesForVisibility, "0LayoutXml" gives 0 &lt; 3 and returns true, while "3"
        /// gives 3 &lt; 3 and returns false. UsePregeneratedXaml holds only for null or "2".
        /// </summary>
        public static bool SupportsFeature(string version, FeatureType feature)
        {
            if (TimeOfVersion(version) == -1)
            {
                throw new ArgumentException("Unknown task guide version: '" + version + "'. The version information is stored in the database in TaskGuide.Version. Valid version values are: " + ValidVersionsString);
            }
            else if (feature == FeatureType.BindingToDynamicObjectsInXaml) return version == Version2;
            else if (feature == FeatureType.UsePregeneratedXaml) return version == Version1 || version == Version2;
            else if (feature == FeatureType.UseGroupReferencesForVisibility) return TimeOfVersion(version) < TimeOfVersion(Version3);
            else if (feature == FeatureType.AllowVariantIdentifiersInVariants) return TimeOfVersion(version) >= TimeOfVersion(Version3);
            else if (feature == FeatureType.DocumentDefaultReadonlyFalse) return TimeOfVersion(version) >= TimeOfVersion(Version4);
            else throw new ArgumentException("Unknown task guide feature: '" + feature.ToString() + "'");
        }

        public enum FeatureType
        {
            BindingToDynamicObjectsInXaml,
            UsePregeneratedXaml,
            UseGroupReferencesForVisibility,
            AllowVariantIdentifiersInVariants,
            DocumentDefaultReadonlyFalse
        }

        private enum VersionEnum
        {
            Version0LayoutXml,
            Version1,
            Version2,
            Version3,
            Version4
        }
    }
}
