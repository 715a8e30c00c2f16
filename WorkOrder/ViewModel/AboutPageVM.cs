using System;
using ReactiveUI.Fody.Helpers;
using WorkOrder.Model;

namespace WorkOrder.ViewModel.Home
{
    /// <summary>
    /// About: the site the app is connected to, the version (from the base) and the copyright.
    /// </summary>
    public class AboutPageVM : WOViewModel
    {
        [Reactive] public string Server { get; set; }

        public string Copyright => $"Copyright © {DateTime.Now.Year}";

        public void SetServer(ServerModel server)
        {
            Title = "About";
            Server = server?.ClientSiteName;
        }
    }
}
