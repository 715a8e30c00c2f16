/*
 * Exposes a token, topic registration and a settable device-registration callback taking a string.
 */
using System;
using WorkOrder.Model;

namespace WorkOrder.Services {
    public interface IFCMServices {
        string GetToken { get; }
        void RegisterTopic(string topic);

        Action<string> RegisterDevice {
            get;
            set;
        }
    }
}
