using System;

namespace PrivaVia.F2.SelfService.Common.Validation
{
  /// <summary>
  /// Annotates a property of a record, specifying which properties of the used record is required
  /// </summary>
  [AttributeUsage(AttributeTargets.Property, AllowMultiple=false)]
	public class UsedRecordPropertiesAttribute : Attribute
	{
		/// <summary>
		/// The constructor without arguments sets an empty array rather than null, so readers can
		/// loop over it without a null check.
		/// </summary>
		public string[] UsedRecordProperties { get; set; }

		public UsedRecordPropertiesAttribute(string[] usedRecordProperties)
		{
			UsedRecordProperties = usedRecordProperties;
		}

		public UsedRecordPropertiesAttribute()
		{
			UsedRecordProperties = new string[0];
		}
	}
}
