using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Castle.MicroKernel.Registration;
using DigitalMail.Messages;
using OutputManager.Messages;
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using PrivaVia.Castle;
using PrivaVia.DBAppSettings;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using Rebus.Handlers;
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
            // The settings table: the config file's settings, as a program without a server reads them.
            ObjectContainer.Instance.Register(Component.For<IDBAppSettingsWrapper>().Instance(Settings));
            // The server's user service and shared settings, which it registers before anything resolves them.
            ObjectContainer.Instance.Register(Component.For<ICurrentUserService>().ImplementedBy<CurrentUserService>(),
                Component.For<ISharedSettingsService>().ImplementedBy<SharedSettingsService>());
            // Before any test starts the bus, which registers the library's handlers after it.
            ObjectContainer.Instance.Register(Component.For<IHandleMessages<SendToDigitalMailReply>, IHandleMessages<SendToRemotePrintReply>>()
                .ImplementedBy<OutputManager.DispatchBusTests.ReplyCatcher>().Named(nameof(OutputManager.DispatchBusTests)).LifestyleTransient());
        }

        internal static readonly TestSettings Settings = new TestSettings();
    }

    /// <summary>The config file's app settings (App.config), with the values a test sets over them (a local server's address).</summary>
    internal sealed class TestSettings : IDBAppSettingsWrapper
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string GetDBAppSettingValue(string name, string targetKey) =>
            Values.TryGetValue(name, out var value) ? value : new AppSettingToDBAppSettingWrapper().GetDBAppSettingValue(name, targetKey);

        public DBAppSettingLight GetDBAppSetting(string name, string targetKey) =>
            GetDBAppSettingValue(name, targetKey) is string value ? new DBAppSettingLight { Name = name, Value = value, TargetKey = targetKey } : null;
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
