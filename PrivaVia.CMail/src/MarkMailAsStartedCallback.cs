/*
 * Callback delegate types: one reports a mail failure with its exception, and one marks a mail as
 * started and returns a bool.
 */
using System;

namespace PrivaVia.CMail
{
    public delegate void MailFailureDelegate(Exception exception, string uniqueId, string sessionUniqueId, string subject, string mailBox);
    public delegate bool MarkMailAsStartedDelegate(string uniqueId, string sessionUniqueId, string subject, string mailBox);
}
