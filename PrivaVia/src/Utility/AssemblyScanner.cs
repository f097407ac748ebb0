using System;
using System.Reflection;

namespace PrivaVia.Utility
{
  /// <summary>
  /// Scans an assembly for types that instance of a specified type and then executes a provided method on all instances in the assembly.
  /// </summary>
  public static class AssemblyScanner
  {
    public static void ScanAndExecute(string assemblyName, Type typeToScanFor, string methodToExecute)
    {
      // Load failures propagate to the caller here instead of being logged and skipped.
      Assembly assembly = Assembly.Load(assemblyName);
      ScanAndExecute(assembly, typeToScanFor, methodToExecute);
    }

    public static void ScanAndExecute(Assembly assembly, Type typeToScanFor, string methodToExecute)
    {
      // Hitta alla typer som instansierar interfacet
      Type[] ts = assembly.GetTypes();

      foreach (var use_type in ts)
      {
        // The scanned type itself, abstract classes and interfaces are excluded.
        if (typeToScanFor.IsAssignableFrom(use_type) && use_type != typeToScanFor && !use_type.IsAbstract && !use_type.IsInterface)
        {
          // Creating an instance by full name requires a public parameterless constructor.
          object testClassInstance = assembly.CreateInstance(use_type.FullName);
          // The method must take no parameters, because it is invoked with an empty argument
          // array. An overloaded name makes GetMethod throw AmbiguousMatchException.
          MethodInfo method = use_type.GetMethod(methodToExecute);
          method.Invoke(testClassInstance, new object[] { });
        }
      }
    }
  }
}
