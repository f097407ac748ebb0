/*
 * Contract for registering named file resources per process, loading them as a typed list or an
 * untyped object, and signalling when cached content is cleared.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common.Resources
{
    public interface IResourceRepository
    {
        void InitializeFile(string name, string processName, string typeName, string[] properties, string[] propertyTypes, object[] propertyDefaults, string location, string[] format);
        List<T> LoadAndSliceFile<T>(string name, string processName) where T : new();
        object LoadAndSliceFile(string name, string processName);
        event EventHandler CacheCleared;

    }
}
