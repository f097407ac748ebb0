using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.DBAppSettings
{
	/// <summary>
	/// Collects the parts of a DBAppSetting (see DBAppSettingFactory); the setting is made when the
	/// builder is assigned to a DBAppSetting.
	/// </summary>
	public class DBAppSettingBuilder<T>
	{
		private readonly string appSettingKey;
		private readonly T defaultValue;
		private string description;
		private List<int> privileges = new List<int>();
		private List<DBAppSettingGroupEnum> groups = new List<DBAppSettingGroupEnum>();
		private readonly List<DBAppSettingFlagEnum> flags = new List<DBAppSettingFlagEnum>();

		public DBAppSettingBuilder(string appSettingKey, T defaultValue)
		{
			this.appSettingKey = appSettingKey;
			this.defaultValue = defaultValue;
		}

		public DBAppSettingBuilder<T> WithDescription(string description)
		{
			this.description = description;
			return this;
		}

		public DBAppSettingBuilder<T> RestrictedAs(params DBAppSettingPrivileges[] privileges)
		{
			this.privileges = privileges.Select(p => (int)p).ToList();
			return this;
		}

		public DBAppSettingBuilder<T> Grouped(params DBAppSettingGroupEnum[] groups)
		{
			this.groups = groups.ToList();
			return this;
		}

		public DBAppSettingBuilder<T> Flagged(params DBAppSettingFlagEnum[] flags)
		{
			this.flags.AddRange(flags);
			return this;
		}

		/// <summary>Clients read the setting too.</summary>
		public DBAppSettingBuilder<T> SetClientSide() => Flagged(DBAppSettingFlagEnum.ClientSetting);

		/// <summary>The application's own settings file may give the value.</summary>
		public DBAppSettingBuilder<T> OverridedByAppSettingsJson() => Flagged(DBAppSettingFlagEnum.EnvironmentSetting);

		public static implicit operator DBAppSetting<T>(DBAppSettingBuilder<T> builder) =>
			new DBAppSetting<T>(builder.appSettingKey, builder.defaultValue, builder.description, builder.privileges, builder.groups, builder.flags);
	}
}
