using PrivaVia.Cabinet.Server.Server.Extensions.Specification;
using PrivaVia.Castle;
using PrivaVia.Utility;
using static PrivaVia.Utility.ApplicationEventBus;
using log4net;
using System;
using System.Reflection;

namespace PrivaVia.Cabinet.Server.Server.Extensions;

/// <summary>
///     Application event listener registered in rebus-app-listeners.xml.
///     Listens to application events so that we can run event handling-style code on certain repeating points
///     during the applications run-time.
/// </summary>
public class ApplicationListener : IListener
{
    private static ILog Logger = LogManager.GetLogger(typeof(ApplicationListener));

    /// <summary>
    ///     BaseProcess will first process this event before any other components.
    /// </summary>
    public int ApplicationInitLevel => 2;

    /// <summary>
    /// Returns early when no container is set up, so neither handler registration nor extension
    /// loading happens then.
    /// </summary>
    public void ApplicationInit(IArgs args)
    {
        if (DependencyContainer.Container == null)
        {
            // no need to run, no container is set up
            return;
        }

        // This assembly's handlers are registered before any extension runs, so extensions can
        // raise events they handle.
        PrivaVia.Utility.DomainEvents.RegisterAllEventHandlers(new[] { typeof(ApplicationListener).Assembly });
        LoadExtensionAssemblies();
    }

    /// <summary>
    /// Loads each configured extension assembly, registers its handlers and calls its listeners'
    /// init; one bad assembly is logged and the rest still load.
    /// </summary>
    private void LoadExtensionAssemblies()
    {
        Logger.Info("Scanning extension process assemblies.");
        foreach (ExtensionProcessSpecification process in ExtensionProcessSpecificationSet.Instance.Values)
        {
            Logger.DebugFormat("Scanning process '{0}'.", process.ProcessName);
            foreach (ExtensionProcessAssembly assembly in process.Assemblies)
            {
                Logger.DebugFormat("Loading assembly '{0}'.", assembly.Name);
                try
                {
                    var assemblyObject = Assembly.Load(assembly.Name);

                    PrivaVia.Utility.DomainEvents.RegisterAllEventHandlers(new[] { assemblyObject });

                    ApplicationEventBus.Invoke<IListener>(assemblyObject, ObjectContainer.PrivaViaInstance, nameof(ApplicationInit));
                    Logger.DebugFormat("Done loading '{0}'.", assembly.Name);
                }
                catch (ReflectionTypeLoadException rex)
                {
                    Logger.Error($"Failed to load assembly. Got error {rex.Message}.", rex);
                    // LoaderExceptions gives the reason for each type that failed to load.
                    foreach (Exception innerEx in rex.LoaderExceptions)
                    {
                        Logger.Error($"Got LoaderException error {innerEx.Message}.", rex);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error($"Got exception while loading assembly '{assembly.Name}'.", ex);
                }
            }
        }
    }
}
