// Stand-in for Plugin.GoogleClient (not served; no real Google here): signing in asks the person, on the
// top page, which account (e-mail) to use, and never signs anyone in on its own. Cancelling fails the
// sign-in. The id token is an unsigned JWT ("alg":"none") carrying that e-mail; the access token is random.
using System;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;
using Stubs;

namespace Plugin.GoogleClient
{
    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new GoogleClientManager();
    }

    public partial class GoogleClientManager : IGoogleClientManager
    {
        public event EventHandler<GoogleClientErrorEventArgs> OnError;
        public GoogleUser CurrentUser { get; private set; }
        public bool IsLoggedIn => CurrentUser != null;
        public string AccessToken { get; private set; }
        public string IdToken { get; private set; }

        public async Task<GoogleResponse<GoogleUser>> LoginAsync()
        {
            var email = await Screen.Ask("Google", "Choose an account: e-mail address");
            if (email is null)
                throw new OperationCanceledException("Sign-in was cancelled.");
            CurrentUser = new GoogleUser { Email = email };
            IdToken = Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." + Base64Url(JsonSerializer.Serialize(new { email, email_verified = true })) + ".";
            AccessToken = Guid.NewGuid().ToString("N");
            return new GoogleResponse<GoogleUser> { Data = CurrentUser };
        }

        public void Logout() => (CurrentUser, IdToken, AccessToken) = (null, null, null);

        static string Base64Url(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}

namespace Plugin.GoogleClient.Shared
{
    public interface IGoogleClientManager
    {
        event EventHandler<GoogleClientErrorEventArgs> OnError;
        GoogleUser CurrentUser { get; }
        bool IsLoggedIn { get; }
        string AccessToken { get; }
        string IdToken { get; }
        Task<GoogleResponse<GoogleUser>> LoginAsync();
        void Logout();
    }

    public class GoogleUser
    {
        public string Email { get; set; }
    }

    public class GoogleResponse<T>
    {
        public T Data { get; set; }
    }

    public class GoogleClientErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
