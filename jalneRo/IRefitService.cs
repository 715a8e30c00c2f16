/*
 * Declares a service that creates Refit API clients through For<T> and holds URLs, token access
 * and refresh, a network check delegate, accepted date formats and a debug flag. It raises events
 * when a refresh fails or the network is offline.
 */
using Refit;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;

namespace jalneRo
{
    public interface IRefitService
    {
        String BaseURL { get; set; }
        string GetTokenFromLogin { get; set; }// For login purpose or case login redirect to other page after success.
        Func<Task<KeyValuePair<bool,string>>> NetworkCheck { get; set; }
        Task<string> GetAccessToken();
        Task<KeyValuePair<bool, string>> RefreshToken();
        string DefaultURL { get; set; }
        bool DebugWithRefit { get; set; }
        BindList<String> DateTimeFormat { get; set; }
        T ParseResponse<T>(String coalesce = "");
        T For<T>(Boolean getServerList = false);
        event Action OnRefreshFailed;
        event Action OnNetworkOffline;
    }
}
