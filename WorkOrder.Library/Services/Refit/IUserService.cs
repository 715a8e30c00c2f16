/*
 * Refit contract for sign-in and user endpoints. The credential, forgot-password and Google
 * sign-in calls post URL-encoded forms without an Authorization header. User info and request-form
 * options send the Bearer header. Every call returns the raw response string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;

namespace WorkOrder.Services.Refit
{
    public interface IUserService
    {
        [Post("/oauth2/usercredential")]
        Task<string> UserCredential([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> postBody);

        [Post("/api/getforgotpassword")]
        Task<string> ForgotPassword([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> postBody);

        [Get("/api/getuserinformation")]
        [Headers("Authorization: Bearer")]
        Task<string> UserInfo();

        [Get("/api/getrequestformoptions")]
        [Headers("Authorization: Bearer")]
        Task<string> FormOption();

        [Post("/api/verifygoogletoken")]
        Task<string> GoogleSignIn([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> postBody);
    }
}
