/*
 * Declares enums for user regions, transfer kinds and request kinds, plus a page-service base
 * whose subclasses supply the login page. PushToLoginPage wraps that page in a navigation page
 * colored from the app theme and makes it the main page.
 */
using Xamarin.Forms;
using jalneRo;
using jalneRo.Services;
using WorkOrder.Model;
using jalneRo.Controls;

namespace WorkOrder
{
    public enum UserRegion
    {
        Offline,
        LogInAs,
        Menu,
        MenuExpandable,
        Other
    }

    public enum TransferType
    {
        WorkerTransfer,
        MaterialTransfer,
        InventoryTransfer
    }

    public enum RequestType
    {
        UpdateRequest,
        SubmitRequest
    }

    public abstract class WOPageService : PageService
    {
        public void PushToLoginPage(ServerModel server)
        {
            // _pushed is set before the main page is replaced.
            _pushed = true;
            ChangeMainPage(new ExtNavPage(GetLoginPage(server))
            {
                BarBackgroundColor = AppUtils.NavbarBackgroundColor,
                BarTextColor = AppUtils.NavbarTextColor,
                BackgroundColor = AppUtils.BackgroundColor
            });
        }

        /// <summary>
        /// Each subclass builds its own login page for the given server.
        /// </summary>
        public abstract Page GetLoginPage(ServerModel server);
    }
}
