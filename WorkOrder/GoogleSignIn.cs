/*
 * Signs in and out through the Google client plugin's current instance, reporting outcomes through
 * a message callback that Init registers. SignIn and SignOut set the shared static IsSilent flag
 * for the length of the call, and their finally blocks reset it. While the flag is set, the
 * plugin's error handler hooked in Init stays quiet. SignIn reuses the plugin's cached user before
 * prompting, then bundles that user and the tokens into a GoogleAccount.
 */
using System.Threading.Tasks;
using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;
using jalneRo;

namespace WorkOrder
{
	public class GoogleSignIn
	{
		private static System.Action<string> ShowMessage;
		public static void Init(System.Action<string> showMessage)
		{
			CrossGoogleClient.Current.OnError += (s, e) =>
			{
				if(!IsSilent)
					ShowMessage?.Invoke(e.Message);
			};
			// Each Init call adds showMessage to the delegate chain rather than replacing it, so
			// every registered callback receives each message.
			ShowMessage += showMessage;
		}

		/// <summary>
		/// Because the flag is static, overlapping SignIn or SignOut calls share it.
		/// </summary>
		private static bool IsSilent { get; set; }

		public static void SignOut(bool silent = false)
		{
			IsSilent = silent;
			try
			{
				var googleClientManager = CrossGoogleClient.Current;
				if (googleClientManager is null || !googleClientManager.IsLoggedIn)
				{                        
					if (!silent)
						ShowMessage?.Invoke("You were log out, please sign in.");
					return;
				}

				var email = googleClientManager.CurrentUser ?. Email;
				googleClientManager.Logout();
				if (!silent)
					ShowMessage?.Invoke(email.IsEmpty() ? "You ware logged out." : "Logged out from " + email);
			}
			catch (System.Exception e)
			{
				e.PrintStackTrace();
			}
			finally
			{
				IsSilent = false;
			}
		}

		public static bool IsLoggedIn => CrossGoogleClient.Current ?. IsLoggedIn ?? false;

		public static async Task<GoogleAccount> SignIn(bool silent = false)
		{
			IsSilent = silent;
			try
			{
				var googleClientManager = CrossGoogleClient.Current;
				// A cached CurrentUser skips the login prompt, and LoginAsync runs only when that
				// user is null.
				var user = googleClientManager.CurrentUser ?? (await CrossGoogleClient.Current.LoginAsync()).Data;

				if (!silent)
					ShowMessage?.Invoke("Log in success with email: " + user.Email);
				return new GoogleAccount 
				{
					User = user,
					AccessToken = googleClientManager.AccessToken,
					IdToken = googleClientManager.IdToken,
				};
			}
			catch (System.Exception e)
			{
				e.PrintStackTrace();
				if (!silent)
					ShowMessage?.Invoke("Log in failure: " + e.Message);
			}
			finally
			{
				IsSilent = false;
			}

			// Reached only after an exception, returning null, so callers must check the result.
			return default;
		}
	}

	public class GoogleAccount
	{
		public string AccessToken { get; set; }
		public string IdToken { get; set; }
		public GoogleUser User { get; set; }
	}
}
