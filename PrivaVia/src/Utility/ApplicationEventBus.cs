/*
 * Finds every class implementing the listener type in the given assemblies, creates each through
 * the dependency container, groups the instances by ApplicationInitLevel, then calls a named
 * public method taking one IArgs on each, lowest level first. The static Invoke overloads build a
 * bus just for the call, and the name-based overloads load assemblies, logging and skipping
 * failures, before passing them on. Within one level, calls follow assembly order and then
 * GetTypes order. An exception from any listener stops the run.
 */
using PrivaVia.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PrivaVia.Utility
{
  /// <summary>
  /// Event bus for aggregating and executing events on "listener" objects in supplied assemblies.
  /// </summary>
  public partial class ApplicationEventBus
  {
    private static ILog logger = LogManager.GetLogger(typeof(ApplicationEventBus));

    /// <summary>
    /// Both registers and resolves listener types during scanning.
    /// </summary>
    private IDependencyContainer ObjectContainer { get; set; }

    public ApplicationEventBus(IDependencyContainer container)
    {
      ObjectContainer = container;
    }

    public static void Invoke<T>(string assemblyName, IDependencyContainer container, string methodName, IArgs args) where T : IListener
    {
      ApplicationEventBus bus = new ApplicationEventBus(container);
      bus.Invoke<T>(new string[] { assemblyName }, methodName, args);
    }

    public static void Invoke<T>(Assembly a, IDependencyContainer container, string methodName, IArgs args = null) where T : IListener
    {
      ApplicationEventBus bus = new ApplicationEventBus(container);
      bus.Invoke<T>(new Assembly[] { a }, methodName, args);
    }

    public void Invoke<T>(string assemblyName, string methodName, IArgs args) where T : IListener
    {
      Invoke<T>(new string[1] { assemblyName }, methodName, args);
    }

    public void Invoke<T>(IEnumerable<string> assemblyNames, string methodName, IArgs args) where T : IListener
    {
      List<Assembly> assemblies = new List<Assembly>();

      foreach (var assemblyName in assemblyNames)
      {
        try
        {
          // A name that fails to load is logged and skipped, so that assembly simply contributes
          // no listeners.
          assemblies.Add(Assembly.Load(assemblyName));
        }
        catch (System.IO.FileLoadException fileLoadEx)
        {
          logger.Error("Could not load assembly " + assemblyName + ".", fileLoadEx);
          logger.Debug(fileLoadEx.FusionLog);
        }
        catch (Exception ex)
        {
          logger.Error("Could not load assembly " + assemblyName + ".", ex);
        }
      }

      Invoke<T>(assemblies, methodName, args);
    }

    /// <summary>
    /// Initialize the bus with new objects of type T and then invoke method.
    /// </summary>
    /// <param name="assemblies">Assemblies to search for type used for initialization.</param>
    /// <param name="methodName">Method to invoke multicast on</param>
    /// <param name="args">Argument object relayed to all listeners</param>
    public void Invoke<T>(IEnumerable<Assembly> assemblies, string methodName, IArgs args) where T : IListener
    {
      try
      {
        // Index is level plus 10, so level -10 maps to slot 0 and 10 to slot 20; a level outside
        // that range throws IndexOutOfRangeException in CreateListenerInstances, which the catch
        // below does not handle.
        List<T>[] handlers = new List<T>[21]; // Hardcoded 21 callbacks. Covering priorities -10 to 10
        foreach (Assembly assembly in assemblies)
        {
          CreateListenerInstances(assembly, handlers);
        }

        // Slots are walked in index order so lower init levels run first; levels with no listeners
        // stay null and are skipped.
        foreach (List<T> handlerList in handlers)
        {
          if (handlerList == null)
            continue;

          foreach (T instance in handlerList)
          {
            Type t = instance.GetType();
            MethodInfo[] minfos = t.GetMethods(BindingFlags.Public | BindingFlags.Instance);

            // The name match is exact and case-sensitive, and inherited public methods are
            // included.
            foreach (MethodInfo mi in minfos.Where(m => m.Name == methodName))
            {
              // Invoke method if not overloaded
              ParameterInfo[] pi = mi.GetParameters();
              // The parameter may be IArgs or any type deriving from it; if it is narrower than
              // the supplied args object, mi.Invoke throws and the run aborts.
              if (pi.Length == 1 && typeof(IArgs).IsAssignableFrom(pi[0].ParameterType))
              {
                logger.Debug(string.Format("Invoking {0}.{1}", instance, mi));
                try
                {
                  mi.Invoke(instance, new object[] { args });
                }
                catch (Exception ex)
                {
                  // The wrapped exception propagates, so no later listener or level is called.
                  throw new Exception(String.Format("Invokation of {0} failed with {1}.\n Exception", instance, ex), ex);
                }
              }
              else
              {
                logger.Warn(string.Format("Found method {0}.{1} but the parameters does not match.", instance, mi));
              }
            }
          }
        }
      }
      catch (ReflectionTypeLoadException rtlex)
      {
        // GetTypes raises this when some types fail to load; LoaderExceptions holds one entry per
        // failure.
        logger.Error("Error occured in application initialization", rtlex);
        foreach (var exception in rtlex.LoaderExceptions)
          logger.Error("Got loader exception", exception);

        throw;
      }
    }

    /// <summary>
    /// Create instances of all listeners of type T found in the assembly, grouped by their init level.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="assembly"></param>
    /// <param name="handlers"></param>
    public void CreateListenerInstances<T>(Assembly assembly, List<T>[] handlers) where T : IListener
    {
      logger.Debug(string.Format("Scanning assembly {0} for type {1}.", assembly, typeof(T)));
      Type[] types = assembly.GetTypes();
      foreach (var use_type in types)
      {
        // IsClass excludes interfaces and structs implementing the listener type.
        if (typeof(T).IsAssignableFrom(use_type) && use_type.IsClass)
        {
          logger.Debug(string.Format("Create instance of {0}.", use_type));

          // A type registered earlier keeps its existing registration.
          ObjectContainer.AddComponentIfNotRegistered(use_type, use_type);
          T instance = (T)ObjectContainer.Resolve(use_type);
          // The level is read from the resolved instance, so each new list is created lazily the
          // first time its level appears.
          if (handlers[instance.ApplicationInitLevel + 10] == null)
            handlers[instance.ApplicationInitLevel + 10] = new List<T>();
          handlers[instance.ApplicationInitLevel + 10].Add(instance);
        }
      }
    }

    public interface IListener
    {
      /// <summary>
      /// Must lie within -10 to 10; it selects the slot and so the call order.
      /// </summary>
      int ApplicationInitLevel { get; }
    }

    /// <summary>
    /// Argument object relayed to all listeners.
    /// </summary>
    public interface IArgs
    {
    }
  }
}
