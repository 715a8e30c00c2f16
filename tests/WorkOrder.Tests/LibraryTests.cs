/*
 * Checks WorkOrder.Library's rules without a live server. These cover mapping a server reply into
 * work orders, edit and approval rights by role and status, and the text and colour of a status.
 * The last test builds a search query from a filter through the project's ISearchServices Refit
 * interface. That test sends its request through the Capture handler, which records it and always
 * answers with Reply. The test can then check both the URL the filter produced and that the reply
 * was parsed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using jalneRo;
using Refit;
using WorkOrder.Model;
using WorkOrder.Services.Refit;
using WorkOrder.Utils;
using Xamarin.Forms;
using Xunit;

namespace WorkOrder.Tests
{
    // Rules of WorkOrder.Library the jobs rest on: parsing a server reply, edit rights by role,
    // status colour and text, the search query built from a filter (sent through the project's own Refit classes).
    public class LibraryTests
    {
        /// <summary>
        /// A single order wrapped under the key "0". It is followed by an element that is not an
        /// object, which mapping must skip: the test expects exactly one order. The status "4" must
        /// map to WOStatusAssigned.
        /// </summary>
        const string Reply = @"[{""0"":{""workorder_id"":""15"",""workorder_description"":""Leak"",""workorder_status"":""4"",
            ""scheduled_maintenance_is_scheduled"":""2"",""workorder_priority_id"":""3"",""workorder_priority_name"":""Urgent"",
            ""workorder_request_category_id"":""1"",""request_category_name"":""Plumbing"",""workorder_building_id"":""1"",""building_name"":""Main Hall"",
            ""workorder_location_id"":""11"",""location_name"":""Lobby"",""scheduled_maintenance_requester_id"":2,
            ""requester_contact_information"":{""first_name"":""Rita"",""last_name"":""Requester"",""emailaddress"":""rita@x""}}}, {""1"":""not an object""}]";

        /// <summary>
        /// Only the role, worker ID and hours flag are set. Every other session field stays at its
        /// default.
        /// </summary>
        static SessionModel Session(WORole role, string workerID = null) => new SessionModel
        {
            UserInfo = new UserInfo { UserType = role, WorkerID = workerID, AllowWorkerInputHoursWO = true }
        };

        /// <summary>
        /// editing is passed as a delegate that the permission object reads. The default recurring
        /// value "0" gives the non-recurring case that the tests compare against.
        /// </summary>
        static WOPermission Permission(WORole role, WOStatus status, string recurring = "0", bool editing = true, string workerID = null) =>
            new WOPermission(Session(role, workerID), () => editing, new Model.WorkOrder { Status = status, ScheduleMaintenance = recurring });

        [Fact]
        public void ServerReplyBecomesWorkOrders()
        {
            var list = Reply.MappingWO();

            var wo = Assert.Single(list);
            Assert.Equal("15", wo.ID);
            // TypeID is the ID with an "E" prefix for a work order, so ID 15 gives "E15".
            Assert.Equal("E15", wo.TypeID);
            Assert.Equal(WOStatus.WOStatusAssigned, wo.Status);
            Assert.Equal(ItemType.WO, wo.ItemType);
            Assert.Equal(("3", "Urgent"), (wo.Priority.ID, wo.Priority.Name));
            Assert.Equal("Plumbing", wo.CategoryRequester.RC_Name);
            Assert.Equal(("Main Hall", "Lobby"), (wo.Building.Name, wo.Location.Name));
            Assert.Equal("Rita Requester", wo.Requester.FullName);

            // fields the server sends as null are read as absent
            wo = @"{""workorder_id"":""16"",""requester_first_name"":""Rob"",""requester_contact_information"":null,
                ""workorder_routes"":null,""workers"":null,""materials"":null,""workorder_user_inventory_items"":null}".ParseWorkOrder();
            // With the nested contact set to null, the requester's name comes from the flat
            // requester_first_name field.
            Assert.Equal("Rob", wo.Requester.FirstName);
            Assert.Empty(wo.ApprovalRoutes);
            Assert.Empty(wo.Workers);
            Assert.Empty(wo.Materials);
            Assert.Empty(wo.Inventory);

            // a phone set to the Thai calendar still reads the server's dates as they are
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            try { wo = @"{""workorder_id"":""17"",""workorder_calendar_date"":""2026-12-10 00:00:00""}".ParseWorkOrder(); }
            finally { CultureInfo.CurrentCulture = culture; }
            Assert.Equal(new DateTime(2026, 12, 10), wo.WorkOrderDate);
        }

        [Fact]
        public void EditRightsFollowRoleAndStatus()
        {
            Assert.True(Permission(WORole.WORoleRequester, WOStatus.WOStatusNew).CanEditBuilding);
            Assert.False(Permission(WORole.WORoleRequester, WOStatus.WOStatusAssigned).CanEditBuilding);
            Assert.True(Permission(WORole.WORoleAdmin, WOStatus.WOStatusAssigned).CanEditBuilding);
            // Even an admin on an assigned order gets no edit rights while the editing delegate
            // returns false.
            Assert.False(Permission(WORole.WORoleAdmin, WOStatus.WOStatusAssigned, editing: false).CanEditBuilding);
            Assert.False(Permission(WORole.WORoleWorker, WOStatus.WOStatusNew).CanEditDescription);
            // For a supervisor on an assigned order, completion can be edited only when the order
            // is recurring: "3" allows it and the default "0" does not.
            Assert.True(Permission(WORole.WORoleSupervisor, WOStatus.WOStatusAssigned, recurring: "3").CanEditCompletion);
            Assert.False(Permission(WORole.WORoleSupervisor, WOStatus.WOStatusAssigned).CanEditCompletion);
            Assert.False(Permission(WORole.WORoleRequester, WOStatus.WOStatusNew).CanEditNotes);

            // a worker records hours on his own row only
            Assert.True(Permission(WORole.WORoleWorker, WOStatus.WOStatusAssigned, workerID: "7").CanEditWorkerCostItem("7"));
            Assert.False(Permission(WORole.WORoleWorker, WOStatus.WOStatusAssigned, workerID: "7").CanEditWorkerCostItem("8"));
        }

        [Fact]
        public void ApprovalButtonsFollowRoleAndStatus()
        {
            var wo = new Model.WorkOrder { Status = WOStatus.WOStatusNew };
            // The pair holds the two actions a user can take on an order. A new order gives a
            // supervisor Reject and Approve, and a requester Delete only.
            Assert.Equal((WOActionEnum.Reject, WOActionEnum.Approve), Session(WORole.WORoleSupervisor).UserInfo.ApprovalPermission(wo));
            Assert.Equal((WOActionEnum.Delete, WOActionEnum.Nothing), Session(WORole.WORoleRequester).UserInfo.ApprovalPermission(wo));
            wo.Status = WOStatus.WOStatusInProgress;
            Assert.Equal((WOActionEnum.Nothing, WOActionEnum.Update), Session(WORole.WORoleWorker).UserInfo.ApprovalPermission(wo));
        }

        [Fact]
        public void StatusGivesItsColourAndText()
        {
            var wo = new Model.WorkOrder { Status = WOStatus.WOStatusAssigned };
            Assert.Equal("ASSIGNED", wo.TextStatus);
            // The colour is compared as the hex string that Xamarin.Forms makes from these RGB
            // values.
            Assert.Equal(Color.FromRgb(153, 69, 128).ToHex(), wo.ColorStatus);
            wo.Status = WOStatus.WOStatusFollowUpNeeded;
            Assert.Equal("FOLLOW UP", wo.TextStatus);
            Assert.Equal("Follow up Needed", WOStatus.WOStatusFollowUpNeeded.GetString());

            // the pickers list each status once, InProgress left out
            Assert.Equal("1,2,4,16,32,64,128,256", WOEnumUtils.WOStatusAsList().Joined(","));
        }

        [Fact]
        public async Task FilterBecomesSearchQuery()
        {
            var server = new Capture();
            // The address is never contacted because Capture answers every request. The "/north"
            // base path must still appear in the request path.
            var refit = RestService.For<ISearchServices>(new HttpClient(server) { BaseAddress = new Uri("http://127.0.0.1:9/north") });
            // Checks which implementation class RestService.For returns for ISearchServices.
            Assert.Equal("Refit.Implementation.GeneratedWorkOrder_Library+WorkOrderServicesRefitISearchServices", refit.GetType().FullName);

            var filter = new SearchFilterParam { Worker = new StaffModel { ID = "3" } };
            // The statuses are sent as a bracketed list of their numbers, in the order they were
            // added: istatus=[4,256].
            filter.Status.AddRange(new[] { WOStatus.WOStatusAssigned, WOStatus.WOStatusOnHold });
            var ok = false;
            // The callback sees one order because Capture answers with Reply, which maps to
            // exactly one work order.
            await refit.SearchByFilterParameter(new WOPaging { Page = 2, Limit = 25 }, filter, (s, d, m) => ok = s && d.Count == 1, Session(WORole.WORoleSupervisor));

            Assert.True(ok);
            Assert.Equal("/north/api/getworkordersearchbyfilterparameters", server.Request.RequestUri.AbsolutePath);
            var query = Uri.UnescapeDataString(server.Request.RequestUri.Query);
            // Splitting on '&' after unescaping checks each parameter on its own, whatever their
            // order. The filter's unset fields are sent as 0.
            foreach (var part in new[] { "limit=25", "page=2", "query_id=0", "approver_id=0", "worker_id=3", "istatus=[4,256]", "date_range_id=0", "is_set_default=0", "sort_field=status_id" })
                Assert.Contains(part, query.TrimStart('?').Split('&'));
        }

        class Capture : HttpMessageHandler
        {
            public HttpRequestMessage Request;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Request = request;
                // A new response object is made for each call, so the handler can answer more than
                // once.
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(Reply) });
            }
        }
    }
}
