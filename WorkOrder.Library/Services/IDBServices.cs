/*
 * Database contract covering saved search queries, filter parameters, the advanced search filter,
 * the chosen server, the user session, and clearing data. Init receives the database name and key;
 * InitTable is a separate asynchronous step.
 */
using System.Threading.Tasks;
using WorkOrder.Model;
using jalneRo;
using WOModel = WorkOrder.Model;

namespace WorkOrder.Services {
    public interface IDBServices {
        Task<BindList<WoSearchModel>> GetSavedQuery();
        /// <summary>
        /// update defaults to false; the call returns a query list rather than a single record.
        /// </summary>
        Task<BindList<WoSearchModel>> SaveQuery(WoSearchModel query,bool update = false);
        Task DeselectAllQuery();

        Task<bool> SaveFilterParam(SearchFilterParam filter);
        Task<SearchFilterParam> GetFilterParam();
        Task<bool> DeleteFilterParam();

        /// <summary>
        /// Advanced filter calls return their value wrapped in Result rather than bare.
        /// </summary>
        Task<Result<WOModel.SearchAdvancedAction>> SaveAdvanceFilter(WOModel.SearchAdvancedAction searchAdvanced);
        Task<Result<WOModel.SearchAdvancedAction>> GetAdvanceFilter();

        Task<ServerModel> GetServer();
        Task<ServerModel> SetServer(ServerModel server);
        Task<bool> ClearDB();
        Task<bool> ClearUserData();
        Task InitTable();
        void Init(string dbName, string dbKey);

        Task<SessionModel> GetSession();
        Task<SessionModel> SetSession(SessionModel newSession);
        Task<bool> RemoveSession();
    }
}
