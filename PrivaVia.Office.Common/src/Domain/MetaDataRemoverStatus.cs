namespace PrivaVia.Office.Common.Domain
{
    /// <summary>
    /// Values are numbered explicitly, so changing a number changes what existing stored or
    /// compared values mean. Unhandled is 0, which is also the enum's default value. Only Unhandled
    /// and Cleaning describe an entry still waiting or in progress; the rest record an outcome.
    /// </summary>
    public enum MetaDataRemoverStatus
    {
        /// <summary>
        /// Default status for new entries.
        /// </summary>
        Unhandled = 0,

        /// <summary>
        /// Denotes that a remover has picked up the entry and is cleaning it.
        /// </summary>
        Cleaning = 1,
        /// <summary>
        /// Denotes that the service has ignored the cleaning of metadata, e.g. due to new version.
        /// </summary>
        Ignored = 2,
        /// <summary>
        /// Denotes that office metadata has been cleaned from file.
        /// </summary>
        MetadataRemoved = 3,

        /// <summary>
        /// Denotes that the service does not support cleaning of metadata for the file type.
        /// </summary>
        UnsupportedFiletype = 4,

        /// <summary>
        /// Denotes that the cleaning attempt has timed out.
        /// </summary>
        TimeOut = 5,

        /// <summary>
        /// Denotes that the file is protected against writes.
        /// </summary>
        ReadOnly = 6,

        /// <summary>
        /// Denotes that the file is encrypted or requires a password.
        /// </summary>
        PasswordProtected = 7,
        /// <summary>
        /// Denotes that the file could not be accessed, e.g. blocked by Anti-Virus.
        /// </summary>
        Blocked = 8,
        /// <summary>
        /// Denotes that the remover encountered an exception.
        /// </summary>
        UnknownError = 9
    }
}
