/*
 * Gives four privilege levels fixed numeric ids, 33 through 36.
 */
namespace PrivaVia.DBAppSettings
{
	public enum DBAppSettingPrivileges
	{
        PrivaViaInstaller = 33,
		PrivaViaSuperSetter = 34,
		PrivaViaSetter = 35,
		F2Setter = 36
	}
}
