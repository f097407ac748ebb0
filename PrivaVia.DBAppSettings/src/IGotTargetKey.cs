/*
 * Marks types that carry a settable, nullable target key.
 */
namespace PrivaVia.DBAppSettings
{
	public interface IGotTargetKey
	{
        string? TargetKey { get; set; }
	}
}
