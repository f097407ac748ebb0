using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Castle.MicroKernel.Registration;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;
using Xunit;

// The settings provider and the localizer are process-wide statics that many classes read in their
// type initializers: the tests run one at a time, and start with an empty set of settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivaVia.Tests
{
    internal static class TestSetup
    {
        [ModuleInitializer]
        internal static void Init()
        {
            // The server start test's own domain starts from the server's settings and container.
            if (AppDomain.CurrentDomain.FriendlyName == Server.ServerCoreTests.DomainName)
                return;
            AppSettingsProvider.Initialize(new NameValueCollection());
            // A database setting that finds no cache at its first read never looks for one again.
            ObjectContainer.Instance.Register(Component.For<IDBAppSettingCache>().ImplementedBy<DBAppSettingsCache>());
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
