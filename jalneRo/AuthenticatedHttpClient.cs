/*
 * A message handler built on ModernHttpClient's NativeMessageHandler that can short-circuit when
 * offline, fill in credentials, log each request, and retry once with a refreshed token. A request
 * first passes the optional NetworkCheck, then has its Authorization value replaced while keeping
 * the caller's scheme, then is sent. If the reply is 401 or its body mentions an expired token,
 * the header captured before sending drives one resend with a refreshed token. The final body goes
 * to onResponse before the response is returned. NetworkCheck and DebugWithRefit are properties
 * that can be set after construction.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ModernHttpClient;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace jalneRo
{
	public sealed class AuthenticatedHttpClient : NativeMessageHandler
	{
		/// <summary>
		/// getToken fills every non-basic scheme before the first send, and refreshToken supplies
		/// the value for the single retry.
		/// </summary>
		private readonly Func<Task<string>> getToken;
		private readonly Func<Task<string>> refreshToken;
		private readonly Action<string> onResponse;
		private readonly Func<string> getBasicAuth;
        /// <summary>
        /// Optional. When it is null no connectivity check runs. Its Key means connected, and its
        /// Value ends up in the offline reason phrase.
        /// </summary>
        public Func<Task<KeyValuePair<bool,string>>> NetworkCheck { get; set; }

        /// <summary>
        /// All four delegates are required, and a null throws ArgumentNullException. Note that
        /// refreshToken comes before getToken in the parameter order.
        /// </summary>
        public AuthenticatedHttpClient(Func<Task<string>> refreshToken, Func<Task<string>> getToken, Func<string> getBasic, Action<string> onResponse)
        {
			this.getBasicAuth = getBasic ?? throw new ArgumentNullException(nameof(getBasic));
			this.getToken = getToken ?? throw new ArgumentNullException(nameof(getToken));
			this.refreshToken = refreshToken ?? throw new ArgumentNullException(nameof(refreshToken));
			this.onResponse = onResponse ?? throw new ArgumentNullException(nameof(onResponse));
        }

        /// <summary>
        /// Only changes the debug tags, prefixing them with "Refit-".
        /// </summary>
        public bool DebugWithRefit { get; set; }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) {
            if (this.NetworkCheck != null) {
                KeyValuePair<bool, string> isConnected = await this.NetworkCheck();
                (isConnected.Key ? "Network Connected" : "Network Offline").DebugPrint(DebugWithRefit ? "Refit-Connection": "Connection");
                // No network call is made here, and onResponse is not invoked. For example, a
                // Value of "No wifi" yields a 408 with ReasonPhrase "OFFLINE - No wifi".
                if (!isConnected.Key) {
                    return new HttpResponseMessage(HttpStatusCode.RequestTimeout)
                    {
                        ReasonPhrase = String.Format("{0} - {1}", "OFFLINE", isConnected.Value),
                        RequestMessage = request,
                    };
                }
            }
            request.RequestUri.AbsoluteUri.DebugPrint(DebugWithRefit ? "Refit-RequestURL" : "RequestURL");
            // Only requests that already carry an Authorization header get credentials filled in
            // or can be retried later.
            AuthenticationHeaderValue authenticationHeaderValue = request.Headers.Authorization;
            if (authenticationHeaderValue != null) {
                // The lowercased comparison sends "Basic" and "BASIC" down the basic path. Any
                // other scheme, such as "Bearer", gets the token instead.
                if (authenticationHeaderValue.Scheme.ToLower() == "basic") {
                    String basicAuth = this.getBasicAuth?.Invoke();
                    request.Headers.Authorization = new AuthenticationHeaderValue(authenticationHeaderValue.Scheme, basicAuth.Coalesce());
                } else {
                    String token = await this.getToken.Invoke().ConfigureAwait(false);
                    request.Headers.Authorization = new AuthenticationHeaderValue(authenticationHeaderValue.Scheme, token.Coalesce());
                    (String.IsNullOrEmpty(token) ? "<none>" : "<set>").DebugPrint(DebugWithRefit ? "Refit-Token" : "Token");
                }
            }
            if (request.Method == HttpMethod.Get) {
                "GET".DebugPrint(DebugWithRefit ? "Refit-RequestMethod" : "RequestMethod");
            } else if (request.Method == HttpMethod.Post) {
                if (request.Content is MultipartFormDataContent multipart) {
                    "POST-M".DebugPrint(DebugWithRefit ? "Refit-RequestMethod" : "RequestMethod");
                    var contentType = multipart.Headers?.ContentType;
                    if (contentType != null) contentType.MediaType.DebugPrint("ContentType");
                } else {
                    "POST".DebugPrint(DebugWithRefit ? "Refit-RequestMethod" : "RequestMethod");
                }
                // The POST body is read only for logging, and a leading "?" is stripped. For
                // example, "?a=1&b=2" is logged as "a=1&b=2".
                if (request.Content != null) {
                    String strParam = await request.Content.ReadAsStringAsync();
                    if (strParam.StartsWith("?")) { strParam = strParam.Remove(0,1); }
                    strParam.DebugPrint(DebugWithRefit ? "Refit-RequestParam" : "RequestParam");
                }
            }
            HttpResponseMessage httpResponseMessage = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            // Exceptions from reading, refreshing or resending are printed and not rethrown, so
            // execution continues with the response currently held.
            try {
                String content = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                // A 200 whose body contains both words also triggers the retry. There is only one
                // retry, and the second response is not checked again.
                if (httpResponseMessage.StatusCode == HttpStatusCode.Unauthorized || this.IsTokenExpired(content)) {
                    if (authenticationHeaderValue != null) {
                        String refreshedToken = await this.refreshToken().ConfigureAwait(false);
                        request.Headers.Authorization = new AuthenticationHeaderValue(authenticationHeaderValue.Scheme, refreshedToken);
                        "Recall Request".DebugPrint(DebugWithRefit ? "Refit" : "");
                        // The first response is disposed before the same request object is sent
                        // again.
                        httpResponseMessage.Dispose();
                        httpResponseMessage = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                    }
                }
            } catch (Exception e) {
                e.PrintStackTrace();
            }
            // This reads the body of the final response, which is the retried one if a resend
            // happened.
            String res = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
            res.DebugPrint(DebugWithRefit ? "Refit-Response" : "Response");
            if (onResponse != null) onResponse(res);
            return httpResponseMessage;
        }

        /// <summary>
        /// Performs a case-insensitive substring test. For example, {"error":"Token has expired"}
        /// returns true, and it also matches when the two words appear in unrelated fields.
        /// </summary>
        private bool IsTokenExpired(string json)
        {
            return (json.Coalesce().ToLower().Contains("token") && json.Coalesce().ToLower().Contains("expired"));
		}

	}
}
