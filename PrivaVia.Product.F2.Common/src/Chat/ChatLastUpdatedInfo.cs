/*
 * Records when item Id was last updated and by whom. Its parameterless constructor is public and
 * carries no obsolete marker.
 */
namespace PrivaVia.Product.F2.Common.Chat
{
	public class ChatLastUpdatedInfo
	{
		public long Id { get; set; }
		public DateTime LastUpdated { get; set; }
		public string LastUpdatedByUserName { get; set; }

		public ChatLastUpdatedInfo()
		{
		}

		public ChatLastUpdatedInfo(long id, DateTime lastUpdated, string lastUpdatedByUserName)
		{
			Id = id;
			LastUpdated = lastUpdated;
			LastUpdatedByUserName = lastUpdatedByUserName;
		}
	}
}
