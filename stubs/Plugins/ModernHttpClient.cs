// Stand-in for ModernHttpClient (not served): NativeMessageHandler is the platform's HttpClientHandler,
// so requests go through .NET's own HTTP stack. Only the members the app sets are added.
using System;
using System.Net.Http;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        /// <summary>Request timeout; HttpClient's own timeout still applies on top of it.</summary>
        public TimeSpan? Timeout { get; set; }
        /// <summary>No response cache exists here, so there is nothing to bypass.</summary>
        public bool DisableCaching { get; set; }
    }
}
