/*
 * Refit contract for the work-order endpoints: fetching lookup lists, listing and loading work
 * orders, and saving a work order with its files, inventories, notifications and recurrence. Every
 * method sends the Bearer Authorization header. Most return the raw response string for the caller
 * to parse, while GetSaveToken and PostWorkOrder deserialize the reply into a string dictionary.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;

namespace WorkOrder.Services.Refit
{
    public interface IWorkOrderServices
    {
        [Get("/api/getworkordersaveticket")]
        [Headers("Authorization: Bearer")]
        Task<Dictionary<string, string>> GetSaveToken();

        /// <summary>
        /// Sent as multipart form data using the given boundary string; workorder_id and uploadFile
        /// become the names of the form parts.
        /// </summary>
        [Multipart("----WorkOrderDroidMobile")]
        [Post("/api/addfiletoworkorder")]
        [Headers("Authorization: Bearer")]
        Task<string> PostWoFile([AliasAs("workorder_id")] string woID, [AliasAs("uploadFile")] StreamPart streamPart);

        /// <summary>
        /// The dictionary is sent as a URL-encoded form body, one key=value pair per entry, as in
        /// the other save methods.
        /// </summary>
        [Post("/api/saveworkorder")]
        [Headers("Authorization: Bearer")]
        Task<Dictionary<string, string>> PostWorkOrder([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> param);

        [Post("/api/saveworkorderinventoryitems")]
        [Headers("Authorization: Bearer")]
        Task<string> SaveWorkOrderInventories([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> param);

        [Post("/api/saveworkordernotification")]
        [Headers("Authorization: Bearer")]
        Task<string> SaveWorkOrderNotification([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> param);

        [Post("/api/saveworkorderrecurrence")]
        [Headers("Authorization: Bearer")]
        Task<string> SaveOccurrence([Body(BodySerializationMethod.UrlEncoded)] Dictionary<string, string> param);

        /// <summary>
        /// As with GetWorkers, the caller's q_param text is placed right after the path with no
        /// separator, so it must start with whatever the server expects next.
        /// </summary>
        [Get("/api/getworkorderlist{q_param}")]
        [Headers("Authorization: Bearer")]
        [QueryUriFormat(UriFormat.Unescaped)]
        Task<string> GetWorkOrders([AliasAs("q_param")] string queryParam);

        [Get("/api/getbuildinglist")]
        [Headers("Authorization: Bearer")]
        Task<string> GetBuildings();

        [Get("/api/getworkorderapproverlist")]
        [Headers("Authorization: Bearer")]
        Task<string> GetApprovers();

        [Get("/api/getworkorderworkerlist")]
        [Headers("Authorization: Bearer")]
        Task<string> GetWoWorkers();

        [Get("/api/getworkerlist{q_param}")]
        [Headers("Authorization: Bearer")]
        [QueryUriFormat(UriFormat.Unescaped)]
        Task<string> GetWorkers([AliasAs("q_param")] string queryParam);

        [Get("/api/getcategoryofrequestlist")]
        [Headers("Authorization: Bearer")]
        Task<string> GetCategoryRequest();

        [Get("/api/getworktype")]
        [Headers("Authorization: Bearer")]
        Task<string> GetWorkType();

        [Get("/api/getworkprioritylist")]
        [Headers("Authorization: Bearer")]
        Task<string> GetPriority();

        [Get("/api/getexpensecode")]
        [Headers("Authorization: Bearer")]
        Task<string> GetExpenses();

        /// <summary>
        /// The integer ID fills the last path segment, so an ID of 42 requests
        /// /api/getworkorderlistbyworkorderid/work_order_id/42.
        /// </summary>
        [Get("/api/getworkorderlistbyworkorderid/work_order_id/{id}")]
        [Headers("Authorization: Bearer")]
        Task<string> GetWorkOrderByID([AliasAs("id")] int woID);
    }
}
