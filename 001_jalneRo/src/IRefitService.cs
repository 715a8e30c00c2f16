using Refit;
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace jalneRo
{
    public interface IRefitService
    {
        String BaseURL { get; set; }
        String GetTokenFromLogin { get; set; }
        bool DebugWithRefit { get; set; }
        BindList<String> DateTimeFormat { get; set; }
        /// <summary>
        /// The coalesce argument defaults to an empty string, so callers that omit it pass ""
        /// rather than null.
        /// </summary>
        T ParseResponse<T>(String coalesce = "");
        T For<T>(Boolean getServerList = false);
        /// <summary>
        /// Lets the app react when a token refresh fails or the network is offline.
        /// </summary>
        event Action OnRefreshFailed;
        event Action OnNetworkOffline;
    }
}
