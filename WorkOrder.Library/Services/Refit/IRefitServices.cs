/*
 * Contract for token refresh and connectivity checks on top of IRefitService. The refresh and
 * token-fetch steps are settable delegates, so callers supply that behaviour at runtime.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalneRo;
using WorkOrder.Model;

namespace WorkOrder.Services.Refit
{
    public interface IRefitServices : IRefitService
    {
        Task<SessionModel> InvokeRefreshToken(SessionModel session);
        Func<SessionModel, Task<RefreshResult>> DoRefreshToken { get; set; }
        Func<Task<SessionModel>> DoGetToken { get; set; }
        Task<KeyValuePair<Boolean, String>> IsNetworkConnected();
    }
}
