/*
 * Signs users in with a password, a refresh token or a Google token, then loads the user's details
 * and form options into a session. Each sign-in posts credentials, passes the new access token to
 * onNewToken and calls GetUserInfo. GetUserInfo reads the session from the token reply, fetches
 * user info and form options, and stores a default filter preference. Login and ForgotPassword
 * catch exceptions and report them through callbacks, while RefreshToken and GoogleAuth let
 * exceptions propagate.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalneRo;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Utils;
using static WorkOrder.Constants;

namespace WorkOrder.Services.Refit
{
	public static class UserServiceExtension
	{
		/// <summary>
		/// onNewToken receives the new access token before GetUserInfo makes its two further calls,
		/// and the session GetUserInfo returns is the result.
		/// </summary>
		public static async Task<SessionModel> RefreshToken(this IUserService refit, SessionModel session,
			Func<string, bool> onNewToken, IRefitServices services = null)
		{
			"Refresh Token".DebugPrint();
			var json = await refit.UserCredential(new Dictionary<string, string>
				{
					{ APIConfig.REFRESH_TOKEN, session.RefreshToken },
					{ APIConfig.GRANT_TYPE, APIConfig.GRANT_REFRESH },
					{ APIConfig.CLIENT_ID, APIConfig.CLIENT_ID_VAL },
					{ APIConfig.CLIENT_SECRET, APIConfig.CLIENT_SECRET_VAL }
				});
			if (services != null && services.ParseResponse<Dictionary<string, object>>("").ContainsKey("error"))
				return null;
			var newSession = JsonConvert.DeserializeObject<SessionModel>(json);
			onNewToken?.Invoke(newSession.AccessToken);
			return await GetUserInfo(refit, json);
		}

		public static async System.Threading.Tasks.Task Login(this IUserService refit, string userName, string password,
		  Action<SessionModel> onSuccess,
			Action<string> onError, Func<string, bool> onNewToken,
			 IRefitServices service = null)
		{
			try
			{
				var auth = await refit.UserCredential(new Dictionary<string, string>
				{
					{ APIConfig.USERNAME, userName },
					{APIConfig.PASSWORD, password},
					{APIConfig.GRANT_TYPE, APIConfig.GRANT_PASSWORD },
					{ APIConfig.CLIENT_ID, APIConfig.CLIENT_ID_VAL },
					{ APIConfig.CLIENT_SECRET, APIConfig.CLIENT_SECRET_VAL }
				});
				// An empty reply is reported as an error with an empty message.
				if (auth.IsEmpty())
				{
					onError?.Invoke("");
					return;
				}
				var json = JsonConvert.DeserializeObject<JObject>(auth);
				// A status containing "failed" reports the server's message and stops before any
				// token is passed on.
				if (json.ContainsKey("status") && json["status"].ParseString().Contains("failed"))
				{
					onError?.Invoke(json["message"].ParseString());
					return;
				}
				var session = JsonConvert.DeserializeObject<SessionModel>(auth);
				// Calling new token
				onNewToken?.Invoke(session.AccessToken);

				var newSession = await GetUserInfo(refit, auth);
				if (service != null)
				{
					// GetTokenFromLogin is cleared only when a service was passed, and only after
					// user info has loaded without throwing.
					service.GetTokenFromLogin = null;
				}
				onSuccess?.Invoke(newSession);
			}
			catch (Exception exc)
			{
				exc.PrintStackTrace("Login");
				onError?.Invoke(exc.Message);
			}
		}

		/// <summary>
		/// Expects json to be the token reply. The tokens come from it, and the remaining session
		/// fields come from the user-info and form-option calls that follow.
		/// </summary>
		private static async Task<SessionModel> GetUserInfo(IUserService refit, string json)
		{
			var user = JsonConvert.DeserializeObject<SessionModel>(json);
			var userJSON = await refit.UserInfo();
			var userModel = ParseUserInfo(userJSON);
			// Supervisors and workers store their date range ID as FilterParamDefault only when
			// that range is marked default. Every other case stores "0".
			if (userModel.UserType == WORole.WORoleSupervisor || userModel.UserType == WORole.WORoleWorker)
			{
				if (userModel.DateRange != null)
				{
					Utils.Utils.SetPreferences("FilterParamDefault", userModel.DateRange.IsDefault ? userModel.DateRange.DateRangeID : "0");
				}
				else
				{
					Utils.Utils.SetPreferences("FilterParamDefault", "0");
				}
			}
			else
			{
				Utils.Utils.SetPreferences("FilterParamDefault", "0");
			}

			user.UserInfo = userModel;
			user.Scope = userModel.Role;
			// A null name becomes empty in the concatenation, so first "X" with last null gives "X
			// ".
			user.FullName = userModel.FirstName + " " + userModel.LastName;

			var formJSON = await refit.FormOption();
			var optsModel = ParseFormOption(formJSON);
			user.FormOptions = optsModel.Opts;
			user.ShowCompletion = optsModel.ShowCompletion;
			return user;
		}

		private static UserInfo ParseUserInfo(string json)
		{
			// An empty reply or an empty JSON array becomes "{}", which builds a UserInfo with
			// default values. The raw reply is still kept in JSON.
			var model = JsonConvert.DeserializeObject<UserInfo>(json.IsEmpty() ? "{}" : json == "[]" ? "{}" : json);
			model.JSON = json;
			return model;
		}

		/// <summary>
		/// Each property value must be a JSON string array. Every property except show_completion
		/// becomes a FormOptionModel keyed by ToOpts of its name, and two names that map to the
		/// same key make Dictionary.Add throw.
		/// </summary>
		private static OptsModel ParseFormOption(string json)
		{
			var temp = JsonConvert.DeserializeObject<JObject>(json);
			var items = new Dictionary<FormOption, FormOptionModel>();
			var showCompletion = false;
			foreach (var n in temp.Properties())
			{
				var s = JsonConvert.DeserializeObject<string[]>(n.Value.ToString());
				if (n.Name == "show_completion")
				{
					// show_completion is read from the array's second element, so an array with
					// fewer than two elements throws.
					showCompletion = s[1].ParseBoolean();
				}
				else
				{
					var tempModel = new FormOptionModel(n.Name, s);
					items.Add(n.Name.ToOpts(), tempModel);
				}
			}
			return new OptsModel(items, showCompletion);
		}

		public static async Task ForgotPassword(this IUserService refit, string email, Action<string> OnSuccess, Action<string> onError)
		{
			try
			{
				var json = await refit.ForgotPassword(new Dictionary<string, string>
				{
					{ "email", email }
				});
				var tempData = JsonConvert.DeserializeObject<JObject>(json);
				// Unlike Login, only a status exactly equal to "failed" counts as an error.
				if (tempData.ContainsKey("status") && tempData["status"].ToString().Equals("failed"))
				{
					onError?.Invoke(tempData["message"].ToString());
					return;
				}
				OnSuccess?.Invoke("");
			}
			catch (Exception exc)
			{
				onError?.Invoke(exc.Message);
			}
		}

		public static async Task<GoogleLoginResponse> GoogleAuth(this IUserService refit, string idToken, string accessToken, Func<string, bool> onNewToken)
		{
			var googleJSON = await refit.GoogleSignIn(new Dictionary<string, string>
			{
				{"id_token", idToken },
				{"access_token", accessToken },
				{APIConfig.GRANT_TYPE, APIConfig.GRANT_PASSWORD },
				{ APIConfig.CLIENT_ID, APIConfig.CLIENT_ID_VAL },
				{ APIConfig.CLIENT_SECRET, APIConfig.CLIENT_SECRET_VAL }
			});

			// A reply containing "</html>" is an HTML page, not JSON, so it is rejected before
			// parsing.
			if (googleJSON.Coalesce("").Contains("</html>"))
				return new GoogleLoginResponse(false, "Invalid response.");

			var data = JsonConvert.DeserializeObject<Dictionary<string, object>>(googleJSON);
			// A reply without "response" fails with error_message when one is present, and
			// otherwise with an empty message.
			if (!data.ContainsKey("response"))
				return new GoogleLoginResponse(false, data.ContainsKey("error_message") ? data["error_message"].ToString() : "");

			// The nested response value is turned back into JSON text so it can be parsed as a
			// token reply and passed to GetUserInfo.
			var response = $"{data["response"]}";

			var session = JsonConvert.DeserializeObject<SessionModel>(response);

			onNewToken?.Invoke(session.AccessToken);

			var newSession = await GetUserInfo(refit, response);

			// onNewToken receives null once user info has loaded; Login and RefreshToken make no
			// such second call.
			onNewToken?.Invoke(null);

			return new GoogleLoginResponse(newSession);
		}
	}

	/// <summary>
	/// On success it carries a session and no message; on failure it carries a message and, by
	/// default, no session.
	/// </summary>
	public struct GoogleLoginResponse
	{
		public bool IsSuccess { get; }

		public string Message { get; }

		public SessionModel Session { get; }

		public GoogleLoginResponse(SessionModel session)
			: this(true, null, session)
		{
		}

		public GoogleLoginResponse(bool isSuccess, string message, SessionModel session = null)
		{
			IsSuccess = isSuccess;
			Message = message;
			Session = session;
		}
	}
}
