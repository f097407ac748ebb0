/*
 * Maps a configured text to a MailServerTypes value.
 */
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common.MailQueue
{
   public class MailQueueUtility
   {
      public static MailServerTypes ResolveMailServerType(string mailServerType)
      {
         MailServerTypes mailServerTypeToReturn;

         // Enum.TryParse here is case-sensitive and also accepts numeric text; on failure the
         // exception lists every enum name, so the bad setting can be corrected.
         if (Enum.TryParse<MailServerTypes>(mailServerType, out mailServerTypeToReturn))
         {
            return mailServerTypeToReturn;
         }
         else
         {
            string possibleDefinitions = String.Join(", ", Enum.GetNames(typeof(MailServerTypes)));
            throw new ApplicationException("Unknown mailservertype: " + mailServerType + ". Supported values are: " + possibleDefinitions);
         }
      }
   }
}
