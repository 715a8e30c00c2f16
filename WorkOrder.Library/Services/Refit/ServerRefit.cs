/*
 * Resolves the server API address at construction and fetches the server list. On test sites it
 * adds one fixed extra entry, and the result is sorted by site name.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using jalneRo;
using WorkOrder.Model;
using System.Linq;

namespace WorkOrder.Services.Refit
{
    public class ServerRefit : WORefitService
    {
        #region Constructors

        public ServerRefit() : base(true)
        {
            var tid = Constants.IsTestSite ? "staging" : "test";

            // When the WORKORDER_SERVER environment variable is set, it overrides the address
            // built from tid.
            BaseURL = System.Environment.GetEnvironmentVariable("WORKORDER_SERVER").Coalesce($"https://api-{tid}.workorder.example");
        }

        #endregion

        #region Services

        public async Task<BindList<ServerModel>> GetServers()
        {
            var service = For<IServerServices>(false);
            
            try
            {
                // Sends "1" on test sites and "0" otherwise, the same flag that decides whether
                // the extra entry below is added.
                var servers = await service.GetServers(Constants.IsTestSite? "1":"0");

                if (Constants.IsTestSite) 
                {
                    // Add live test site

                    var moreServer = JsonConvert.DeserializeObject<BindList<ServerModel>>("[{\"client_site_name\":\"Live Test Site\",\"client_site_url\":\"rwork-test\",\"is_test_site\":0}]");
                    
                    servers.AddRange(moreServer, false);
                }

                var sorted = (from item in servers orderby item.ClientSiteName select item);

                return sorted.ToBindList();
            }
            catch (System.Exception ex) { ex.PrintStackTrace(); }

            // Reached only after an exception, so callers must handle null rather than an empty
            // list.
            return null;
        }

        #endregion
    }
}
