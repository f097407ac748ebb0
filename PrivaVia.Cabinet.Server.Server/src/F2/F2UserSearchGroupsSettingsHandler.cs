/*
 * Replaces the current user's search group settings as a whole set. A save deletes all of the
 * user's rows, removes duplicate entries and stores only the visible groups, so reads return just
 * the groups marked visible.
 */
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.F2UserSettings;

namespace PrivaVia.Cabinet.Server.Server.F2;

public class F2UserSearchGroupsSettingsHandler
{
	private readonly EsdhUserInfo UserInfo;

	private GenericHandler<F2UserSearchGroupsSettings> Handler { get; set; }

	public F2UserSearchGroupsSettingsHandler(EsdhUserInfo uinf)
	{
		Handler = new GenericHandler<F2UserSearchGroupsSettings>();
		UserInfo = uinf;
	}

	public List<F2UserSearchGroupsSettings> GetSearchGroupsForUser()
	{
		Dictionary<string, object> stringParameters = new Dictionary<string, object> { 
		{
			"@staffId",
			UserInfo.StaffId
		} };
		List<F2UserSearchGroupsSettings> groups = Handler.Read("staffId = @staffId", stringParameters);
		return groups;
	}

	public void SaveSearchGroupsForUser(IEnumerable<F2UserSearchGroupsSettings> searchGroups)
	{
		Dictionary<string, object> stringParameters = new Dictionary<string, object> { 
		{
			"@staffId",
			UserInfo.StaffId
		} };
		// Every stored row for the staff member is removed first, so the input must be the
		// complete set; an empty input leaves none.
		Handler.Delete("staffId = @staffId", stringParameters);
		// Grouping uses the incoming StaffId before it is overwritten below, so two entries for
		// "A" that are both visible but carry staffIds 1 and 2 both survive and both get stored
		// for the current user.
		IEnumerable<F2UserSearchGroupsSettings> searchSettings = from sg in searchGroups
			group sg by new { sg.StaffId, sg.Name, sg.IsVisible } into g
			select g.First();
		foreach (F2UserSearchGroupsSettings sg in searchSettings)
		{
			sg.StaffId = UserInfo.StaffId;
			// Hidden groups are not stored, so a missing row means the group is hidden.
			if (sg.IsVisible)
			{
				Handler.Create(sg);
			}
		}
	}

	public List<F2UserSearchGroupsSettings> SaveAndReturnSearchGroupsForUser(IEnumerable<F2UserSearchGroupsSettings> searchGroups)
	{
		SaveSearchGroupsForUser(searchGroups);
		return GetSearchGroupsForUser();
	}
}
