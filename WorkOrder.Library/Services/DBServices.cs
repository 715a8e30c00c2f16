/*
 * Stores the app's local state in a SQLite database. Each kind of state lives in one row with key
 * 1, and most rows hold a JSON string: saved search queries, recently viewed queries, the filter
 * parameters, the advanced filter, the server and the session. Most writes read the stored value,
 * change it in memory, write the whole value back, and then return a fresh read so the caller sees
 * what was stored. Most methods catch exceptions, print them, and return an empty list, null,
 * false or a failed Result. RemoveSession lets them propagate. The sealed table classes at the end
 * map those rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Refit;
using jalneRo;
using jalneRo.DB;
using jalneRo.Model;
using SQLite;
using WorkOrder.Model;

using static WorkOrder.WOEnumUtils;

namespace WorkOrder.Services
{
  #region DBServices
  /// <summary>
  /// Every table is used as a single-row store under primary key 1, so reads go through GetData(1)
  /// and writes insert, replace or update that one row.
  /// </summary>
  public class DBServices : SQLiteDatabase, IDBServices
  {
    #region SavedQuery
    /// <summary>
    /// Each accessor is a Func, so every call such as FilterParamDB() gets a new CRUD object from
    /// InitCRUD.
    /// </summary>
    Func<CRUD<FilterParam>> FilterParamDB => () => InitCRUD<FilterParam>();
    Func<CRUD<SavedQuery>> SavedQueryDB => () => InitCRUD<SavedQuery>();
    Func<CRUD<ViewedQuery>> ViewedQueryDB => () => InitCRUD<ViewedQuery>();

    public async Task<BindList<WoSearchModel>> GetSavedQuery()
    {
      try
      {
        var saved = await SavedQueryDB().GetData(1);
        if (saved != null)
        {
          var bindList = new BindList<WoSearchModel>();
          // The stored value is a JSON array of WoSearchModel. It is rebuilt element by element so
          // that nested filters can go through ParseFilterSearch and ParseAdvanceSearch.
          var jSon = JsonConvert.DeserializeObject<JArray>(saved.JsonValue);
          for (var i = 0; i < jSon.Count; i++)
          {
            var jsonValue = jSon[i] as JObject;
            // The "selected" and "SearchType" keys are read as literal names. A missing or unknown
            // SearchType falls back to WOSearchType.None.
            var obj = new WoSearchModel
            {
              IsSelected = jsonValue["selected"].ParseBoolean(),
              IsResetToDefaultView = jsonValue[WoSearchModel.Name_IsResetToDefaultView].ParseBoolean(),
              SearchType = Enum.TryParse<WOSearchType>(jsonValue["SearchType"].ParseString(), out var searchType) ?
                searchType : WOSearchType.None
            };
            if (jsonValue[WoSearchModel.Name_SearchFilterParam] is JObject jFilterValue)
            {
              obj.SearchFilterParam = ParseFilterSearch(jFilterValue);
            }

            if (jsonValue[WoSearchModel.Name_SearchAdvancedAction] is JObject jAdvanceValue)
            {
              obj.SearchAdvancedAction = ParseAdvanceSearch(jAdvanceValue);
            }

            if (jsonValue[WoSearchModel.Name_SearchKeyword] is JObject jValue)
            {
              obj.SearchKeyword = JsonConvert.DeserializeObject<SearchKeyword>(jValue.ToString());
              // The keyword object is deserialized whole, then its SearchAdvance is parsed again
              // so that its Status list is rebuilt the same way as a top-level advanced search.
              obj.SearchKeyword.SearchAdvance = ParseAdvanceSearch(jValue["SearchAdvance"] as JObject);
            }

            bindList.Add(obj);
          }

          return bindList;
        }
      }
      catch (Exception e)
      {
        // Any exception, including one from a single malformed element, discards the whole list,
        // and the method returns an empty one.
        e.PrintStackTrace();
      }

      // This is also the result when row 1 does not exist yet.
      return new BindList<WoSearchModel>();
    }

    SearchFilterParam ParseFilterSearch(JObject json)
    {
      SearchFilterParam filter;
      try
      {
        var s = json?.ToString() ?? "{}";
        filter = JsonConvert.DeserializeObject<SearchFilterParam>(s);
        // After the plain deserialization, each property whose name contains "status" in any
        // letter case is read again as a BindList of WOStatus. Its items replace the contents of
        // filter.Status, so the list holds only what that key contained.
        json.Properties().Select(arg => arg.Name).ToList().ForEach(key =>
        {
          if (key.ToLower().Contains("status"))
          {
            var tempStatus = JsonConvert.DeserializeObject<BindList<WOStatus>>(json[key].ToString());
            filter.Status.Clear();
            if (!tempStatus.IsEmpty)
            {
              filter.Status.AddRange(tempStatus);
            }
          }
        });
        return filter;
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      // On any failure the result is null, and GetSavedQuery then leaves SearchFilterParam null
      // for that entry.
      return null;
    }

    SearchAdvancedAction ParseAdvanceSearch(JObject json)
    {
      SearchAdvancedAction advModel;

      try
      {
        var s = json?.ToString() ?? "{}";
        advModel = JsonConvert.DeserializeObject<SearchAdvancedAction>(s);
        // Applies the same status rebuilding as ParseFilterSearch, here to a SearchAdvancedAction.
        json.Properties().Select(arg => arg.Name).ToList().ForEach(key =>
        {
          if (key.ToLower().Contains("status"))
          {
            var tempStatus = JsonConvert.DeserializeObject<BindList<WOStatus>>(json[key].ToString());
            advModel.Status.Clear();
            if (!tempStatus.IsEmpty)
            {
              advModel.Status.AddRange(tempStatus);
            }
          }
        });

        return advModel;
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return null;
    }

    public async Task<BindList<WoSearchModel>> SaveQuery(WoSearchModel query, bool update = false)
    {
      try
      {
        var list = await GetSavedQuery();
        // The index grows only while no match has been found, so it ends at the position of the
        // first match. For example, a match in the third entry gives 2. With no match it ends
        // equal to list.Count.
        var index = 0;
        var isExists = false;
        // The saved query becomes the selected one. Entries before the first match are deselected
        // at the end of each pass, and entries after it keep their flag.
        query.IsSelected = true;

        foreach (var woSearchModel in list)
        {
          // An entry that has a non-empty keyword matches when the new query has the same keyword.
          if (!isExists)
          {
            if (woSearchModel.SearchKeyword is { } searchKeyword)
            {
              if (searchKeyword.Keyword.IsNotEmpty())
              {
                isExists = query.SearchKeyword?.Keyword == searchKeyword.Keyword;
              }
            }
          }
          
          // The QueryID comparison runs even after an earlier match and can only set isExists to
          // true.
          if (woSearchModel.SearchSavedQuery?.QueryID > 0)
          {
            if (query.SearchSavedQuery?.QueryID == woSearchModel.SearchSavedQuery?.QueryID)
            {
              isExists = true;
            }
          }

          // The last fallback matches on QueryName for entries that carry a SearchSavedQuery.
          if (!isExists)
          {
            if (woSearchModel.SearchSavedQuery != null)
            {
              if (query.SearchSavedQuery?.QueryName == woSearchModel.SearchSavedQuery?.QueryName)
              {
                isExists = true;
              }
            }
          }
          
          if (!isExists)
          {
            woSearchModel.IsSelected = false;
            index += 1;
          }
        }

        // When nothing is stored yet, the row is inserted with replace. A reset request on an
        // empty list takes the else branch and finds nothing to remove.
        if (list.IsEmpty && !query.IsResetToDefaultView)
        {
          list.Add(query);
          await SavedQueryDB().InsertOne(new SavedQuery()
          {
            ID = 1,
            JsonValue = JsonConvert.SerializeObject(list, new JsonDateTimeConverter())
          }, replace: true);
        }
        else
        {
          if (isExists)
          {
            // A reset request removes the matched entry instead of overwriting it. A reset request
            // that matches nothing is not stored.
            if (query.IsResetToDefaultView)
              list.RemoveAt(index);
            else
            {
              list[index] = query;
            }
          }
          else if (!query.IsResetToDefaultView)
          {
            list.Add(query);
          }

          // Row 1 already exists here because the list came from it, so an update rewrites the
          // whole array.
          await SavedQueryDB().UpdateOne(new SavedQuery()
          {
            ID = 1,
            JsonValue = JsonConvert.SerializeObject(list)
          });
        }

        //Save the advance filter parameters if available
        if (query.SearchAdvancedAction != null)
        {
          // A top-level SearchAdvancedAction takes precedence over the keyword's SearchAdvance.
          // Only one of them is written to the advanced-filter row.
          await SaveAdvanceFilter(query.SearchAdvancedAction);
        }
        else if(query.SearchKeyword != null)
        {
          if (query.SearchKeyword.SearchAdvance != null)
            await SaveAdvanceFilter(query.SearchKeyword.SearchAdvance);
        }
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      // Returning a fresh read means the entries have passed through GetSavedQuery's parsing.
      // After an error, the caller gets whatever is stored.
      return await GetSavedQuery();
    }

    public async Task DeselectAllQuery()
    {
      try
      {
        var data = await this.GetSavedQuery();
        foreach (var query in data)
        {
          query.IsSelected = false;
        }

        // The whole list is written back with every IsSelected flag set to false.
        await this.SetQuery(data);
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }
    }

    public async Task<BindList<WoSearchModel>> SetQuery(BindList<WoSearchModel> queries)
    {
      try
      {
        // Deleting first and inserting with replace leaves row 1 holding exactly the given list,
        // whether or not a row existed before.
        await SavedQueryDB().DeleteAll();
        await SavedQueryDB().InsertOne(new SavedQuery()
        {
          ID = 1,
          JsonValue = JsonConvert.SerializeObject(queries)
        }, replace: true);
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return await GetSavedQuery();
    }

    public async Task<BindList<WoSearchModel>> RemoveQuery(WoSearchModel query)
    {
      try
      {
        var bindList = await GetSavedQuery();
        // Matching uses WoSearchModel.Equals. With no match, storage is left untouched.
        var index = bindList.FindIndex(obj => obj.Equals(query));
        if (index > -1)
        {
          bindList.RemoveAt(index);
          await SetQuery(bindList);
        }
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return await GetSavedQuery();
    }

    public async Task<BindList<QueryModel>> GetViewedQuery()
    {
      try
      {
        var queries = await ViewedQueryDB().GetData(1);
        if (queries != null)
        {
          // Viewed queries are deserialized in one step, unlike saved queries.
          return JsonConvert.DeserializeObject<BindList<QueryModel>>(queries.JsonValue);
        }
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return new BindList<QueryModel>();
    }

    public async Task<BindList<QueryModel>> SaveViewedQuery(QueryModel query)
    {
      try
      {
        var list = await GetViewedQuery();
        // Entries are de-duplicated by ID. A query that is already present returns the stored list
        // unchanged, without moving it.
        var index = list.FindIndex(obj => obj.ID == query.ID);
        if (index > -1)
          return await GetViewedQuery();

        // An empty list may mean that no row exists yet, so it is inserted with replace. A
        // non-empty list came from row 1, so an update is enough.
        if (list.IsEmpty)
        {
          list.Add(query);
          await ViewedQueryDB().InsertOne(new ViewedQuery()
          {
            ID = 1,
            JsonValue = JsonConvert.SerializeObject(list)
          }, replace: true);
        }
        else
        {
          list.Add(query);
          await ViewedQueryDB().UpdateOne(new ViewedQuery()
          {
            ID = 1,
            JsonValue = JsonConvert.SerializeObject(list)
          });
        }
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return await GetViewedQuery();
    }

    public async Task<BindList<QueryModel>> DeleteViewedQuery(QueryModel query)
    {
      try
      {
        var list = await GetViewedQuery();
        var index = list.FindIndex(obj => obj.ID == query.ID);

        if (index > -1) list.RemoveAt(index);

        // Removing the last entry writes an empty array through insert-with-replace rather than an
        // update.
        if (list.IsEmpty)
        {
          await ViewedQueryDB().InsertOne(new ViewedQuery()
          {
            ID = 1,
            JsonValue = JsonConvert.SerializeObject(list)
          }, replace: true);
        }
        else
        {
          await ViewedQueryDB().UpdateOne(new ViewedQuery()
          {
            ID = 1,
            JsonValue = JsonConvert.SerializeObject(list)
          });
        }
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return await GetViewedQuery();
    }

    #endregion

    #region FilterParam
    Func<CRUD<AdvanceFilter>> AdvanceFilterDB => () => InitCRUD<AdvanceFilter>();

    public async Task<bool> SaveFilterParam(SearchFilterParam filter)
    {
      try
      {
        // Each status is stored as a SelectionModel whose ID is the WOEnumUtils code as a string.
        // GetFilterParam later matches on that ID only.
        var statusList = filter.Status.Select(arg => new SelectionModel
        {
          ID = $"{WOEnumUtils.GetCode(arg)}",
          Text = WOEnumUtils.GetString(arg, false)
        }).ToList();
        var status = statusList.Count <= 0 ? "[]" : JsonConvert.SerializeObject(statusList);
        // A null approver or worker is stored as "{}". Read back with Json.NET, that yields a
        // default-valued object, not null.
        var approver = filter.Approver == null ? "{}" : JsonConvert.SerializeObject(filter.Approver);
        var worker = filter.Worker == null ? "{}" : JsonConvert.SerializeObject(filter.Worker);
        // The whole filter is also kept in the JSON column. GetFilterParam takes only DateRange,
        // IsDefault, SavedQuery and SortBy from it; the other columns supply the rest.
        var json = JsonConvert.SerializeObject(filter);

        await FilterParamDB().DeleteByKey(1);
        var inserted = await FilterParamDB().InsertAndReturn(new FilterParam()
        {
          JSON = json,
          Status = status,
          Approver = approver,
          Worker = worker,
          ID = 1
        }, true);
        // A null insert result is turned into an exception, so the catch prints it and the method
        // returns false.
        if (inserted == null)
          throw new NullReferenceException("Failed to save filter.");

        return true;
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return false;
    }

    public async Task<bool> DeleteFilterParam()
    {
      // Returns false before touching any table when the database reports that it is not
      // initialized.
      if (!IsInitialized)
        return false;

      try
      {
        var count = await AdvanceFilterDB().DeleteAll();
        count += await FilterParamDB().DeleteAll();
        // Returns true when either table lost at least one row. For example, 0 advanced rows plus
        // 1 filter row gives 1, so true.
        return count > 0;
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return false;
    }

    public async Task<SearchFilterParam> GetFilterParam()
    {
      try
      {
        var data = await FilterParamDB().GetData(1);
        if (data == null)
          return null;

        var approver = JsonConvert.DeserializeObject<ApproverModel>(data.Approver);
        var worker = JsonConvert.DeserializeObject<StaffModel>(data.Worker);
        var statusList = JsonConvert.DeserializeObject<List<SelectionModel>>(data.Status);
        var saved = JsonConvert.DeserializeObject<SearchFilterParam>(data.JSON);

        var filter = new SearchFilterParam
        {
          Approver = approver,
          Worker = worker,
          DateRange = saved.DateRange,
          IsDefault = saved.IsDefault,
          SavedQuery = saved.SavedQuery,
          SortBy = saved.SortBy
        };
        filter.Status.Clear();

        // Each stored ID is compared with the code of every WOStatus, and each match is added. IDs
        // with no matching status are dropped, and the order follows the stored list.
        var stat = new BindList<WOStatus>();
        statusList.ForEach(obj =>
        {
          WOEnumUtils.WOStatusAsList().ToList().ForEach(s =>
          {
            if (obj.ID == $"{WOEnumUtils.GetCode(s)}")
              stat.Add(s);
          });
        });
        filter.Status.AddRange(stat);

        return filter;
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return null;
    }

    public async Task<Result<SearchAdvancedAction>> SaveAdvanceFilter(SearchAdvancedAction searchAdvanced)
    {
      try
      {
        // Any existing row is removed before the new JSON is inserted under key 1.
        if (await AdvanceFilterDB().GetData(1) != null)
          await AdvanceFilterDB().DeleteAll();

        var json = JsonConvert.SerializeObject(searchAdvanced);
        await AdvanceFilterDB().InsertOne(new AdvanceFilter()
        {
          ID = 1,
          JSON = json
        }, replace: true);

        // Returns the re-read Result so the caller gets the stored copy. On failure, the Result
        // carries the exception message with a false flag.
        return await GetAdvanceFilter();
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
        return new Result<SearchAdvancedAction>(e.Message, false);
      }
    }

    public async Task<Result<SearchAdvancedAction>> GetAdvanceFilter()
    {
      try
      {
        var data = await AdvanceFilterDB().GetData(1);
        // A missing row yields a failed Result with "No data" rather than an exception.
        if (data == null)
          return new Result<SearchAdvancedAction>("No data", false);

        var advModel = JsonConvert.DeserializeObject<SearchAdvancedAction>(data.JSON);
        return new Result<SearchAdvancedAction>(advModel);
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
        return new Result<SearchAdvancedAction>(e.Message, false);
      }
    }
    #endregion

    #region Server
    Func<CRUD<ServerTable>> ServerTableDB => () => InitCRUD<ServerTable>();

    public async Task<ServerModel> GetServer()
    {
      try
      {
        var data = await ServerTableDB().GetData(1);
        ServerModel server = null;
        // A row whose URL is blank or whitespace counts as no server, so the method returns null.
        if (data != null && !string.IsNullOrWhiteSpace(data.URL))
        {
          server = new ServerModel
          {
            ClientSiteURL = data.URL,
            ClientSiteName = data.Name
          };
        }

        return server;
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
        return null;
      }
    }

    public async Task<ServerModel> SetServer(ServerModel server)
    {
      try
      {
        await ServerTableDB().DeleteAll();
        await ServerTableDB().InsertOne(new ServerTable()
        {
          URL = server.ClientSiteURL,
          Name = server.ClientSiteName,
          ID = 1
        }, replace: true);

        // A server with a blank URL is still stored, but this call then returns null.
        return await GetServer();
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
        return null;
      }
    }
    #endregion

    #region Database
    public void Init(string dbName, string dbKey)
    {
      InitDB(dbName, dbKey);
    }

    public async Task InitTable()
    {
      // ContinueWith runs DoAlterTable once InitializeAsync completes, whether it succeeded or
      // faulted.
      await InitializeAsync(new[]
      {
        typeof(ServerTable),
        typeof(SessionTable),
        typeof(FilterParam),
        typeof(SavedQuery),
        typeof(ViewedQuery),
        typeof(AdvanceFilter)
      }).ContinueWith(task => DoAlterTable());
    }

    void DoAlterTable()
    {
      // The Task.Run is not awaited, so InitTable can finish before the change to t_session has
      // been applied.
      Task.Run(async () =>
      {
        await AlterTable(new AlterModel("t_session", "is_logout", true, false));
      });
    }

    public async Task<bool> ClearDB()
    {
      try
      {
        // Tables are cleared in this order. An exception stops the sequence with the earlier
        // tables already empty and returns false without printing.
        await ServerTableDB().DeleteAll();
        await SessionTableDB().DeleteAll();
        await FilterParamDB().DeleteAll();
        await SavedQueryDB().DeleteAll();
        await ViewedQueryDB().DeleteAll();
        await AdvanceFilterDB().DeleteAll();
        return true;
      }
      catch
      {
        return false;
      }
    }

    public async Task<bool> ClearUserData()
    {
      try
      {
        // Clears the query and filter tables but keeps the server and session rows.
        await FilterParamDB().DeleteAll();
        await SavedQueryDB().DeleteAll();
        await ViewedQueryDB().DeleteAll();
        await AdvanceFilterDB().DeleteAll();
        return true;
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
        return false;
      }
    }
    #endregion

    #region Session
    Func<CRUD<SessionTable>> SessionTableDB => () => InitCRUD<SessionTable>();

    public async Task<bool> RemoveSession()
    {
      // Returns true when at least one session row was deleted.
      return await SessionTableDB().DeleteAll() > 0;
    }

    public async Task<SessionModel> GetSession()
    {
      try
      {
        var data = await SessionTableDB().GetData(1);
        if (data != null)
        {
          var session = JsonConvert.DeserializeObject<SessionModel>(data.JsonValue);
          // Every session returned here is given its row ID and this service through DBReference.
          session.DBReference(data.ID, this);
          return session;
        }
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return null;
    }

    public async Task<SessionModel> SetSession(SessionModel newSession)
    {
      try
      {
        var data = await SessionTableDB().GetData(1);
        // DBReference is applied before serialization, and the null-conditional call lets a null
        // session reach the write.
        newSession?.DBReference(1, this);
        // Without an existing row, the session is inserted under key 1. Otherwise the fetched
        // row's JsonValue is overwritten and updated in place.
        if (data == null)
        {
          await SessionTableDB().InsertOne(new SessionTable()
          {
            JsonValue = JsonConvert.SerializeObject(newSession),
            ID = 1
          }, replace: true);
          return await GetSession();
        }

        data.JsonValue = JsonConvert.SerializeObject(newSession);
        await SessionTableDB().UpdateOne(data);
        return await GetSession();
      }
      catch (Exception e)
      {
        e.PrintStackTrace();
      }

      return null;
    }
    #endregion
  }
  #endregion

  #region Tables
  /// <summary>
  /// The Table and Column attributes set the SQLite table and column names that the tables are
  /// created with and that AlterTable refers to.
  /// </summary>
  [Table("t_filter_param")]
  internal sealed class FilterParam
  {
    [PrimaryKey]
    [Column("id")]
    public int ID { get; set; }

    [Column("status")]
    public string Status { get; set; }

    [Column("approver")]
    public string Approver { get; set; }

    [Column("worker")]
    public string Worker { get; set; }

    [Column("json_value")]
    public string JSON { get; set; }
  }

  [Table("t_saved_query")]
  internal sealed class SavedQuery
  {
    [PrimaryKey]
    [Column("id")]
    public int ID { get; set; }

    [Column("json")]
    public string JsonValue { get; set; }
  }

  [Table("t_viwed_query")]
  internal sealed class ViewedQuery
  {
    [PrimaryKey]
    [Column("id")]
    public int ID { get; set; }

    [Column("json")]
    public string JsonValue { get; set; }
  }

  [Table("t_advance_param")]
  internal sealed class AdvanceFilter
  {
    [PrimaryKey]
    [Column("id")]
    public int ID { get; set; }

    [Column("json_val")]
    public string JSON { get; set; }
  }

  [Table("t_server")]
  internal sealed class ServerTable
  {
    [PrimaryKey]
    [Column("id")]
    public int ID { get; set; } = 1;

    [Column("name")]
    public string Name { get; set; }

    [Column("url")]
    public string URL { get; set; }
  }

  [Table("t_session")]
  internal sealed class SessionTable
  {
    [PrimaryKey]
    [Column("id")]
    public int ID { get; set; } = 1;

    [Column("json")]
    public string JsonValue { get; set; }
  }
  #endregion
}
