using System.Security.Cryptography;
using System.Text;

namespace PrivaVia.Utility
{
  /// <summary>
  /// Random passwords from a cryptographic random source, of letters and digits that are not
  /// easily mistaken for each other when read aloud or typed (no 0/o, 1/l/i).
  /// </summary>
  public class PasswordGenerator
  {
    private const string Characters = "abcdefghjkmnpqrstuvwxyz23456789";
    private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

    public string GetRandomPassword(int length)
    {
      var bytes = new byte[length];
      lock (_random)
        _random.GetBytes(bytes);
      var password = new StringBuilder(length);
      foreach (var b in bytes)
        password.Append(Characters[b % Characters.Length]);
      return password.ToString();
    }
  }
}
