namespace PrivaVia.CMail
{
    public static partial class CMailMail
    {
        /// <summary>
        /// A copy of the mail in a folder of another store. No store can take in a mail from
        /// outside (ICMFolder has no way to add one), so no copy is made and null comes back:
        /// MoveAcrossStore then leaves the mail where it is.
        /// </summary>
        public static ICMMail CopyAcrossStore(this ICMMail mail, ICMFolder dstFolder)
        {
            return null;
        }
    }
}
