/*
 * Contract for the app's server calls. It covers sign-in, token refresh hooks, device
 * registration, work-order search, retrieval, creation, updates, status changes, files, inventory,
 * equipment and lookup lists. There are two calling styles. Some methods return a Task of the
 * data, a DataServiceModel or a Result. Others report through an ApiDelegate or Action callback
 * and return a plain Task. GetSupplyAndParts, GetEquipments and GetWorkOrders exist in both
 * styles. Every data call takes the SessionModel to use, except the login, password, status,
 * server and device-registration calls.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using jalneRo;
using Refit;
using WorkOrder.Model;
using Xamarin.Forms;
using WorkOrder.Services.Refit;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Reactive;
using WorkOrder.Delegates;
using Newtonsoft.Json;
using System.Windows.Input;
using WOModel = WorkOrder.Model;

namespace WorkOrder.Services {
    public interface IDataService {
        EndPoint API { get; }
        void SetServer(ServerModel server);
        /// <summary>
        /// Same parameter list as Login: username, password, a success callback given the session
        /// and an error callback given a message. A matching method can therefore be assigned here.
        /// </summary>
        Func<string, string, Action<SessionModel>, Action<string>, Task> LoginRefit {
            get;
            set;
        }

        /// <summary>
        /// Settable, like OnOffline, so the command run for this event is supplied from outside the
        /// service.
        /// </summary>
        ICommand OnRefreshTokenFailure { get; set; }

        /// <summary>
        /// Maps the current session to a new session asynchronously; assignable so the refresh
        /// logic can be replaced.
        /// </summary>
        Func<SessionModel, Task<SessionModel>> RefreshTokenRefit { get; set; }

        bool FromWelcomePage { get; set; }

        Task ForgotPassword(string email, Action<ApiCallback> callback);

        ICommand OnOffline { get; set; }

        Task Login(string username, string password, Action<SessionModel> onSuccess, Action<string> onError);

        Task<OptsModel> GetFormOptions(SessionModel session);

        Task<UserInfo> GetUserInformation(SessionModel session);

        /// <summary>
        /// The dictionary arrives only through the callback; the returned Task carries no data.
        /// </summary>
        Task GetAdminList(ApiDelegate<Dictionary<string, string>> callback, SessionModel session);

        Task GetRepeatList(ApiDelegate<List<KeyValuePair<string, string>>> callback, SessionModel session);

        Task DeleteWorkOrder(string woID, SessionModel session, Action<ApiCallback> callback);

        /// <summary>
        /// notes is optional and defaults to null; a WorkOrder comes back as the task result.
        /// </summary>
        Task<WOModel.WorkOrder> ChangeStatus(string woID, string status, SessionModel session, string notes = null);

        Task GetInventoryCategory(ApiDelegate<BindList<InventoryCategory>> callback, InventoryModel wo, SessionModel session);

        Task<DataServiceModel<string>> SaveWorkOrderNotification(NotificationModel wo, string woID, SessionModel session);

        Task<DataServiceModel<string>> SaveWorkOrderInventories(string woID, BindList<InventoryModel> inventories, SessionModel session);
        /// <summary>
        /// isComplete and woReactivate are passed as separate flags. The response is a
        /// string-to-object dictionary wrapped in DataServiceModel.
        /// </summary>
        Task<DataServiceModel<Dictionary<string, object>>> SaveOccurrence(WOModel.WorkOrder wo, bool isComplete, bool woReactivate, SessionModel session);

        Task GetSupplyAndParts(ApiDelegate<BindList<SupplyPartModel>> callback, string woID, SessionModel session);

        /// <summary>
        /// Same data as the callback overload above, but returned wrapped in DataServiceModel.
        /// </summary>
        Task<DataServiceModel<BindList<SupplyPartModel>>> GetSupplyAndParts(string woID, SessionModel session);

        Task GetEquipments(ApiDelegate<WOEquipment> callback, SessionModel session);

        Task<DataServiceModel<WOEquipment>> GetEquipments(SessionModel session);

        /// <summary>
        /// Unlike the callback calls, this returns the price and quantity directly for the item
        /// picked by the parameter IDs.
        /// </summary>
        Task<InventoryCostQTY> InventoryCostandQTY(InventoryParameter invParam, SessionModel session);

        /// <summary>
        /// Takes no session and returns SelectionModel items in an ObservableCollection.
        /// </summary>
        Task<System.Collections.ObjectModel.ObservableCollection<jalneRo.Model.SelectionModel>> GetSatus();

        Task<BindList<ServerModel>> GetServers();

        /// <summary>
        /// deviceID is optional; the outcome is returned as Result of string.
        /// </summary>
        Task<Result<string>> RegisterDevice(string uid, string userName, string token, string deviceID = null);

        Task<Result<string>> UnregisterDevice(string token, string deviceID = null);

        Task<BindList<BlackoutDate>> GetBlackoutDates(DateTime selectedDate, SessionModel session);

        Task<BindList<RequesterModel>> GetRequester(SessionModel session);

        /// <summary>
        /// Results are paged by WOPaging and delivered through the callback, not the returned Task.
        /// </summary>
        Task SearchByKeyword(WOPaging paging, SearchKeyword searchParam, ApiDelegate<BindList<WOModel.WorkOrder>> callbak, SessionModel session);

        /// <summary>
        /// useOrderParam defaults to false, so callers must opt in to it.
        /// </summary>
        Task SearchAdvance(WOPaging paging, WOModel.SearchAdvancedAction searchParam, ApiDelegate<BindList<WOModel.WorkOrder>> callbak, SessionModel session, bool useOrderParam = false);

        Task SearchByFilterParameter(WOPaging pagging, SearchFilterParam searchParam, ApiDelegate<BindList<WOModel.WorkOrder>> callbak, SessionModel session);

        Task GetSavedQuery(ApiDelegate<BindList<QueryModel>> callback, SessionModel session);

        Task DeleteSavedQuery(int queryId, SessionModel session, ApiDelegate<string> callback);

        Task GetFilterParamByQuery(string queryID, SessionModel session, ApiDelegate<WOModel.WOSearchSavedQueryResults> callback);

        Task GetPermit(SessionModel session, int woID, ApiDelegate<PermitModel> callback);

        Task<BindList<WOModel.WorkOrder>> GetWorkOrders(Dictionary<string, string> param,  SessionModel session);

        Task<BindList<BuildingModel>> GetBuildings(SessionModel session);

        Task<BindList<ApproverModel>> GetApprovers(SessionModel session);

        Task<BindList<StaffModel>> GetWoWorkers(SessionModel session);

        /// <summary>
        /// Callback overload of GetWorkOrders above; param holds the query values as string pairs.
        /// </summary>
        Task GetWorkOrders(ApiDelegate<BindList<WOModel.WorkOrder>> callback, Dictionary<string, string> param, SessionModel session);

        /// <summary>
        /// buildingID is optional and defaults to null.
        /// </summary>
        Task GetWorkers(ApiDelegate<BindList<WorkerModel>> callback, SessionModel session, string buildingID = null);

        Task GetCategoryRequest(ApiDelegate<BindList<CategoryRequesterModel>> callback, SessionModel session);

        Task GetWorkType(ApiDelegate<BindList<WorkTypeModel>> callback, SessionModel session);

        /// <summary>
        /// Unlike most callback methods here, the session comes before the callback in this and
        /// GetExpenses.
        /// </summary>
        Task GetPriority(SessionModel session, ApiDelegate<BindList<PriorityModel>> callback);

        Task GetExpenses(SessionModel session, ApiDelegate<BindList<ExpenseModel>> callback);

        Task<Dictionary<string, string>> PostWorkOrder(PostWorkOrder wo, SessionModel session, bool isRecurring = false);

        /// <summary>
        /// Both flags default to false, so a plain call sets neither option.
        /// </summary>
        Task<Dictionary<string,string>> UpdateWorkOrder(WOModel.WorkOrder wo, SessionModel session, bool isDeleteAttachment = false, bool recurringUpdate = false);

        Task<Dictionary<string, object>> PostWoFile(string woID, string filePath, SessionModel session);
        /// <summary>
        /// Overload taking the file content as bytes plus its name instead of a path.
        /// </summary>
        Task<Dictionary<string, object>> PostWoFile(string woID, byte[] fileObject, string fileName, SessionModel session);

        Task<WOModel.WorkOrder> GetWorkOrderByID(string woID, SessionModel session);
    }
}
