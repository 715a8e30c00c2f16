/*
 * ServiceMethod lists the request variants: Get and four Post forms. IWOServices extends IServices
 * with access to the Refit, data and database services.
 */
using jalneRo.Services;
using Newtonsoft.Json;
using WorkOrder.Delegates;
using WorkOrder.Model;
using WorkOrder.Services;
using Xamarin.Forms;
using jalneRo;
using WorkOrder.Services.Refit;
using System.Net.Http;

namespace WorkOrder.Services {
    /// <summary>
    /// Numbered implicitly from Get = 0 to PostRecurring = 4.
    /// </summary>
    public enum ServiceMethod {
        Get,
        Post,
        PostMultipart,
        PostRaw,
        PostRecurring
    }

    public interface IWOServices : IServices {
        Refit.IRefitServices RefitService { get; }
        IDataService DataService { get; }
        IDBServices DBService { get; }
    }
}
