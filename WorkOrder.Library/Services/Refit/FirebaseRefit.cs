/*
 * Sends device register and unregister requests through a typed service from the WORefitService
 * base. Each request packs its fields into a string dictionary, and the reply or the error comes
 * back wrapped in a Result<string>. The constructor fixes the base address and turns on the base
 * network check.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using jalneRo;

namespace WorkOrder.Services.Refit
{
    public class FirebaseRefit : WORefitService
    {
        public FirebaseRefit() : base(true)
        {
            BaseURL = "https://us-central1-your-project-id.cloudfunctions.net";
        }

        public async Task<Result<string>> RegisterDevice(string baseUrl, string uid, string userName, string token, string deviceID = null)
        {
            var service = For<IFirebaseService>(false);

            try
            {
                // Keys are the names the endpoint receives; note that baseUrl goes out under
                // "server".
                var d = new Dictionary<string, string>()
                {
                    {"uid", uid},
                    {"user_name", userName},
                    {"server", baseUrl},
                    {"token", token},
                };

                var response = await service.RegisterDevice(d);

                return new Result<string>(response);
            }
            catch (System.Exception ex)
            {
                ex.PrintStackTrace();
                // Any exception from the call becomes a failed Result carrying only the message,
                // so callers inspect the Result instead of catching.
                return new Result<string>(ex.Message, false);
            }
        }

        public async Task<Result<string>> UnRegisterDevice(string token, string deviceID = null)
        {
            var service = For<IFirebaseService>(false);

            try
            {
                var d = new Dictionary<string, string>()
                {
                    {"token", token},
                };

                var response = await service.UnRegisterDevice(d);

                return new Result<string>(response);
            }
            catch (System.Exception ex)
            {
                ex.PrintStackTrace();
                return new Result<string>(ex.Message, false);
            }
        }

        public override string GetBasicAuth()
        {
            // HTTP Basic scheme: user and password joined by a colon, UTF-8 encoded, then Base64,
            // e.g. "a:b" yields "Basic YTpi".
            var plainTextBytes = Encoding.UTF8.GetBytes("YOUR_USERNAME" + ":" + "YOUR_PASSWORD");
            var base64 = System.Convert.ToBase64String(plainTextBytes);

            return $"Basic {base64}";
        }
    }
}
