using System;

namespace PrivaVia.Base
{
  /// <summary>
  /// Utility class for all things identification.
  /// </summary>
  public class IdentityUtil
  {
    /// <summary>
    /// Extract UserName and Domain from an incoming user name
    /// which may be delimited by a backslash.
    /// </summary>
    /// <param name="fullUserName">Input fully delimited string.</param>
    /// <param name="userName">Out username extracted from <paramref name="fullUserName"/>.</param>
    /// <param name="domain">Out domain extracted from <paramref name="fullUserName"/>.</param>
    public static void ExtractUserNameAndDomain(string fullUserName,
      out string userName, out string domain)
    {
      if (string.IsNullOrEmpty(fullUserName))
      {
        userName = null;
        domain = null;
      }
      else
      {
        // Only the first backslash splits; "a\b\c" gives domain "a" and user name "b\c".
        int delimPos = fullUserName.IndexOf("\\", StringComparison.Ordinal);
        if (delimPos < 0)
        {
          // no delimiter
          userName = fullUserName;
          domain = null;
          return;
        }

        // A leading backslash gives no domain; "\bob" yields user name "bob".
        if (delimPos == 0)
        {
          // invalid way to delimit or first character is \
          userName = fullUserName.Substring(delimPos + 1);
          domain = null;
          return;
        }

        userName = fullUserName.Substring(delimPos + 1);
        domain = fullUserName.Substring(0, delimPos);
      }
    }
  }
}
