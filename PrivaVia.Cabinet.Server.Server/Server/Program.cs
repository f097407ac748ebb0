using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Threading;
using PrivaVia.Cabinet.Server;
using PrivaVia.Rebus;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Host
{
    /// <summary>
    /// Starts the application server: the start-up of ApplicationStarter (logging, settings,
    /// localization, database statics, domain events, container and the application listeners),
    /// then the bus, as the server does; runs until Ctrl+C or the end of standard input, then stops.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The host hands its settings on first: the start-up's static settings read them as soon as it is compiled.
            AppSettingsProvider.Initialize(ConfigurationManager.AppSettings);
            var starter = new ApplicationStarter("PrivaVia.Server", RebusTransactionHandlingType.AutomaticTransactionForAllMessageHandlers);
            try
            {
                starter.Start(null, startRebus: false);
            }
            catch (Exception e) when (e.GetBaseException() is SqlException)
            {
                Console.Error.WriteLine("The application server could not reach its SQL Server database (the connectionString setting): " + e.GetBaseException().Message);
                return 1;
            }
            ApplicationStarter.ExecuteWithErrorHandling(() =>
                BusDriver.Start(context => new RebusUnitOfWorkForDBHandler(RebusTransactionHandlingType.AutomaticTransactionForAllMessageHandlers, context), false));
            Console.WriteLine("The application server is started; Ctrl+C or the end of input stops it.");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();

            starter.Stop();
            Console.WriteLine("The application server is stopped.");
            return 0;
        }
    }
}
