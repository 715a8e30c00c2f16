/*
 * Wraps a service call's payload with a success flag and optional message. The one-argument
 * constructor marks the result successful. TokenExpired is the only member that can be set after
 * construction.
 */
namespace WorkOrder.Model {
    public class DataServiceModel<T> {
        public bool IsSuccess { get; }
        public string Message { get; }
        public T Data { get; }
        public bool TokenExpired {
            get;
            set;
        }

        public DataServiceModel(T data, string message = null) : this(true, data, message) { }

        public DataServiceModel(bool success, T data, string message = null) {
            Data = data;
            IsSuccess = success;
            Message = message;
        }
    }
}
