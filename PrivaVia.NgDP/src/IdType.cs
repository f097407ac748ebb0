/*
 * Reads a sender's idType text as an enum value, matching names case-insensitively; unknown or
 * null text makes Enum.Parse throw.
 */
using Dk.Digst.Digital.Post.Memolib.Model;
using System;

namespace PrivaVia.NgDP
{
   public enum IdType { CPR, CVR, Andet }

    public static class SenderExtensions
    {
        public static IdType GetIdType(this Sender sender) =>   (IdType) Enum.Parse(typeof(IdType), sender.idType, true);
    }
}
