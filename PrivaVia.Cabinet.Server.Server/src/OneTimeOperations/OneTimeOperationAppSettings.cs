using PrivaVia.Utility;
using System;

namespace PrivaVia.Cabinet.Server.Server.OneTimeOperations
{
	public class OneTimeOperationAppSettings
	{
		/// <summary>
		/// The time between the cleanup processes are started.
		/// </summary>
		public static readonly AppSetting<TimeSpan> OneTimeOperationCleanupPeriod = new AppSetting<TimeSpan>("OneTimeOperationCleanupPeriod", TimeSpan.FromHours(1));
	}
}
