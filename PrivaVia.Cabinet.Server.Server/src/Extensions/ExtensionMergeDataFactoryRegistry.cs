/*
 * Registry that maps a process name to its merge data factory, with registration and lookup
 * serialized by a lock.
 */
using System.Collections.Generic;
using log4net;
using PrivaVia.CaseManagement.Extensibility.Server;

namespace PrivaVia.Cabinet.Server.Server.Extensions
{
    public class ExtensionMergeDataFactoryRegistry : IExtensionMergeDataFactoryRegistry
    {
        private static ILog Logger = LogManager.GetLogger(typeof(ExtensionMergeDataFactoryRegistry));
        /// <summary>
        /// The lock is static, so every registry instance shares it even though each instance has
        /// its own dictionary.
        /// </summary>
        private static object ThreadLock = new object();

        private Dictionary<string, IExtensionMergeDataFactory> Factories { get; set; } = new Dictionary<string, IExtensionMergeDataFactory>();

        public void Register(string processName, IExtensionMergeDataFactory factory)
        {
            lock (ThreadLock)
            {
                Logger.Debug($"Register merge data factory {factory.GetType()}");
                // Registering the same processName again replaces the earlier factory.
                Factories[processName] = factory;
            }
        }

        /// <summary>
        /// Returns null when nothing is registered for processName. The key test and the read
        /// happen under the same lock.
        /// </summary>
        public IExtensionMergeDataFactory GetOptionalFactoryFor(string processName)
        {
            lock (ThreadLock)
            {
                if (Factories.ContainsKey(processName))
                    return Factories[processName];

                return null;
            }
        }
    }
}
