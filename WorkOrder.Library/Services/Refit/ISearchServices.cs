/*
 * Refit contract for the work-order search and saved-query endpoints. Each call carries an
 * Authorization header naming the Bearer scheme, with no token in the attribute itself. Most calls
 * return the raw response string.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;

namespace WorkOrder.Services.Refit
{
    public interface ISearchServices
    {
        /// <summary>
        /// The caller's q_param text is placed directly after the path with no separator, so it
        /// must begin with whatever characters the server expects next.
        /// </summary>
        [Get("/api/getworkordersearchbykeyword{q_param}")]
        [Headers("Authorization: Bearer")]
        [QueryUriFormat(UriFormat.Unescaped)]
        Task<string> SearchByKeyword([AliasAs("q_param")] string queryParam);

        [Post("/api/getworkordersearchworkorderadvance")]
        [Headers("Authorization: Bearer")]
        Task<string> SearchAdvance([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, object> queryParam);

        [Get("/api/getworkordersearchbyfilterparameters{q_param}")]
        [Headers("Authorization: Bearer")]
        [QueryUriFormat(UriFormat.Unescaped)]
        Task<string> SearchFilterParameter([AliasAs("q_param")] string queryParam);

        [Get("/api/deletesavequery{q_param}")]
        [Headers("Authorization: Bearer")]
        [QueryUriFormat(UriFormat.Unescaped)]
        Task<string> DeleteSavedQuery([AliasAs("q_param")] string queryParam);

        /// <summary>
        /// query_name is not in the route template, so Refit sends it as a query-string parameter
        /// and deserializes the reply into a string dictionary.
        /// </summary>
        [Get("/api/getsavequerylist")]
        [Headers("Authorization: Bearer")]
        Task<Dictionary<string, string>> GetSavedQueryByName([AliasAs("query_name")] string queryName);
    }
}
