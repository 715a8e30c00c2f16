/*
 * Builds query parameters for the work order search endpoints and passes the mapped work orders,
 * or an exception's message, to the caller's callback. Each method builds a dictionary from paging
 * data and the search input, and the keyword and filter searches also use the session user's role.
 * The dictionary is sent either as a query string or as a dictionary, and the reply is mapped to
 * work orders. Failures, including null inputs that throw, reach the callback as false plus the
 * message instead of propagating. DeleteSavedQuery uses the same callback pattern with the raw
 * reply.
 */
using jalneRo;
using System;
using System.Collections.Generic;
using System.Linq;
using static WorkOrder.Constants;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Utils;
using static WorkOrder.Services.Refit.AuthServiceExtension;

namespace WorkOrder.Services.Refit
{
	public static class SearchServices
	{

		/// <summary>
		/// The parameters depend on whether a filter was applied and on the role. A role other than
		/// admin, supervisor, requester or worker sends only limit and page.
		/// </summary>
		public static async System.Threading.Tasks.Task SearchByKeyword(this ISearchServices refit, WOPaging paging,
		 SearchKeyword searchParam,
		  ApiDelegate<jalneRo.BindList<WorkOrder.Model.WorkOrder>> callbak, SessionModel session)
		{
			try
			{
				// A null session or user info throws here, and the failure is reported through the
				// callback.
				WORole role = session.UserInfo.UserType;
				Dictionary<string, string> param = new Dictionary<string, string>
				{
					{ APIConfig.LIMIT, $"{paging.Limit}"},
					{ APIConfig.PAGE, $"{paging.Page}" }
				};
				if (searchParam.FilterParam == null)
				{ // User access search from query bookmarked or assigned work orders or requested work orders
					if (role == WORole.WORoleAdmin || role == WORole.WORoleSupervisor)
					{
						// A saved query with a positive ID sends that ID. A missing query, or an
						// ID of 0 or below, sends an empty query_id.
						param.Add("query_id", (searchParam.SavedQuery?.QueryID ?? -1) > 0 ? searchParam.SavedQuery.QueryID.ToString() : "");

						param.Add("keyword", searchParam.Keyword.Coalesce(""));
						param.Add("is_search_within_filter_selected", searchParam.SearchWithinSelected ? "1" : "0");
						param.Add("approver_id", "0");
						param.Add("worker_id", "0");
						// With no filter, admins and supervisors search every status: all codes
						// from WOStatusAsList are joined with ", " inside square brackets.
						param.Add("istatus", $@"[{WOEnumUtils.WOStatusAsList().Select(arg => WOEnumUtils.GetCode(arg).ToString()).Joined(", ")}]");
					}
					else if (role == WORole.WORoleRequester)
					{
						param.Add("keyword", searchParam.Keyword.Coalesce(""));
						param.Add("is_search_within_filter_selected", searchParam.SearchWithinSelected ? "1" : "0");
						// Requesters send approver_id and worker_id only when searching within the
						// selected filter. They never send query_id or istatus.
						if (searchParam.SearchWithinSelected)
						{
							param.Add("approver_id", "0");
							param.Add("worker_id", "0");
						}
					}
					else if (role == WORole.WORoleWorker)
					{
						param.Add("query_id", (searchParam.SavedQuery?.QueryID ?? -1) > 0 ? searchParam.SavedQuery.QueryID.ToString() : "");
						param.Add("keyword", searchParam.Keyword.Coalesce(""));
						param.Add("is_search_within_filter_selected", searchParam.SearchWithinSelected ? "1" : "0");
						// Workers add approver, worker and the full status list only when
						// searching within the selected filter.
						if (searchParam.SearchWithinSelected)
						{
							param.Add("approver_id", "0");
							param.Add("worker_id", "0");
							param.Add("istatus", $@"[{WOEnumUtils.WOStatusAsList().Select(arg => WOEnumUtils.GetCode(arg).ToString()).Joined(", ")}]");
						}
					}
				}
				else
				{// From filter
					if (role == WORole.WORoleAdmin || role == WORole.WORoleSupervisor)
					{
						// A positive saved query ID takes precedence over the filter's own query
						// ID. With neither, query_id is sent empty.
						if ((searchParam.SavedQuery?.QueryID ?? -1) > 0)
						{
							param.Add("query_id", searchParam.SavedQuery.QueryID.ToString());
						}
						else
						{
							param.Add("query_id", searchParam.FilterParam?.QueryID ?? "");
						}
						param.Add("keyword", searchParam.Keyword.Coalesce(""));
						param.Add("is_search_within_filter_selected", searchParam.SearchWithinSelected ? "1" : "0");
						param.Add("approver_id", searchParam.FilterParam.ApproverID);
						param.Add("worker_id", searchParam.FilterParam.WorkerID);
						// Here the filter's chosen statuses replace the full status list used when
						// there is no filter.
						param.Add("istatus", $@"[{searchParam.FilterParam.Status.Select(arg => WOEnumUtils.GetCode(arg).ToString()).Joined(", ")}]");
					}
					else if (role == WORole.WORoleRequester)
					{
						param.Add("keyword", searchParam.Keyword.Coalesce(""));
						param.Add("is_search_within_filter_selected", searchParam.SearchWithinSelected ? "1" : "0");
						if (searchParam.SearchWithinSelected)
						{
							param.Add("approver_id", searchParam.FilterParam.ApproverID);
							param.Add("worker_id", searchParam.FilterParam.WorkerID);
						}
					}
					else if (role == WORole.WORoleWorker)
					{
						param.Add("query_id", (searchParam.SavedQuery?.QueryID ?? -1) > 0 ? searchParam.SavedQuery.QueryID.ToString() : "");
						param.Add("keyword", searchParam.Keyword.Coalesce(""));
						param.Add("is_search_within_filter_selected", searchParam.SearchWithinSelected ? "1" : "0");
						if (searchParam.SearchWithinSelected)
						{
							param.Add("approver_id", searchParam.FilterParam.ApproverID);
							param.Add("worker_id", searchParam.FilterParam.WorkerID);
							param.Add("istatus", $@"[{searchParam.FilterParam.Status.Select(arg => WOEnumUtils.GetCode(arg).ToString()).Joined(", ")}]");
						}
					}
				}
				// All parameters travel as one query string that starts with "?".
				var apiResult = await refit.SearchByKeyword("?" + param.GetUrlParam());
				callbak?.Invoke(true, apiResult.MappingWO(), null);
			}
			catch (Exception exc)
			{
				callbak?.Invoke(false, null, exc.Message);
			}
		}

		/// <summary>
		/// Unlike the keyword search, the parameters are sent as a dictionary and do not depend on
		/// the role. The session is used only when mapping the results.
		/// </summary>
		public static async System.Threading.Tasks.Task SearchAdvance(this ISearchServices refit, WOPaging paging,
		 SearchAdvancedAction searchParam,
		  ApiDelegate<jalneRo.BindList<WorkOrder.Model.WorkOrder>> callbak, SessionModel session, bool useOrderParam = false)
		{
			try
			{
				Dictionary<string, object> param = new Dictionary<string, object>
				{
					{ "page", $"{paging.Page}" },
					{"limit", $"{paging.Limit}" }

				};

				// The order field and type are added only on request, so callers without sorting
				// details send neither key.
				if (useOrderParam)
				{
					param.Add(APIConfig.ORDER_FIELD, paging.OrderField);
					param.Add(APIConfig.ORDER_TYPE, paging.OrderType);
				}

				// Status codes are summed into one number. For example, statuses with codes 2 and
				// 8 send workorder_status 10, and an empty selection sends the sum over every
				// status in ListOfWOStatus.
				var status = 0;
				if (searchParam.Status.IsEmpty)
				{
					WOEnumUtils.ListOfWOStatus().ForEach(arg => status += WOEnumUtils.GetCode(arg));
				}
				else
				{
					searchParam.Status.ToList().ForEach(arg => status += WOEnumUtils.GetCode(arg));
				}
				param.Add("workorder_status", $"{status}");
				param.Add("building_id", searchParam.BuildingID.Coalesce("0"));
				param.Add("location_id", searchParam.LocationID.Coalesce("0"));
				param.Add("requester_id", searchParam.RequestedID.Coalesce("0"));
				param.Add("approver_id", searchParam.ApproverID.Coalesce("0"));
				param.Add("workorder_id", searchParam.WorkOrderID.Coalesce("0"));
				// A negative AssignedID, such as -1, is sent as 0.
				param.Add("worker_id", $"{(searchParam.AssignedID < 0 ? 0 : searchParam.AssignedID)}");
				// The ID range is sent as From-To only when a start ID exists and the context
				// range is in use. For example, 100 and 200 give "100-200", and an empty end gives
				// "100-". Otherwise the range is "0".
				if ((!searchParam.WorkOrderIDFrom.IsEmpty()) && searchParam.UseContextRange)
				{
					param.Add("id_range", $"{searchParam.WorkOrderIDFrom}-{searchParam.WorkOrderIDTo}");
				}
				else
				{
					param.Add("id_range", "0");
				}
				param.Add("date_id", searchParam.DateID.Coalesce("0"));
				// The date range follows the same rule as the ID range, except that the fallback
				// is an empty string instead of "0".
				if ((!searchParam.DateFrom.IsEmpty()) && searchParam.UseContextRange)
				{
					param.Add("date_range", $"{searchParam.DateFrom}-{searchParam.DateTo}");
				}
				else
				{
					param.Add("date_range", "");
				}
				param.Add("sort_by", searchParam.SortByID.Coalesce("0"));
				param.Add("sort_type", searchParam.SortTypeID.Coalesce("0"));
				// view_by is added only when ViewByID parses as a whole number, so a null or
				// non-numeric value leaves the key out.
				if (Int32.TryParse(searchParam.ViewByID, out var viewById))
				{
					param.Add("view_by", $"{viewById}");
				}
				param.Add("is_default_setting", $"{(searchParam.IsDefault ? 1 : 0)}");
				param.Add("query_name", searchParam.QueryName.Coalesce(""));
				param.Add("category_of_request_id", searchParam.CategoryID.Coalesce("0"));
				// date_range_id is sent with the same value as date_id.
				param.Add("date_range_id", searchParam.DateID.Coalesce("0"));
				var value = await refit.SearchAdvance(param);
				callbak?.Invoke(true, value.MappingWO(session), null);
			}
			catch (Exception exc)
			{
				exc.PrintStackTrace();
				callbak?.Invoke(false, null, exc.Message);
			}
		}

		/// <summary>
		/// Sends fixed default parameters and ignores searchParam. The server receives query_name
		/// "reset" with is_default_setting 1, which is the only value in the dictionary that is not
		/// a string.
		/// </summary>
		public static async System.Threading.Tasks.Task SearchAdvanceReset(this ISearchServices refit, WOPaging paging,
		 SearchAdvancedAction searchParam,
		  ApiDelegate<jalneRo.BindList<WorkOrder.Model.WorkOrder>> callbak, SessionModel session, bool useOrderParam = false)
		{
			try
			{
				Dictionary<string, object> param = new Dictionary<string, object>
				{
					{ "page", $"{paging.Page}" },
					{"limit", $"{paging.Limit}" },
					{ "workorder_status", "0" },
					{ "building_id", "0" },
					{ "location_id", "0" },
					{ "requester_id", "0" },
					{ "worker_id", "0" },
					{ "category_of_request_id", "0" },
					{ "view_by", "0" },
					{ "sort_by", "1" },
					{ "is_default_setting", 1 },
					{ "sort_type", "1" },
					{ "query_name", "reset" }
				};

				if (useOrderParam)
				{
					param.Add(APIConfig.ORDER_FIELD, paging.OrderField);
					param.Add(APIConfig.ORDER_TYPE, paging.OrderType);
				}

				// Workers also send empty date_range, approver_id and workorder_id; other roles
				// leave those keys out.
				if (session.UserInfo.UserType == WORole.WORoleWorker)
				{
					param.Add("date_range", "");
					param.Add("approver_id", "");
					param.Add("workorder_id", "");
				}

				var value = await refit.SearchAdvance(param);
				callbak?.Invoke(true, value.MappingWO(session), null);
			}
			catch (Exception exc)
			{
				exc.PrintStackTrace();
				callbak?.Invoke(false, null, exc.Message);
			}
		}

		// Searching by filter param
		public static async System.Threading.Tasks.Task SearchByFilterParameter(this ISearchServices refit, WOPaging pagging,
		 SearchFilterParam searchParam,
		  ApiDelegate<BindList<WorkOrder.Model.WorkOrder>> callbak, SessionModel session)
		{
			// The filter search sends a query string whose keys depend on the role, and it always
			// sorts ascending.
			try
			{
				var role = session.UserInfo.UserType;
				Dictionary<string, string> param = new Dictionary<string, string>
				{
					{ APIConfig.LIMIT, $"{pagging.Limit}" },
					{ APIConfig.PAGE, $"{pagging.Page}" }
				};
				param.Add("getrecord_count", "0");

				if (role == WORole.WORoleAdmin || role == WORole.WORoleSupervisor)
				{
					// Only admins and supervisors send query_id. With no saved query they send 0
					// here, while the keyword search sends an empty string.
					param.Add("query_id", $"{searchParam.SavedQuery?.QueryID ?? 0}");
				}
				param.Add("approver_id", searchParam.Approver?.ID ?? "0");
				param.Add("worker_id", searchParam.Worker?.ID ?? "0");
				if (role != WORole.WORoleRequester)
				{
					// Codes are joined with commas and no spaces, and a comma is added only once
					// status already holds a code. For example, codes 1 and 3 give istatus
					// "[1,3]". Requesters send no istatus.
					var status = "";
					if (searchParam.Status.IsEmpty)
					{
						WOEnumUtils.WOStatusAsList().ToList().ForEach(arg =>
						{
							status += $"{(status.IsEmpty() ? "" : ",")}{WOEnumUtils.GetCode(arg)}";
						});
					}
					else
					{
						searchParam.Status.ToList().ForEach(arg =>
						{
							status += $"{(status.IsEmpty() ? "" : ",")}{WOEnumUtils.GetCode(arg)}";
						});
					}
					param.Add("istatus", $"[{status}]");
				}
				// Only workers and supervisors send the date range and the default flag; admins
				// and requesters do not.
				if (role == WORole.WORoleWorker || role == WORole.WORoleSupervisor)
				{
					param.Add("date_range_id", searchParam.DateRange?.ID ?? "0");
					param.Add("is_set_default", $"{(searchParam.IsDefault ? 1 : 0)}");
				}
				// Workers sort by requester, and every other role sorts by status_id.
				param.Add("sort_field", role == WORole.WORoleWorker ? "requester" : "status_id");
				param.Add("sort_type", "ASC");

				var apiResult = await refit.SearchFilterParameter("?" + param.GetUrlParam());
				callbak?.Invoke(true, apiResult.MappingWO(session), null);
			}
			catch (Exception exc)
			{
				exc.PrintStackTrace();
				callbak?.Invoke(false, null, exc.Message);
			}
		}

		public static async System.Threading.Tasks.Task DeleteSavedQuery(this ISearchServices refit, string queryId, ApiDelegate<string> callback)
		{
			try
			{
				// A null queryId sends "?query_id=" with no value. The raw reply is passed to the
				// callback without parsing.
				var json = await refit.DeleteSavedQuery($"?query_id={queryId}");
				callback?.Invoke(true, json, null);
			}
			catch (Exception ex)
			{
				ex.PrintStackTrace();
				callback?.Invoke(false, null, ex.Message);
			}
		}
	}
}
