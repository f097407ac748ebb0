using System;
using PrivaVia.F2;
using PrivaVia.F2.SelfService.Interface;
using PrivaVia.Database;
using PrivaVia;
using PrivaVia.Product.F2.Common.CPR;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
  /// <summary>
  /// Interface for CPRIntegrationStatusHandler
  /// </summary>
  public interface ICPRIntegrationStatusHandler
  {
    /// <summary>
    /// Gets the CPR Password
    /// </summary>
    string GetPassword();

    /// <summary>
    /// Gets the Changed datetime for CPR
    /// </summary>
    DateTime GetPasswordChanged();

    /// <summary>
    /// Gets the CPR password status
    /// </summary>
    PasswordStatusType GetPasswordStatus();

    /// <summary>
    /// Sets the CPR password
    /// </summary>
    void SetPassword(string password);

    /// <summary>
    /// Sets the CPR password status
    /// </summary>
    void SetPasswordStatus(PasswordStatusType statusType);
  }
	/// <summary>
	/// No explicit values, so these are numbered 0, 1 and 2 in declaration order. Reordering the
	/// members changes any stored values.
	/// </summary>
	public enum PasswordStatusType
	{
		/// <summary>
		/// CPR password is ok
		/// </summary>
		Ok,						
		/// <summary>
		/// CPR password is expired
		/// </summary>
		PasswordExpired,
		/// <summary>
		/// CPR password is wrong (not F2 password)
		/// </summary>
		WrongPassword
	}
}			
