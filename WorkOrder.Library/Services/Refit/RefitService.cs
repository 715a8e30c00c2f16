/*
 * Refit HTTP contracts. Two URL-encoded POST calls register and unregister a device with a Basic
 * Authorization header. A bearer-authorized GET fetches blackout dates for a selected date.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WorkOrder.Model;
using Refit;
using System.Net.Http;
using jalneRo;

namespace WorkOrder.Services.Refit {
    public interface IFirebaseService {
        [Post("/registerDevice")]
        [Headers("Authorization: Basic")]
        Task<string> RegisterDevice([Body(BodySerializationMethod.UrlEncoded)]
            Dictionary<string, string> body);

        [Post("/unRegisterDevice")]
        [Headers("Authorization: Basic")]
        Task<string> UnRegisterDevice([Body(BodySerializationMethod.UrlEncoded)]
            Dictionary<string, string> body);
    }

    public interface IAuthServices {
        /// <summary>
        /// The date is sent as the date_selected query parameter, because Refit places unbound
        /// parameters in the query string under their alias.
        /// </summary>
        [Get("/api/getblackoutdates")]
        [Headers("Authorization: Bearer")]
        Task<BindList<BlackoutDate>> GetBlackoutDates([AliasAs("date_selected")] string selectedDate);
    }
}
