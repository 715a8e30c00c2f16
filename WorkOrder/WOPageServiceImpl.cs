/*
 * Provides WOLoginPage, built for the given server, as WOPageService's login page.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using WorkOrder.Model;
using WorkOrder.Views.Main;

namespace WorkOrder
{
	public sealed class WOPageServiceImpl : WOPageService
	{
		public override Page GetLoginPage(ServerModel server)
			=> new WOLoginPage(server);
	}
}
