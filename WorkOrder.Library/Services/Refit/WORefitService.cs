/*
 * Base for the app's services, with default token behaviour and a network check. GetAccessToken
 * gives an empty string and RefreshToken always reports failure. The constructor can attach a full
 * check to the inherited NetworkCheck; it first asks Xamarin.Essentials for internet access, then
 * sends a HEAD request to the server. IsNetworkConnected runs only the quick connectivity test.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using jalneRo;

namespace WorkOrder.Services.Refit
{
    public abstract class WORefitService : RefitService
    {
        #region Constructors

        public WORefitService(bool doCheckNetwork = true)
        {
            // With doCheckNetwork false, this class attaches nothing to NetworkCheck.
            if (doCheckNetwork)
            {
                NetworkCheck += () => {
                    return DoCheckNetwork();
                };
            }
        }

        #endregion

        #region Abstract Methods

        // WORefitService requires having this concrete implementation!
        public override async Task<string> GetAccessToken()
        {
            return await Task.FromResult("");
        }

        #endregion

        #region Functions

        #region Refresh Token

        public override async Task<KeyValuePair<bool, string>> RefreshToken()
        {
            // Always (false, ""), so a refresh never succeeds at this level.
            KeyValuePair<bool, string> result = new KeyValuePair<bool, string>(false, "");
            return await Task.FromResult(result);
        }

        #endregion

        #region Build

        HttpClient BuildClient(int timeout = 10, bool disableCache = false)
        {
            // Timeout is in seconds, and the handler itself decompresses gzip and deflate replies.
            var httpClient = new HttpClient(new ModernHttpClient.NativeMessageHandler
            {
                AllowAutoRedirect = true,
                Timeout = TimeSpan.FromSeconds(timeout),
                DisableCaching = disableCache,
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            });

            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "*/*; Charset=UTF-8");
            return httpClient;
        }

        #endregion

        #region IsNetworkConnected

        public async Task<KeyValuePair<bool, string>> IsNetworkConnected()
        {
            return await DoCheckNetwork(true);
        }

        #endregion

        #region DoCheckNetwork

        async Task<KeyValuePair<bool, string>> DoCheckNetwork(bool fastChecking = false)
        {
            var isConnected = Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;
            if (!isConnected)
                return new KeyValuePair<bool, string>(false, "Make sure your device is connected to the internet.");

            // Fast mode stops after the OS connectivity test and sends no request.
            if (fastChecking)
                return new KeyValuePair<bool, string>(true, "");

            using (var client = BuildClient(10, true))
            {
                string error = "";
                try
                {
                    // Trimming trailing slashes and then adding one means the request always
                    // targets the root with exactly one slash. A base ending in "//" also gets a
                    // single one.
                    var msg = new HttpRequestMessage(HttpMethod.Head, Environment.GetEnvironmentVariable("WORKORDER_SERVER").Coalesce("https://www.workorder.example").TrimEnd('/') + "/");
                    var response = await client.SendAsync(msg);
                    // A non-success status throws here and is handled by the catch exactly like a
                    // connection failure.
                    response.EnsureSuccessStatusCode();
                    return new KeyValuePair<bool, string>(true, "");
                }
                catch
                {
                    error = "Make sure your device is connected to the internet.";
                    isConnected = false;
                }
                // Reached only from the catch, so this returns false with the connectivity
                // message.
                return new KeyValuePair<bool, string>(isConnected, isConnected ? "" : error);
            }
        }
        #endregion

        #endregion
    }
}
