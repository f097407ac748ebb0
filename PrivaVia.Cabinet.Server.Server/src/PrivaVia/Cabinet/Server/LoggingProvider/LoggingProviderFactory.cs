/*
 * Keeps a static map from relation names to provider types; Construct creates a new provider of
 * the registered type on each call and sets its user.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Database.Generic.LoggingProvider;
using System;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.LoggingProvider
{
	public abstract class LoggingProviderEsdhBase : LoggingProviderBase
	{
		public EsdhUserInfo LoggedUser { get; set; }
	}

	public class LoggingProviderFactory
	{
		private static Dictionary<string, Type> loggingProviders = new Dictionary<string, Type>();

		public static void RegisterLoggingProvider<T>(string relation) where T : LoggingProviderEsdhBase
		{
			// Registering the same relation again replaces the earlier type.
			loggingProviders[relation] = typeof(T);
		}

		public static LoggingProviderEsdhBase Construct(string relation, EsdhUserInfo uinf)
		{
			// An empty or unregistered relation yields null, so callers must handle having no
			// provider.
			if (string.IsNullOrEmpty(relation)) return null;
			Type logTypeClass;
			if (loggingProviders.TryGetValue(relation, out logTypeClass))
			{
				// The type needs a public parameterless constructor or Activator throws.
				var loggingProvider = (LoggingProviderEsdhBase)Activator.CreateInstance(logTypeClass);
				loggingProvider.LoggedUser = uinf;
				return loggingProvider;
			}
			return null;
		}
	}

}
