/*
 * Builds the absolute URLs the client uses for each work order API call. Each endpoint path is a
 * private property. The public members combine it with the current site's subdomain from Server
 * through ApiUrl, which adds the "api" prefix and fills the BASE_URL template. Some members then
 * append a work order id as a path segment or a query parameter. Server is set only by the
 * constructor, and only BaseURL copes with it being null.
 */
using System;
using System.Globalization;
using jalneRo;
using static WorkOrder.Model.ServerModel;

namespace WorkOrder.Services {
    public class EndPoint {
        /// <summary>
        /// Slot {0} is the site subdomain (the first path segment when WORKORDER_SERVER is set) and {1} the path after the host; an empty path leaves a
        /// trailing slash.
        /// </summary>
        string BASE_URL => Environment.GetEnvironmentVariable("WORKORDER_SERVER") is var s && s.IsNotEmpty() ? s.TrimEnd('/') + "/{0}/{1}" : "https://{0}.workorders.example/{1}";
        string GetCredentials => "oauth2/usercredential";
        /// <summary>
        /// This and the paths below start with "/", which ApiUrl joins directly after "api".
        /// </summary>
        string GetClientSites => "/getrworkclientsites";
        string WorkOrderList => "/getworkorderlist";
        string ForgotPassword => "/getforgotpassword";
        string UserInformation => "/getuserinformation";
        string Approvers => "/getworkorderapproverlist";
        string WoWorkers => "/getworkorderworkerlist";
        string Workers => "/getworkerlist";
        string SearchByFilterWO => "/getworkordersearchbyfilterparameters";
        string ChangeStatusWO => "/getchangestatusworkorder";
        string Buildings => "/getbuildinglist";
        /// <summary>
        /// Same path as Buildings, so GetLocationsURL and GetBuildingsURL return the same URL.
        /// </summary>
        string Locations => "/getbuildinglist";
        string CategoryRequest => "/getcategoryofrequestlist";
        string Priority => "/getworkprioritylist";
        string WorkType => "/getworktype";
        string ExpenseCode => "/getexpensecode";
        string PostWorkOrder => "/saveworkorder";
        string SaveTicket => "/getworkordersaveticket";
        string PostWoFile => "/addfiletoworkorder";
        string WorkOrder => "/getworkorderlistbyworkorderid";
        string DeleteWorkOrder => "/getdeleteworkorderid";
        string FormOptions => "/getrequestformoptions";
        string GetFile => "/downloadfilefromworkorder";
        string GetSaveQuery => "/getsavequerylist";
        string DeleteSavedQuery => "/deletesavequery";
        string GetPermits => "/getfspermitdetailbyworkorderid";
        string Requester => "/getrequesterlist";
        string GetViewConditionsByQuery => "/getviewconditionsbyqueryid";
        string GetWorkorderSearchByKeyword => "/getworkordersearchbykeyword";
        string GetSearchWoAdvance => "/getworkordersearchworkorderadvance";
        string GetAdminList => "/getadminlist";
        string PostNotification => "/saveworkordernotification";
        string GetInventoryCategory => "/getinventoryitemlist";
        string PostInventories => "/saveworkorderinventoryitems";
        string GetRepeatList => "/getrepeatslist";
        string GetSupplyPart => "/getequipmentsupplyparts";
        string GetEquipments => "/getequipmentlist";
        string PostWORecurring => "/saveworkorderrecurrence";
        string BlackoutDates => "/getblackoutdates";
        Model.ServerModel Server { get; }

        public EndPoint(Model.ServerModel server) => Server = server;

        public string ApiUrl(string site, string path) =>
             string.Format(BASE_URL, site, $"api{path}");

        /// <summary>
        /// Does not read Server, so it works even while Server is null. The flag picks both the
        /// subdomain and the trailing value: false gives site "rwork-test" ending in
        /// "/is_test_site/0", and true gives "rwork-staging" ending in "/is_test_site/1".
        /// </summary>
        public string GetServerListURL(bool isTestSite = false) {
            var api = $"rwork-{(isTestSite ? "staging" : "test")}";
            return $"{ApiUrl(api, GetClientSites)}/is_test_site/{(isTestSite ? 1 : 0)}";
        }
        /// <summary>
        /// Each pair becomes a Key/Value path segment in enumeration order, and the result always
        /// ends in "/"; pairs (page, 2) and (status, open) give
        /// ".../api/getworkorderlist/page/2/status/open/", and an empty list gives
        /// ".../api/getworkorderlist/".
        /// </summary>
        public string WorkOrderListURL(BindList<System.Collections.Generic.KeyValuePair<string, string>> param) {
            var str = "/";
            foreach (var p in param)
                str += $"{p.Key}/{p.Value}/";
            return ApiUrl(Server.ClientSiteURL, WorkOrderList + str);
        }
        public string WOListURL => ApiUrl(Server.ClientSiteURL, WorkOrderList);
        /// <summary>
        /// The only member that checks Server for null, using an empty subdomain in that case;
        /// every other member throws NullReferenceException when Server is null.
        /// </summary>
        public string BaseURL => string.Format(BASE_URL, Server == null ? "" : Server.ClientSiteURL, "");
        public string GetCredentialsURL => string.Format(BASE_URL, Server.ClientSiteURL, GetCredentials);
        public string GetForgotPasswordURL => ApiUrl(Server.ClientSiteURL, ForgotPassword);
        public string GetUserInformationURL => ApiUrl(Server.ClientSiteURL, UserInformation);
        public string GetApproverURL => ApiUrl(Server.ClientSiteURL, Approvers);
        public string GetWoWorkerURL => ApiUrl(Server.ClientSiteURL, WoWorkers);
        public string GetWorkerURL => ApiUrl(Server.ClientSiteURL, Workers);
        public string GetSearchByFilterURL => ApiUrl(Server.ClientSiteURL, SearchByFilterWO);
        public string GetChangeStatusURL => ApiUrl(Server.ClientSiteURL, ChangeStatusWO);
        public string GetBuildingsURL => ApiUrl(Server.ClientSiteURL, Buildings);
        public string GetLocationsURL => ApiUrl(Server.ClientSiteURL, Locations);
        public string GetCategoryRequestURL => ApiUrl(Server.ClientSiteURL, CategoryRequest);
        public string GetPriorityURL => ApiUrl(Server.ClientSiteURL, Priority);
        public string GetWorkTypeURL => ApiUrl(Server.ClientSiteURL, WorkType);
        public string GetExpenseCodeURL => ApiUrl(Server.ClientSiteURL, ExpenseCode);
        public string PostWorkOrderURL => ApiUrl(Server.ClientSiteURL, PostWorkOrder);
        public string SaveTicketURL => ApiUrl(Server.ClientSiteURL, SaveTicket);
        public string PostWoFileURL => ApiUrl(Server.ClientSiteURL, PostWoFile);
        /// <summary>
        /// The id goes in as a path segment, so "42" gives
        /// ".../getworkorderlistbyworkorderid/work_order_id/42"; the query-style URLs below each
        /// use their own key: workorder_id for delete and file download, work_order_id for permits.
        /// </summary>
        public string GetWorkOrderByIdURL(string woID) =>
            ApiUrl(Server.ClientSiteURL, this.WorkOrder) + "/work_order_id/" + woID;
        public string DeleteWorkOrderURL(string woID) =>
            ApiUrl(Server.ClientSiteURL, DeleteWorkOrder) + $"?workorder_id={woID}";
        /// <summary>
        /// Returns the same URL as GetChangeStatusURL.
        /// </summary>
        public string ChangeStatusURL => ApiUrl(Server.ClientSiteURL, ChangeStatusWO);
        public string FormOptionsURL => ApiUrl(Server.ClientSiteURL, FormOptions);
        public string GetFileURL(int woID) => ApiUrl(Server.ClientSiteURL, GetFile) + "?workorder_id=" + woID;
        public string GetSaveQueryURL => ApiUrl(Server.ClientSiteURL, GetSaveQuery);
        public string DeleteSaveQueryURL => ApiUrl(Server.ClientSiteURL, DeleteSavedQuery);
        public string GetPermitsURL(int woID) =>
            ApiUrl(Server.ClientSiteURL, GetPermits) + "?work_order_id=" + woID;
        public string GetRequesterURL => ApiUrl(Server.ClientSiteURL, Requester);
        public string GetViewConditionsByQueryURL => ApiUrl(Server.ClientSiteURL, GetViewConditionsByQuery);
        public string GetWorkorderSearchByKeywordURL => ApiUrl(Server.ClientSiteURL, GetWorkorderSearchByKeyword);
        public string GetSearchWoAdvanceURL => ApiUrl(Server.ClientSiteURL, GetSearchWoAdvance);
        public string GetAdminListURL => ApiUrl(Server.ClientSiteURL, GetAdminList);
        public string PostNotificationURL => ApiUrl(Server.ClientSiteURL, PostNotification);
        public string GetInventoryCategoryURL => ApiUrl(Server.ClientSiteURL, GetInventoryCategory);
        public string PostInventoriesURL => ApiUrl(Server.ClientSiteURL, PostInventories);
        public string GetRepeatListURL => ApiUrl(Server.ClientSiteURL, GetRepeatList);
        public string GetSupplyPartURL(string woID) => $"{ApiUrl(Server.ClientSiteURL, GetSupplyPart)}/workorder_id/{woID}";
        public string GetEquipmentsURL => ApiUrl(Server.ClientSiteURL, GetEquipments);
        public string PostWoRecurringURL => ApiUrl(Server.ClientSiteURL, PostWORecurring);
        /// <summary>
        /// InvariantCulture keeps "/" as the separator, since "/" in a custom format becomes the
        /// current culture's date separator; month and day are zero-padded, so month 5 and day 3
        /// give "05/03/" followed by the four-digit year.
        /// </summary>
        public string GetBlackoutDatesURL(DateTime selectedDate) =>
            $"{ApiUrl(Server.ClientSiteURL, BlackoutDates)}?date_selected={selectedDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)}";
    }
}
