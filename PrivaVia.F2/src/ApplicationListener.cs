/*
 * Hooks into application startup at init level 0 to run MergeableAppSettingInit.Init.
 */
using PrivaVia.F2.Configuration;
using static PrivaVia.Utility.ApplicationEventBus;

namespace PrivaVia.F2
{
	public class ApplicationListener : IListener
	{
		public int ApplicationInitLevel => 0;

		public void ApplicationInit(IArgs args)
		{
			MergeableAppSettingInit.Init();
		}
	}
}
