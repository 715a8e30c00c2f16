/*
 * Callback signature reporting an API call's success flag, typed payload and optional message.
 */
namespace WorkOrder.Delegates {
    public delegate void ApiDelegate<T>(bool isSuccess, T data, string message = null);
}
