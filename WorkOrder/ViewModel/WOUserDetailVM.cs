using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using WorkOrder.Model;
using WorkOrder.Views.Home;
using Xamarin.Forms;

namespace WorkOrder.ViewModel.Home
{
    /// <summary>
    /// Side menu: the signed-in user's name and role, About and Logout.
    /// </summary>
    public class WOUserDetailVM : WOViewModel
    {
        public WOUserDetailVM() => Title = "Menu"; // a flyout page must have a title

        [Reactive] public SessionModel User { get; set; }

        [Reactive] public string RoleName { get; set; }

        public ICommand LoadCommand => new Command(() =>
        {
            User = Session;
            RoleName = Session?.Scope;
        });

        public ICommand AboutCommand => new Command(async () =>
            await PageService.PushAsync(new AboutPage(await DBService.GetServer())));

        public ICommand LogoutCommand => new Command(async () => await Logout());
    }
}
