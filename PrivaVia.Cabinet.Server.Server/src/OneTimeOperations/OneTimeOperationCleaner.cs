/*
 * Runs the OneTimeOperation cleanup on a timer and keeps at most one running instance in the
 * static Singleton slot. Both public start methods go through StartWith_Period_Now_Lifetime, which
 * stops and disposes any earlier instance before creating the new one. On each tick a fresh
 * DBHandler and service are built, and rows older than the lifetime are deleted.
 */
using PrivaVia.PeriodicTasks;
using log4net;
using System;

namespace PrivaVia.Cabinet.Server.Server.OneTimeOperations
{
	public class OneTimeOperationCleaner : IDisposable
	{
		static private OneTimeOperationCleaner Singleton { get; set; }

		private readonly IDisposable PeriodicAction;

		private OneTimeOperationCleaner(
			TimeSpan cleanupPeriod,
			Func<DateTime?> nowFunc,
			Func<TimeSpan?> lifetimeFunc)
		{
			// Null delegates are replaced with ones returning null, so Cleanup falls back to
			// DateTime.Now and its five-day lifetime.
			nowFunc ??= () => null;
			lifetimeFunc ??= () => null;

			this.PeriodicAction = PeriodicTask.Start(
				periodicAction: () =>
					{
						var db = new Database.DBHandler();
						var service = new OneTimeOperationService(db);
						service.Cleanup(nowFunc(), lifetimeFunc());
					},
				cleanupPeriod < TimeSpan.FromMinutes(1) ? cleanupPeriod : TimeSpan.FromMinutes(1),
				cleanupPeriod);
		}

		public void Dispose()
		{
			this.PeriodicAction.Dispose();
		}

		static public void Stop()
		{
			OneTimeOperationCleaner.Singleton?.Dispose();
			OneTimeOperationCleaner.Singleton = null;
		}

		static public void StartWithPeriod(TimeSpan cleanupPeriod)
		{
			OneTimeOperationCleaner.StartWith_Period_Now_Lifetime(cleanupPeriod, null, null);
		}

		static public void StartWith_Period_Now_Lifetime(
			TimeSpan cleanupPeriod,
			Func<DateTime?> nowFunc,
			Func<TimeSpan?> lifetimeFunc)
		{
			// Stopping first means a repeated start never leaves an earlier timer running
			// alongside the new one.
			OneTimeOperationCleaner.Stop();

			OneTimeOperationCleaner.Singleton = new OneTimeOperationCleaner(cleanupPeriod, nowFunc, lifetimeFunc);
		}
	}
}
