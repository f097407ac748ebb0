/*
 * Begins the fluent definition of a DBAppSetting: New keeps only the key, and AndDefaultValue
 * fixes the value type T from its argument and hands key and default to a DBAppSettingBuilder<T>,
 * which collects the rest.
 */
namespace PrivaVia.DBAppSettings
{
	/// <summary>
	/// Starts a DBAppSetting built step by step:
	/// DBAppSettingFactory.New(key).AndDefaultValue(value).WithDescription(...).RestrictedAs(...).Grouped(...).
	/// </summary>
	public class DBAppSettingFactory
	{
		private readonly string appSettingKey;

		private DBAppSettingFactory(string appSettingKey)
		{
			this.appSettingKey = appSettingKey;
		}

		public static DBAppSettingFactory New(string appSettingKey) => new DBAppSettingFactory(appSettingKey);

		public DBAppSettingBuilder<T> AndDefaultValue<T>(T defaultValue) => new DBAppSettingBuilder<T>(appSettingKey, defaultValue);
	}
}
