
/*
 * Holds a status code and a message that are set only by the constructor, because both setters are
 * private.
 */
namespace PrivaVia.Cabinet.Server.Server
{
  public class StatusMessage
  {
    public enum StatusCodeType
    {
      NotFound = 0,
      Forbidden = 1,
      Locked = 2,
      Other = 3
    }

    public StatusCodeType StatusCode { get; private set; }

    public string Message { get; private set; }

    public StatusMessage(StatusCodeType status, string message)
    {
      StatusCode = status;
      Message = message;
    }
  }
}
