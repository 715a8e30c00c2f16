using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using WorkOrder.Model;
using WorkOrder.Services;
using Xamarin.Essentials;

namespace jalneRo
{
    /// <summary>
    /// HTTP calls against the server chosen with SetServer. A call given a session sends its access
    /// token as Bearer; a 401, or a body saying the token expired, refreshes the session once through
    /// RefreshToken and sends the call again. Non-2xx replies come back as failed results carrying the
    /// body (or the status text) as Message; string results are the raw body, others are parsed from JSON.
    /// </summary>
    public abstract class BaseDataService
    {
        const string OfflineMessage = "Make sure your device is connected to the internet.";
        const string ExpiredMessage = "Token expired. Please re-login to get new access token.";

        public EndPoint API { get; private set; } = new EndPoint(null);

        public void SetServer(ServerModel server) => API = new EndPoint(server);

        public bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Run with the message text when a refresh fails.
        /// </summary>
        public ICommand OnRefreshTokenFailure { get; set; }

        public ICommand OnOffline { get; set; }

        public bool FromWelcomePage { get; set; }

        /// <summary>
        /// The renewed session, or null when it cannot be renewed.
        /// </summary>
        public virtual Task<SessionModel> RefreshToken(SessionModel session) => Task.FromResult<SessionModel>(null);

        public HttpClient BuildClient(int timeoutSec) => new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSec) };

        /// <summary>
        /// "?k=v&amp;k=v" with escaped values, or "" when there are none.
        /// </summary>
        public string GetUrlParam(IEnumerable<KeyValuePair<string, string>> param) =>
            param.Any() ? "?" + string.Join("&", param.Select(item => $"{item.Key}={Uri.EscapeDataString(item.Value ?? "")}")) : "";

        public Task<DataServiceModel<T>> GetRequest<T>(string url, SessionModel session, List<PostModel> param = null)
        {
            var query = param == null ? "" : GetUrlParam(param.Select(item => new KeyValuePair<string, string>(item.Name, item.Value)));
            if (url.Contains("?") && query.Length > 0)
                query = "&" + query.Substring(1);
            return Send<T>(() => new HttpRequestMessage(HttpMethod.Get, url + query), session);
        }

        public async Task GetRequest<T>(Action<bool, T, string> callback, string url, SessionModel session, List<PostModel> param = null) =>
            Invoke(callback, await GetRequest<T>(url, session, param));

        /// <summary>
        /// A form post; object values go as JSON text and null values are left out.
        /// </summary>
        public Task<DataServiceModel<T>> PostRequest<T>(string url, List<PostModel> param, SessionModel session = null) =>
            Send<T>(() => new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(param.Where(item => TextOf(item) != null)
                    .Select(item => new KeyValuePair<string, string>(item.Name, TextOf(item))).ToList())
            }, session);

        public async Task PostRequest<T>(Action<bool, T, string> callback, string url, List<PostModel> param, SessionModel session) =>
            Invoke(callback, await PostRequest<T>(url, param, session));

        /// <summary>
        /// Files go as file parts under their name, the other values as text parts.
        /// </summary>
        public Task<DataServiceModel<T>> PostMultipartRequest<T>(string url, List<PostModel> param, SessionModel session) =>
            Send<T>(() =>
            {
                var content = new MultipartFormDataContent();
                foreach (var item in param)
                {
                    if (item.IsFile)
                        content.Add(new ByteArrayContent(item.File), item.Name, item.FileName ?? item.Name);
                    else if (TextOf(item) != null)
                        content.Add(new StringContent(TextOf(item)), item.Name);
                }
                return new HttpRequestMessage(HttpMethod.Post, url) { Content = content };
            }, session);

        static string TextOf(PostModel item) => item.UseJObject ? JsonConvert.SerializeObject(item.Obj) : item.Value;

        static void Invoke<T>(Action<bool, T, string> callback, DataServiceModel<T> result) =>
            callback?.Invoke(result.IsSuccess, result.Data, result.Message);

        async Task<DataServiceModel<T>> Send<T>(Func<HttpRequestMessage> request, SessionModel session)
        {
            if (!IsConnected)
            {
                OnOffline?.Execute(null);
                return new DataServiceModel<T>(false, default, OfflineMessage);
            }

            using (var client = BuildClient(60))
            {
                var (response, body) = await Send(client, request, session?.AccessToken);
                if (session != null && (response.StatusCode == System.Net.HttpStatusCode.Unauthorized || IsTokenExpired(body)))
                {
                    var renewed = await RefreshToken(session);
                    if (renewed == null)
                    {
                        OnRefreshTokenFailure?.Execute(ExpiredMessage);
                        return new DataServiceModel<T>(false, default, ExpiredMessage) { TokenExpired = true };
                    }

                    response.Dispose();
                    (response, body) = await Send(client, request, renewed.AccessToken);
                }

                if (!response.IsSuccessStatusCode)
                    return new DataServiceModel<T>(false, default, string.IsNullOrEmpty(body) ? response.ReasonPhrase : body);

                return new DataServiceModel<T>(typeof(T) == typeof(string) ? (T)(object)body : JsonConvert.DeserializeObject<T>(body));
            }
        }

        static async Task<(HttpResponseMessage, string)> Send(HttpClient client, Func<HttpRequestMessage> build, string token)
        {
            var request = build();
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await client.SendAsync(request);
            return (response, await response.Content.ReadAsStringAsync());
        }

        static bool IsTokenExpired(string body) =>
            body.ToLower().Contains("token") && body.ToLower().Contains("expired");
    }
}
