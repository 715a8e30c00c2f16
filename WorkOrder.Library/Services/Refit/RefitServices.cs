/*
 * Gives the base service its access tokens and token refresh through two delegates that callers
 * assign. While DoGetToken is null, GetAccessToken returns null, and while either delegate is
 * null, RefreshToken reports failure. RefreshResult carries the refresh outcome: a session on
 * success, or a message on failure.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkOrder.Model;
using static WorkOrder.Constants;

namespace WorkOrder.Services.Refit
{
	public sealed class RefitServices : WORefitService, IRefitServices
	{
		public RefitServices() : base(true)
		{
			DefaultURL = "https://workorder-staging.example/";
		}

		public Func<Task<SessionModel>> DoGetToken { get; set; }

		public Func<SessionModel, Task<RefreshResult>> DoRefreshToken { get; set; }

		/// <summary>
		/// Returns null when no refresh delegate is set or it returns no result. Otherwise it
		/// returns the result's session, which is null for a failure built from a message.
		/// </summary>
		public async Task<SessionModel> InvokeRefreshToken(SessionModel session) => DoRefreshToken == null ? null : (await DoRefreshToken(session))?.Session;

		public override async Task<string> GetAccessToken()
		{
			if (DoGetToken == null)
				return null;
			var session = await DoGetToken();
			return session?.AccessToken;
		}

		public override async Task<KeyValuePair<bool, string>> RefreshToken()
		{
			// The current session must be fetched first because the refresh delegate needs it as
			// input.
			var session = DoGetToken == null ? null : await DoGetToken();
			if (session == null || DoRefreshToken == null)
				return new KeyValuePair<bool, string>(false, "Token not exists.");
			var result = await DoRefreshToken(session);
			if (result == null)
				return new KeyValuePair<bool, string>(false, "Token not exists.");
			// On success the pair holds true and the new access token; on failure it holds false
			// and the error message.
			return new KeyValuePair<bool, string>(result.IsSuccess, result.IsSuccess ? result.Session.AccessToken : result.ErrorMessage);
		}
	}

	public sealed class RefreshResult
	{
		public bool IsSuccess { get; }

		public SessionModel Session { get; }

		public string ErrorMessage { get; }

		public RefreshResult(SessionModel session, bool isSuccess = true, string message = null)
		{
			IsSuccess = isSuccess;
			Session = session;
			ErrorMessage = message;
		}

		public RefreshResult(string errorMessage) : this(null, false, errorMessage)
		{
		}
	}
}
