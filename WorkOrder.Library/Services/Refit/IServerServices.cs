/*
 * Refit contract that fetches client sites, with is_test filling the route segment; no
 * Authorization header is sent.
 */
using Refit;
using System.Threading.Tasks;
using jalneRo;
using WorkOrder.Model;

namespace WorkOrder.Services.Refit
{
    public interface IServerServices
    {
        [Get("/api/getrworkclientsites/is_test_site/{is_test}")]
        Task<BindList<ServerModel>> GetServers([AliasAs("is_test")] string isTest);
    }
}
