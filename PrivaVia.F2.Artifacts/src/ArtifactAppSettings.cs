/*
 * Declares the artifact settings: an upload directory keyed by its field name, and a
 * database-backed list of endpoint URLs for uploaded artifacts.
 */
using System.Collections.Generic;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.F2.Artifacts;

public static class ArtifactAppSettings {
        public static readonly AppSetting<string> UploadDir = new AppSetting<string>(nameof(UploadDir));

        /// <summary>
        /// The default passed here is an empty list rather than null.
        /// </summary>
        public static readonly DBAppSetting<List<string>> UploadArtifactEndPointUrls = new(
            nameof(UploadArtifactEndPointUrls),
            new List<string>(),
            "Determines the URL endpoints that the artifact service will send the uploaded artifacts to.",
            33, DBAppSettingGroupEnum.Artifacts
        );
}
