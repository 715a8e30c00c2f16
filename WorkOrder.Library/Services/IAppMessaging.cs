/*
 * Contract exposing a read-only dictionary of string application data.
 */
using System.Collections.Generic;

namespace WorkOrder.Services {
    public interface IAppMessaging {
        Dictionary<string, string> AppData { get; }
    }
}
