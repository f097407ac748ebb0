/*
 * Exception for a user that cannot be found. It only passes its message on and adds no state.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Database.Generic.LoggingProvider;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ApprovalProcess.AdministratorApproval;

namespace PrivaVia.Cabinet.Server.Server.Users
{	
	public class UnknownUserException : ApplicationException
	{
		public UnknownUserException(string msg) : base(msg)
		{
		}
	}

}
