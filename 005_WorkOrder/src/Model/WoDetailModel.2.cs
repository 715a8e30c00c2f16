using jalneRo;
using Xamarin.Essentials;
using ReactiveUI.Fody.Helpers;

namespace WorkOrder.Model {
    public enum ItemType {
        WO,
        Reload,
        End,
        Empty
    }

    public enum WOActionEnum {
        Delete,
        Nothing,
        Reject,
        Approve,
        Assign,
        Update,
        Activate
    }

    /// <summary>
    /// This type shares its name with WorkOrder.WOType but sits in a different namespace, and here
    /// Regular is 0 and None is 3.
    /// </summary>
    public enum WOType {
        Reguler,
        Recurring,
        Equipment,
        None
    }
}
