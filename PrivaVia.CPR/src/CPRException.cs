using System;
using System.Runtime.Serialization;

namespace PrivaVia.CPR
{
  /// <summary>
  /// Represents a CPR error that occured while accesing the CPR register.
  /// </summary>
  [Serializable()]
  public class CPRException : ApplicationException
  {
    /// <summary>
    /// Until set, this holds Undefined, the first enum member and so the default value 0.
    /// </summary>
    private Error _description;

    /// <summary>
    /// Description and status of error that has occured.
    /// </summary>
    public Error Description
    {
      get { return _description; }
      // The public setter lets the cause be changed after the exception is constructed.
      set { _description = value; }
    }

    /// <summary>
    /// Creates a new Cpr Exception
    /// </summary>
    /// <param name="message">Message</param>
    public CPRException(string message) : base(message)
    {
      // Without a given cause, the error is classed as Undefined so handlers can tell an unknown
      // cause from a specific one.
      Description = Error.Undefined;
    }

    /// <summary>
    /// Creates a new Cpr Exception
    /// </summary>
    /// <param name="err">Description and status of error that has occured.</param>
    /// <param name="message">Message</param>
    public CPRException(Error err, string message) : base(message)
    {
      // Stored as given with no range check, so a cast integer outside the named members is kept
      // as is.
      Description = err;
    }

    /// <summary>
    /// Creates a new Cpr Exception
    /// </summary>
    /// <param name="info">Serialization info</param>
    /// <param name="context">Context of the serialization</param>
    protected CPRException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    /// <summary>
    /// Verification error. 
    /// </summary>
    public enum Error
    {
      /// <summary>
      /// Unknown problem
      /// </summary>
      Undefined,
      /// <summary>
      /// Connection to verification service not possible, or dropped during communication.
      /// </summary>
      Connection,
      /// <summary>
      /// Verification service returned no exception, but also no result.
      /// </summary>
      NoResult,
      /// <summary>
      /// The status was not good in the verification request.
      /// </summary>
      Status,
      /// <summary>
      /// The password has expired.
      /// </summary>
      PasswordExpired,
      /// <summary>
      /// The password used for the current user was wrong
      /// </summary>
      WrongPassword,
      /// <summary>
      /// The account has been blocked
      /// </summary>
      AccountBlocked
    }
  }
}
