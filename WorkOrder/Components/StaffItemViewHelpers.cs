using System;
using Xamarin.Forms;

namespace WorkOrder.Components
{
    /// <summary>
    /// Per-platform values for views built in code: the first on iOS, the second elsewhere.
    /// </summary>
    static class OnPlatform
    {
        public static T iOS<T>(T iOS, T others) => Device.RuntimePlatform == Device.iOS ? iOS : others;
    }

    static class ViewInvokeExtension
    {
        /// <summary>
        /// Runs action on the view (e.g. to add an event handler) and hands the view back, so it
        /// can stay inside an initializer.
        /// </summary>
        public static T Invoke<T>(this T view, Action<T> action)
        {
            action(view);
            return view;
        }
    }
}
