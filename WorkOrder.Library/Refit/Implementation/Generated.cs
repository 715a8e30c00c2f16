/*
 * Six REST service interfaces get their concrete clients here, and each client turns an interface
 * call into an HTTP request through Refit. Every class keeps the same two collaborators, an
 * HttpClient and an IRequestBuilder, which it receives at construction and never changes. A call
 * puts its arguments into an object array in declaration order. It asks the builder for the
 * request function that matches the method name and parameter types, runs that function with the
 * client and the array, and casts the object it gets back to the method's declared Task type.
 * Every method appears twice with identical bodies: once as an explicit interface implementation
 * and once as a public virtual method.
 */
using System;
using Refit;

namespace Refit.Implementation {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Reflection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Refit;
    
    
    /// <summary>
    /// Every nested class below is reached only through reflection by its interface type, so the
    /// containing class needs no public members and is hidden from editors.
    /// Refit finds it by name: "Generated" and the assembly name with "_" for ".".
    /// </summary>
    [ExcludeFromCodeCoverageAttribute()]
    [DebuggerNonUserCodeAttribute()]
    [WorkOrder.LibraryRefitInternalGenerated.PreserveAttribute()]
    [ObfuscationAttribute(Exclude=true)]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal static class GeneratedWorkOrder_Library {
        
        /// <summary>
        /// Implements the auth service interface, which has a single call that fetches a
        /// jalneRo.BindList of BlackoutDate items for a date string. The builder works out the
        /// verb, path and parameter placement from the interface method's declaration, so this
        /// class only forwards values and casts the result.
        /// </summary>
        [ExcludeFromCodeCoverageAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [WorkOrder.LibraryRefitInternalGenerated.PreserveAttribute()]
        [ObfuscationAttribute(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class WorkOrderServicesRefitIAuthServices : global::WorkOrder.Services.Refit.IAuthServices {
            
            /// <summary>
            /// Turns a method name and a parameter type list into a callable request function.
            /// Every call on this instance uses it, so it must be set before any method runs, and
            /// it cannot be replaced afterwards.
            /// </summary>
            private readonly IRequestBuilder requestBuilder;
            
            /// <summary>
            /// Stores both collaborators exactly as passed. If requestBuilder is null, the first
            /// method call throws NullReferenceException when it reaches the builder, not here.
            /// </summary>
            public WorkOrderServicesRefitIAuthServices(HttpClient client, IRequestBuilder requestBuilder) {
                this.Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            /// <summary>
            /// The property is get-only, so one instance always sends through the same client. Each
            /// request function receives this client as its first argument.
            /// </summary>
            public HttpClient Client { get; }
            
            /// <summary>
            /// Callers holding an IAuthServices reference land in this explicit implementation,
            /// never in the virtual method below. Overriding the virtual method in a subclass
            /// therefore does not change what interface callers get.
            /// </summary>
            Task<jalneRo.BindList<global::WorkOrder.Model.BlackoutDate>> global::WorkOrder.Services.Refit.IAuthServices.GetBlackoutDates(string selectedDate) {
                // The request function binds values by position, so the array order must follow
                // the interface method's parameter order. Here the single slot holds selectedDate,
                // passed on unchanged even when it is null.
                object[] arguments = new object[] {
                        selectedDate};
                // The name plus a single typeof(string) identifies the interface method, and the
                // builder returns a function that takes (HttpClient, object[]). The object it
                // returns is cast to the declared Task type. If the interface's return type and
                // this cast ever differ, each call throws InvalidCastException.
                return ((Task<jalneRo.BindList<global::WorkOrder.Model.BlackoutDate>>)(this.requestBuilder.BuildRestResultFuncForMethod("GetBlackoutDates", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Same body as the explicit version above. Callers typed as this concrete class reach
            /// this one, and it is the only copy a subclass can override.
            /// </summary>
            public virtual Task<jalneRo.BindList<global::WorkOrder.Model.BlackoutDate>> GetBlackoutDates(string selectedDate) {
                object[] arguments = new object[] {
                        selectedDate};
                return ((Task<jalneRo.BindList<global::WorkOrder.Model.BlackoutDate>>)(this.requestBuilder.BuildRestResultFuncForMethod("GetBlackoutDates", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
        }
        
        /// <summary>
        /// Implements the server list interface. Its single call sends a string flag and gets back
        /// a jalneRo.BindList of ServerModel items through the same builder-and-cast path.
        /// </summary>
        [ExcludeFromCodeCoverageAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [WorkOrder.LibraryRefitInternalGenerated.PreserveAttribute()]
        [ObfuscationAttribute(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class WorkOrderServicesRefitIServerServices : global::WorkOrder.Services.Refit.IServerServices {
            
            /// <summary>
            /// Belongs to this instance only. Two instances built with different builders construct
            /// their requests independently of each other.
            /// </summary>
            private readonly IRequestBuilder requestBuilder;
            
            /// <summary>
            /// Keeps the same constructor shape as the other clients, (HttpClient,
            /// IRequestBuilder), so whatever creates one of these classes can create any of them
            /// the same way.
            /// </summary>
            public WorkOrderServicesRefitIServerServices(HttpClient client, IRequestBuilder requestBuilder) {
                this.Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            public HttpClient Client { get; }
            
            /// <summary>
            /// isTest is typed as string, not bool, so the caller's exact text goes into the
            /// request. The Type array must say typeof(string) for the lookup to find this method.
            /// </summary>
            Task<jalneRo.BindList<global::WorkOrder.Model.ServerModel>> global::WorkOrder.Services.Refit.IServerServices.GetServers(string isTest) {
                object[] arguments = new object[] {
                        isTest};
                // Traced for GetServers("true"): arguments is {"true"}, the types are {string},
                // the builder's function runs with (Client, {"true"}), and its object result is
                // cast to Task<jalneRo.BindList<ServerModel>>.
                return ((Task<jalneRo.BindList<global::WorkOrder.Model.ServerModel>>)(this.requestBuilder.BuildRestResultFuncForMethod("GetServers", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy for callers typed as the concrete class. Changes to the request it sends
            /// must be made in the interface declaration, because this body only forwards.
            /// </summary>
            public virtual Task<jalneRo.BindList<global::WorkOrder.Model.ServerModel>> GetServers(string isTest) {
                object[] arguments = new object[] {
                        isTest};
                return ((Task<jalneRo.BindList<global::WorkOrder.Model.ServerModel>>)(this.requestBuilder.BuildRestResultFuncForMethod("GetServers", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
        }
        
        /// <summary>
        /// Implements the device registration interface. Its two calls have identical parameter and
        /// return types, so the method name string is the only thing that tells them apart.
        /// </summary>
        [ExcludeFromCodeCoverageAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [WorkOrder.LibraryRefitInternalGenerated.PreserveAttribute()]
        [ObfuscationAttribute(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class WorkOrderServicesRefitIFirebaseService : global::WorkOrder.Services.Refit.IFirebaseService {
            
            /// <summary>
            /// Used by both calls in this class. Because they share a signature, the builder
            /// returns a different function for each only because the name string differs.
            /// </summary>
            private readonly IRequestBuilder requestBuilder;
            
            public WorkOrderServicesRefitIFirebaseService(HttpClient client, IRequestBuilder requestBuilder) {
                this.Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            /// <summary>
            /// The same client carries both register and unregister requests. Any base address or
            /// default headers on it therefore apply to both.
            /// </summary>
            public HttpClient Client { get; }
            
            /// <summary>
            /// The body dictionary travels as one argument. How its entries are encoded is decided
            /// by the builder from the interface declaration, not here.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IFirebaseService.RegisterDevice(System.Collections.Generic.Dictionary<string, string> body) {
                object[] arguments = new object[] {
                        body};
                // The type list {Dictionary<string,string>} matches UnRegisterDevice too. If the
                // name string here were changed to "UnRegisterDevice", this method would send the
                // unregister request with no type error.
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("RegisterDevice", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Mirror of RegisterDevice with only the name changed. The Task&lt;string&gt; result
            /// carries the response as text for the caller to read.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IFirebaseService.UnRegisterDevice(System.Collections.Generic.Dictionary<string, string> body) {
                object[] arguments = new object[] {
                        body};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("UnRegisterDevice", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public counterpart of the explicit RegisterDevice. Interface callers never reach it,
            /// even when a subclass overrides it.
            /// </summary>
            public virtual Task<string> RegisterDevice(System.Collections.Generic.Dictionary<string, string> body) {
                object[] arguments = new object[] {
                        body};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("RegisterDevice", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public counterpart of the explicit UnRegisterDevice, with the same name-only
            /// distinction from RegisterDevice.
            /// </summary>
            public virtual Task<string> UnRegisterDevice(System.Collections.Generic.Dictionary<string, string> body) {
                object[] arguments = new object[] {
                        body};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("UnRegisterDevice", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
        }
        
        /// <summary>
        /// Implements the work order interface, the largest here with 16 calls. GetSaveToken and
        /// PostWorkOrder resolve to a string dictionary, and every other call resolves to a string.
        /// </summary>
        [ExcludeFromCodeCoverageAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [WorkOrder.LibraryRefitInternalGenerated.PreserveAttribute()]
        [ObfuscationAttribute(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class WorkOrderServicesRefitIWorkOrderServices : global::WorkOrder.Services.Refit.IWorkOrderServices {
            
            /// <summary>
            /// Serves all 16 calls of this client. Each call asks it again for the function
            /// matching its name and types.
            /// </summary>
            private readonly IRequestBuilder requestBuilder;
            
            /// <summary>
            /// Both collaborators are held for the instance's lifetime. No call in this class
            /// alters them, so concurrent calls share them unchanged.
            /// </summary>
            public WorkOrderServicesRefitIWorkOrderServices(HttpClient client, IRequestBuilder requestBuilder) {
                this.Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            /// <summary>
            /// Every work order request goes out through this one client, including the file upload
            /// in PostWoFile.
            /// </summary>
            public HttpClient Client { get; }
            
            /// <summary>
            /// Takes no parameters, so both arrays are empty rather than null. The empty Type array
            /// tells the builder to look for a zero-parameter method named GetSaveToken.
            /// </summary>
            Task<System.Collections.Generic.Dictionary<string, string>> global::WorkOrder.Services.Refit.IWorkOrderServices.GetSaveToken() {
                object[] arguments = new object[] {
                        };
                // The result is cast to Task<Dictionary<string,string>>, so the builder's function
                // must produce a task of exactly that type, with the response body converted into
                // string keys and values.
                return ((Task<System.Collections.Generic.Dictionary<string, string>>)(this.requestBuilder.BuildRestResultFuncForMethod("GetSaveToken", new Type[] {
                                })(this.Client, arguments)));
            }
            
            /// <summary>
            /// Two parameters, so the order matters. For PostWoFile("17", part), arguments is
            /// {"17", part} and the types are {string, StreamPart}. Swapping either array would
            /// bind the id and the file part to the wrong parameters.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.PostWoFile(string woID, StreamPart streamPart) {
                object[] arguments = new object[] {
                        woID,
                        streamPart};
                // StreamPart is Refit's wrapper for a stream with its file name and content type.
                // The stream is handed over inside the arguments array and read by the request
                // function when it sends.
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("PostWoFile", new Type[] {
                                typeof(string),
                                typeof(StreamPart)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Sends a string dictionary and expects a string dictionary back. It is one of only
            /// two calls in this client whose result is not raw text.
            /// </summary>
            Task<System.Collections.Generic.Dictionary<string, string>> global::WorkOrder.Services.Refit.IWorkOrderServices.PostWorkOrder(System.Collections.Generic.Dictionary<string, string> param) {
                object[] arguments = new object[] {
                        param};
                return ((Task<System.Collections.Generic.Dictionary<string, string>>)(this.requestBuilder.BuildRestResultFuncForMethod("PostWorkOrder", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// SaveWorkOrderInventories, SaveWorkOrderNotification and SaveOccurrence all take one
            /// Dictionary&lt;string,string&gt; and return Task&lt;string&gt;. Only the name string
            /// chooses among them.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.SaveWorkOrderInventories(System.Collections.Generic.Dictionary<string, string> param) {
                object[] arguments = new object[] {
                        param};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SaveWorkOrderInventories", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Second of the three save calls that share a signature. Its name string must match
            /// the interface method exactly, including case.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.SaveWorkOrderNotification(System.Collections.Generic.Dictionary<string, string> param) {
                object[] arguments = new object[] {
                        param};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SaveWorkOrderNotification", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Third save call with the shared signature. The param dictionary is passed on as the
            /// only argument.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.SaveOccurrence(System.Collections.Generic.Dictionary<string, string> param) {
                object[] arguments = new object[] {
                        param};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SaveOccurrence", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// queryParam is one string. Whatever filtering text the caller builds is forwarded as
            /// a single value, and the builder places it according to the interface declaration.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetWorkOrders(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWorkOrders", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// This and the lookup calls after it (approvers, workers, categories, work types,
            /// priorities, expenses) take no arguments. Each one differs from the others only by
            /// its name string.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetBuildings() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetBuildings", new Type[] {
                                })(this.Client, arguments)));
            }
            
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetApprovers() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetApprovers", new Type[] {
                                })(this.Client, arguments)));
            }
            
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetWoWorkers() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWoWorkers", new Type[] {
                                })(this.Client, arguments)));
            }
            
            /// <summary>
            /// Differs from GetWoWorkers by taking a queryParam string, so its Type array has one
            /// entry instead of none.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetWorkers(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWorkers", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetCategoryRequest() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetCategoryRequest", new Type[] {
                                })(this.Client, arguments)));
            }
            
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetWorkType() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWorkType", new Type[] {
                                })(this.Client, arguments)));
            }
            
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetPriority() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetPriority", new Type[] {
                                })(this.Client, arguments)));
            }
            
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetExpenses() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetExpenses", new Type[] {
                                })(this.Client, arguments)));
            }
            
            /// <summary>
            /// woID is an int here, unlike the string id in PostWoFile, and is boxed into the
            /// object array. For GetWorkOrderByID(42), arguments is {42} and the types are {int},
            /// so typeof(string) would not find this method.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IWorkOrderServices.GetWorkOrderByID(int woID) {
                object[] arguments = new object[] {
                        woID};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWorkOrderByID", new Type[] {
                                typeof(int)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of GetSaveToken. The empty arrays are rebuilt on every call.
            /// </summary>
            public virtual Task<System.Collections.Generic.Dictionary<string, string>> GetSaveToken() {
                object[] arguments = new object[] {
                        };
                return ((Task<System.Collections.Generic.Dictionary<string, string>>)(this.requestBuilder.BuildRestResultFuncForMethod("GetSaveToken", new Type[] {
                                })(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of PostWoFile. The same positional order of woID then streamPart
            /// applies.
            /// </summary>
            public virtual Task<string> PostWoFile(string woID, StreamPart streamPart) {
                object[] arguments = new object[] {
                        woID,
                        streamPart};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("PostWoFile", new Type[] {
                                typeof(string),
                                typeof(StreamPart)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of PostWorkOrder, with the same dictionary cast on the result.
            /// </summary>
            public virtual Task<System.Collections.Generic.Dictionary<string, string>> PostWorkOrder(System.Collections.Generic.Dictionary<string, string> param) {
                object[] arguments = new object[] {
                        param};
                return ((Task<System.Collections.Generic.Dictionary<string, string>>)(this.requestBuilder.BuildRestResultFuncForMethod("PostWorkOrder", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            public virtual Task<string> SaveWorkOrderInventories(System.Collections.Generic.Dictionary<string, string> param) {
                object[] arguments = new object[] {
                        param};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SaveWorkOrderInventories", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            public virtual Task<string> SaveWorkOrderNotification(System.Collections.Generic.Dictionary<string, string> param) {
                object[] arguments = new object[] {
                        param};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SaveWorkOrderNotification", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            public virtual Task<string> SaveOccurrence(System.Collections.Generic.Dictionary<string, string> param) {
                object[] arguments = new object[] {
                        param};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SaveOccurrence", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of GetWorkOrders. Interface callers use the explicit version instead.
            /// </summary>
            public virtual Task<string> GetWorkOrders(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWorkOrders", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            public virtual Task<string> GetBuildings() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetBuildings", new Type[] {
                                })(this.Client, arguments)));
            }
            
            public virtual Task<string> GetApprovers() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetApprovers", new Type[] {
                                })(this.Client, arguments)));
            }
            
            public virtual Task<string> GetWoWorkers() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWoWorkers", new Type[] {
                                })(this.Client, arguments)));
            }
            
            public virtual Task<string> GetWorkers(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWorkers", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            public virtual Task<string> GetCategoryRequest() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetCategoryRequest", new Type[] {
                                })(this.Client, arguments)));
            }
            
            public virtual Task<string> GetWorkType() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWorkType", new Type[] {
                                })(this.Client, arguments)));
            }
            
            public virtual Task<string> GetPriority() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetPriority", new Type[] {
                                })(this.Client, arguments)));
            }
            
            public virtual Task<string> GetExpenses() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetExpenses", new Type[] {
                                })(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of GetWorkOrderByID. The int argument is boxed here too before it
            /// reaches the request function.
            /// </summary>
            public virtual Task<string> GetWorkOrderByID(int woID) {
                object[] arguments = new object[] {
                        woID};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GetWorkOrderByID", new Type[] {
                                typeof(int)})(this.Client, arguments)));
            }
        }
        
        /// <summary>
        /// Implements the search interface. It covers keyword search, advanced search with
        /// mixed-type criteria, filter parameters, and saved queries by name.
        /// </summary>
        [ExcludeFromCodeCoverageAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [WorkOrder.LibraryRefitInternalGenerated.PreserveAttribute()]
        [ObfuscationAttribute(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class WorkOrderServicesRefitISearchServices : global::WorkOrder.Services.Refit.ISearchServices {
            
            /// <summary>
            /// Builds the request function for each of the five search calls. Each call looks it up
            /// by name and parameter types.
            /// </summary>
            private readonly IRequestBuilder requestBuilder;
            
            public WorkOrderServicesRefitISearchServices(HttpClient client, IRequestBuilder requestBuilder) {
                this.Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            /// <summary>
            /// All search requests share this client.
            /// </summary>
            public HttpClient Client { get; }
            
            /// <summary>
            /// Forwards the keyword text unchanged as the single argument. The response comes back
            /// as a string.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.ISearchServices.SearchByKeyword(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SearchByKeyword", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Unlike the other dictionary calls, the values here are object, so numbers or flags
            /// can sit beside strings. The Type array must name Dictionary&lt;string,object&gt;
            /// exactly, because a Dictionary&lt;string,string&gt; type list describes a different
            /// signature.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.ISearchServices.SearchAdvance(System.Collections.Generic.Dictionary<string, object> queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SearchAdvance", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, object>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Same signature as SearchByKeyword, so only the name string separates the two
            /// requests.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.ISearchServices.SearchFilterParameter(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SearchFilterParameter", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Also shares the single-string signature. Choosing the wrong name string would send a
            /// search instead of a delete.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.ISearchServices.DeleteSavedQuery(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("DeleteSavedQuery", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Returns a string dictionary instead of raw text, so the builder's function must
            /// produce Task&lt;Dictionary&lt;string,string&gt;&gt; for the cast to hold.
            /// </summary>
            Task<System.Collections.Generic.Dictionary<string, string>> global::WorkOrder.Services.Refit.ISearchServices.GetSavedQueryByName(string queryName) {
                object[] arguments = new object[] {
                        queryName};
                return ((Task<System.Collections.Generic.Dictionary<string, string>>)(this.requestBuilder.BuildRestResultFuncForMethod("GetSavedQueryByName", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            public virtual Task<string> SearchByKeyword(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SearchByKeyword", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of SearchAdvance. Its object-valued dictionary is passed on as is.
            /// </summary>
            public virtual Task<string> SearchAdvance(System.Collections.Generic.Dictionary<string, object> queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SearchAdvance", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, object>)})(this.Client, arguments)));
            }
            
            public virtual Task<string> SearchFilterParameter(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("SearchFilterParameter", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            public virtual Task<string> DeleteSavedQuery(string queryParam) {
                object[] arguments = new object[] {
                        queryParam};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("DeleteSavedQuery", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of GetSavedQueryByName, keeping the dictionary result type.
            /// </summary>
            public virtual Task<System.Collections.Generic.Dictionary<string, string>> GetSavedQueryByName(string queryName) {
                object[] arguments = new object[] {
                        queryName};
                return ((Task<System.Collections.Generic.Dictionary<string, string>>)(this.requestBuilder.BuildRestResultFuncForMethod("GetSavedQueryByName", new Type[] {
                                typeof(string)})(this.Client, arguments)));
            }
        }
        
        /// <summary>
        /// Implements the user interface. It covers credential login, password reset, Google
        /// sign-in, user info and form options.
        /// </summary>
        [ExcludeFromCodeCoverageAttribute()]
        [DebuggerNonUserCodeAttribute()]
        [WorkOrder.LibraryRefitInternalGenerated.PreserveAttribute()]
        [ObfuscationAttribute(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class WorkOrderServicesRefitIUserService : global::WorkOrder.Services.Refit.IUserService {
            
            /// <summary>
            /// Creates the request for each of the five user calls from the interface method's name
            /// and parameter types.
            /// </summary>
            private readonly IRequestBuilder requestBuilder;
            
            public WorkOrderServicesRefitIUserService(HttpClient client, IRequestBuilder requestBuilder) {
                this.Client = client;
                this.requestBuilder = requestBuilder;
            }
            
            /// <summary>
            /// Login and the later user-info calls go out through this same client instance.
            /// </summary>
            public HttpClient Client { get; }
            
            /// <summary>
            /// The credentials travel in postBody as a single argument. The raw string response is
            /// returned for the caller to interpret.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IUserService.UserCredential(System.Collections.Generic.Dictionary<string, string> postBody) {
                object[] arguments = new object[] {
                        postBody};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("UserCredential", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Same signature as UserCredential. The name string alone selects the password reset
            /// request.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IUserService.ForgotPassword(System.Collections.Generic.Dictionary<string, string> postBody) {
                object[] arguments = new object[] {
                        postBody};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("ForgotPassword", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// No parameters, so both arrays are empty.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IUserService.UserInfo() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("UserInfo", new Type[] {
                                })(this.Client, arguments)));
            }
            
            /// <summary>
            /// Another parameterless call. It returns the response text from the FormOption
            /// request.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IUserService.FormOption() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("FormOption", new Type[] {
                                })(this.Client, arguments)));
            }
            
            /// <summary>
            /// Shares the dictionary-to-string signature with the login and reset calls, and is
            /// told apart only by its name.
            /// </summary>
            Task<string> global::WorkOrder.Services.Refit.IUserService.GoogleSignIn(System.Collections.Generic.Dictionary<string, string> postBody) {
                object[] arguments = new object[] {
                        postBody};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GoogleSignIn", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of UserCredential for callers typed as the concrete class.
            /// </summary>
            public virtual Task<string> UserCredential(System.Collections.Generic.Dictionary<string, string> postBody) {
                object[] arguments = new object[] {
                        postBody};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("UserCredential", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            public virtual Task<string> ForgotPassword(System.Collections.Generic.Dictionary<string, string> postBody) {
                object[] arguments = new object[] {
                        postBody};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("ForgotPassword", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
            
            public virtual Task<string> UserInfo() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("UserInfo", new Type[] {
                                })(this.Client, arguments)));
            }
            
            public virtual Task<string> FormOption() {
                object[] arguments = new object[] {
                        };
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("FormOption", new Type[] {
                                })(this.Client, arguments)));
            }
            
            /// <summary>
            /// Public copy of GoogleSignIn. A subclass override here does not affect callers using
            /// the IUserService interface.
            /// </summary>
            public virtual Task<string> GoogleSignIn(System.Collections.Generic.Dictionary<string, string> postBody) {
                object[] arguments = new object[] {
                        postBody};
                return ((Task<string>)(this.requestBuilder.BuildRestResultFuncForMethod("GoogleSignIn", new Type[] {
                                typeof(System.Collections.Generic.Dictionary<string, string>)})(this.Client, arguments)));
            }
        }
    }
}
