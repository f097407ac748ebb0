using System;
using System.Collections.Generic;
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common.CPR;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
	/// <summary>
	/// The server's CPR lookups: checks the number, then starts the CPR facade from the CPR
	/// settings and the stored integration password. Stand-in for the register itself: the
	/// repository holds no client for the CPR register service, so once started, a lookup
	/// reports in ErrorMessage that the register cannot be reached.
	/// </summary>
	public class F2OrganizationCPRService : IF2OrganizationCPRService
	{
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		public GetDataFromCPRDTO GetDataFromCPR(GetDataFromCPRArgs args)
		{
			var retVal = new GetDataFromCPRDTO { CPR = args.CPR };
			if (!CPRUtility.ValidateCPR(args.CPR))
				retVal.ErrorMessage = _("Invalid CPR/CVR: {0}", args.CPR);
			else
				retVal.ErrorMessage = LookupError();
			return retVal;
		}

		public FindCPRFromAddressDTO FindCPRFromAddress(FindCPRFromAddressArgs args)
		{
			return new FindCPRFromAddressDTO
			{
				SearchName = args.Name,
				SearchAddress = args.Address,
				SearchPostalCode = args.PostalCode,
				Results = new List<CPRResultDTO>(),
				ErrorMessage = LookupError()
			};
		}

		private static string LookupError()
		{
			try
			{
				PrivaVia.Castle.ObjectContainer.Instance.Resolve<ICPRFacade>().Initialize(new InitializeCPRFacadeArgs
				{
					LoginUri = CPRAppSettings.ServicesLoginUri.Value,
					QueryUri = CPRAppSettings.ServicesQueryUri.Value,
					UserId = CPRAppSettings.ServicesUserId.Value,
					Password = PrivaVia.Castle.ObjectContainer.Instance.Resolve<ICPRIntegrationStatusHandler>().GetPassword()
				});
			}
			catch (Exception ex)
			{
				return _("The CPR register could not be reached: {0}", ex.Message);
			}
			return _("The CPR register could not be reached: no client for the CPR register service is installed.");
		}
	}
}
