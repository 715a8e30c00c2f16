/*
 * Lists the available work order servers and sends the user on once one is known. Setting
 * IsRefreshing to true runs LoadDataCommand. It goes straight to the master page when a server and
 * a session are stored, to the login page when only a server is stored, and otherwise downloads
 * the server list, then sets IsRefreshing back to false. The downloaded list is kept in MServers,
 * and SearchCommand filters it into the bound Servers list on the main thread.
 */
using System;
using System.Linq;
using System.Windows.Input;
using jalneRo;
using jalneRo.Forms;
using WorkOrder.Model;
using WorkOrder.Services.Refit;
using WorkOrder.Views.Main;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using AppExtensions = jalneRo.AppExtensions;
using System.Collections.Generic;
using ReactiveUI.Fody.Helpers;

namespace WorkOrder.ViewModel {
    public class WOServerPageVM : WOViewModel {
        /// <summary>
        /// Full downloaded list; Servers holds only what is currently shown.
        /// </summary>
        private BindList<ServerModel> MServers;
        private bool _IsRefreshing;
        private BindList<ServerModel> _Servers;

        public WOServerPageVM() {
            this.Title = "Choose WO Server";
            this.MServers = new BindList<ServerModel>();
            this.Servers = new BindList<ServerModel>();

            // Lets Xamarin.Forms reach Servers from other threads through CollectionSync, using a
            // new lock object.
            BindingBase.EnableCollectionSynchronization(this.Servers, new object(), CollectionSync);
        }

        /// <summary>
        /// Constant true, so the list updates below are posted to the main thread.
        /// </summary>
        private Boolean InvokeOnMain => true;

        private ICommand LoadDataCommand {
            get {
                return new Command(async () => {
                    // A busy view model skips loading, but IsRefreshing is still reset, which stops
                    // the pull-to-refresh spinner.
                    if (this.IsBusy) {
                        this.IsRefreshing = false;
                        return;
                    }

                    // Cleared before awaiting, so the list stays empty while data loads.
                    this.Servers.Clear();

                    ServerModel server = await this.DBService.GetServer();

                    if (server != null) {
                        SessionModel session = await this.DBService.GetSession();

                        if (session != null) {
                            this.SetSession(session);

                            this.PageService.ChangeMainPage(new WOMasterPage());
                        } else {
                            await this.PageService.PushBeforeCurrent(new WOLoginPage(server));
                        }
                    } else {
                        var serverRefit = new ServerRefit();
                        // NetworkOffline is attached before the request so a lost connection shows
                        // a message.
                        serverRefit.OnNetworkOffline += this.NetworkOffline;

                        MServers = await serverRefit.GetServers();

                        if (MServers == null) {
                            // A null result becomes a single placeholder entry marked IsEmpty,
                            // which ItemSelectedCommand ignores.
                            this.MServers = new BindList<ServerModel> { new ServerModel { IsEmpty = true, ClientSiteName = "There is no data, pull to refresh." } };
                        }

                        if (InvokeOnMain) {
                            Device.BeginInvokeOnMainThread(() => {
                                this.Servers.AddRange(this.MServers, false);
                            });
                        } else {
                            this.Servers.AddRange(this.MServers, false);
                        }
                    }

                    this.IsRefreshing = false;
                });
            }
        }

        private void NetworkOffline() {
            this.ShowMessage("Make sure your device is connected to the internet.");
        }

        public ICommand ItemSelectedCommand {
            get {
                return new Command<ServerModel>(async (selected) => {
                    // Placeholder rows do nothing; a real selection is stored, and the record
                    // returned by the database goes to the login page.
                    if (selected.IsEmpty) return;
                    var dbServer = await DBService.SetServer(selected);
                    await this.PageService.PushBeforeCurrent(new WOLoginPage(dbServer));
                });
            }
        }

        public ICommand SearchCommand {
            get {
                return new Command<String>((query) => {                
                    
                    if (InvokeOnMain)
                        Device.BeginInvokeOnMainThread(() => {
                            this.DoFilter(query);
                        });
                    else
                        this.DoFilter(query);
                });
            }
        }

        private void DoFilter(String query)
        {
            this.Servers.Clear();

            // An empty query restores the whole list.
            if (query.IsEmpty())
            {
                this.Servers.AddRange(this.MServers, true);
                return;
            }

            // Matching ignores case and looks anywhere in ClientSiteName: query "nor" matches
            // "North Site".
            var filtered = this.MServers.Where(item => item.ClientSiteName.ToLower().Contains(query.ToLower()));

            // With no match, a "no result found" placeholder is shown instead of an empty list.
            if (!filtered.Any())
            {
                this.Servers.Add(new ServerModel { IsEmpty = true, ClientSiteName = "no result found" });
                return;
            }

            this.Servers.AddRange(filtered, true);            
        }

        [Reactive]
        public bool IsRefreshing {
            get { return _IsRefreshing; }
            set {
                if (_IsRefreshing == value)
                    return;

                _IsRefreshing = value;
                this.OnIsRefreshingChanged();
                this.OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private void OnIsRefreshingChanged()
        {
            // Only the change to true triggers a load; the load sets the flag back to false, which
            // runs this again without effect.
            if (this.IsRefreshing)
                this.LoadDataCommand.Execute(null);
        }

        [Reactive]
        public BindList<ServerModel> Servers {
            get { return _Servers; }
            set {
                if (Equals(Servers, value))
                    return;

                _Servers = value;
                this.OnPropertyChanged(nameof(SearchCommand));
                this.OnPropertyChanged(nameof(Servers));
            }
        }
    }
}
