/*
 * Exposes setting data and runtime information as untyped Hashtables.
 */
using System.Collections;

namespace PrivaVia.DBAppSettings
{
	public interface IDBAppSettingsInfo
	{
		Hashtable DBAppSettingsRuntimeInfo { get; }
		Hashtable DBAppSettings { get; }

	}
}
