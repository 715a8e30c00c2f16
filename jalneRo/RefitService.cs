/*
 * Builds Refit API clients: subclasses supply token retrieval and refresh, and For<T> wires these
 * into an AuthenticatedHttpClient along with a network check and a response hook. It also sets
 * camelCase JSON with string enums and a lenient date converter. The hook stores each response
 * body in CurrentResponse for ParseResponse, so it holds the latest response from any client this
 * instance built.
 */
using System;
using Refit;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Serialization;
using ModernHttpClient;

namespace jalneRo
{
	public abstract class RefitService : IRefitService
	{

		public abstract Task<string> GetAccessToken();
		public abstract Task<KeyValuePair<bool, string>> RefreshToken();
		public virtual string GetBasicAuth() => "";



		public string BaseURL { get; set; }
		public bool DebugWithRefit { get; set; } = false;
		public BindList<string> DateTimeFormat { get; set; }
		public event Action OnRefreshFailed;
		public event Action OnNetworkOffline;
		public string GetTokenFromLogin { get; set; }
		public Func<Task<KeyValuePair<bool, string>>> NetworkCheck { get; set; }

		/// <summary>
		/// Clears the login token before checking the result, so later requests go through
		/// GetAccessToken; a failure raises OnRefreshFailed and yields "".
		/// </summary>
		async Task<string> DoRefreshToken()
		{
			var res = await RefreshToken();
			GetTokenFromLogin = null;
			if (!res.Key)//failed
			{
				OnRefreshFailed?.Invoke();
				return "";
			}
			return res.Value;

		}

		/// <summary>
		/// A token from login wins; otherwise GetAccessToken is used, falling back to "" when it
		/// returns null.
		/// </summary>
		async Task<string> DoGetToken()
		{
			if (GetTokenFromLogin.IsNotEmpty())
				return GetTokenFromLogin;
			return await GetAccessToken() ?? GetTokenFromLogin.Coalesce("");
		}

		public T ParseResponse<T>(string coalesce = "") => JsonConvert.DeserializeObject<T>(CurrentResponse.Coalesce(coalesce));
		string CurrentResponse { get; set; }
		void OnResponse(string json) => CurrentResponse = json;

		/// <summary>
		/// A new list is built on every access, so appending to it in Converter never changes this
		/// base set.
		/// </summary>
		BindList<string> AllowedDateTimeFormat => new BindList<string> { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy", "HH:mm:ss" };

		/// <summary>
		/// Extra formats go after the five defaults, skipping duplicates; the first default,
		/// "yyyy-MM-dd HH:mm:ss", is the write format.
		/// </summary>
		JsonDateTimeConverter Converter()
		{
			var res = AllowedDateTimeFormat;
			if (!DateTimeFormat.IsEmpty())// In case DateTime need extend format
				res.AddRange(DateTimeFormat.Where(item => !AllowedDateTimeFormat.Contains(item)));
			var converter = new JsonDateTimeConverter
			{
				DateTimeFormat = res[0],// Init DateTimeFomat, if want extend different DateTIme format convert as default, use [DateTimeFormat] after initiate this Class instance
			Culture = System.Globalization.CultureInfo.InvariantCulture
			};
			converter.DateTimeFormats.AddRange(res);

			return converter;
		}

		public string DefaultURL { get; set; } = "";
		public T For<T>(bool useDefaultURL = false)
		{
			AuthenticatedHttpClient handler = new AuthenticatedHttpClient(DoRefreshToken, DoGetToken, GetBasicAuth, OnResponse) { DebugWithRefit = DebugWithRefit,
				NetworkCheck = () =>
				{
					// With no NetworkCheck set, requests count as online; a failed check raises
					// OnNetworkOffline and its result is passed on.
					return Task.Run(async () =>
					{
						if (NetworkCheck == null)
							return new KeyValuePair<bool, string>(true, "");
						var networkAPIResult = await NetworkCheck?.Invoke();

						if (!networkAPIResult.Key)//invoke if error
							OnNetworkOffline?.Invoke();

						return networkAPIResult;
					});
				}};

			// An empty or whitespace BaseURL falls back to DefaultURL.
			return RestService.For<T>(new HttpClient(handler) { BaseAddress = new Uri(useDefaultURL ? DefaultURL : BaseURL.Coalesce(DefaultURL)) },
					new RefitSettings
					{
						ContentSerializer = new NewtonsoftJsonContentSerializer(new Newtonsoft.Json.JsonSerializerSettings
						{
							ContractResolver = new CamelCasePropertyNamesContractResolver(),
							Converters = { new Newtonsoft.Json.Converters.StringEnumConverter(), Converter() }
						})
					});
		}
	}
}
