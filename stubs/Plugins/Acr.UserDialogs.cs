// Stand-in for Acr.UserDialogs (not served): alerts, confirms and action sheets go to the top page's
// Xamarin.Forms dialogs; toasts and the loading indicator are sent to the screen through MessagingCenter
// ("Stubs.Toast" with the text; "Stubs.Loading" with the title, "" when it has none, and null to hide it).
using System;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public static partial class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ScreenDialogs();
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        void Alert(AlertConfig config);
        void Confirm(ConfirmConfig config);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        void Toast(ToastConfig config);
    }

    public enum MaskType { Black }
    public enum ToastPosition { Bottom }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public Action OnAction { get; set; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    /// <summary>Only named as a parameter type by the Android head.</summary>
    public class PromptConfig { }

    public class ToastConfig
    {
        public ToastConfig(string message) => Message = message;
        public string Message { get; }
        public ToastPosition Position { get; set; }
        public TimeSpan Duration { get; set; }
        public Color? MessageTextColor { get; set; }
        public Color? BackgroundColor { get; set; }
    }

    sealed class ScreenDialogs : IUserDialogs
    {
        public const string ToastSignal = "Stubs.Toast", LoadingSignal = "Stubs.Loading";

        public void ShowLoading(string title = null, MaskType? maskType = null) =>
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<object, string>(this, LoadingSignal, title ?? ""));

        public void HideLoading() =>
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<object, string>(this, LoadingSignal, null));

        /// <summary>
        /// Only the message reaches the screen; the position, duration and colours that
        /// Acr.UserDialogs applies to a toast are ignored.
        /// </summary>
        public void Toast(ToastConfig config) =>
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<object, string>(this, ToastSignal, config.Message));

        public void Alert(AlertConfig config) => Device.BeginInvokeOnMainThread(async () =>
        {
            await Screen.Top.DisplayAlert(config.Title, config.Message, config.OkText);
            config.OnAction?.Invoke();
        });

        public void Confirm(ConfirmConfig config) => Device.BeginInvokeOnMainThread(async () =>
        {
            var ok = await Screen.Top.DisplayAlert(config.Title, config.Message, config.OkText, config.CancelText);
            config.OnAction?.Invoke(ok);
        });

        /// <summary>
        /// cancelToken is ignored, so the sheet stays until it is answered; in Acr.UserDialogs a
        /// cancelled token dismisses it.
        /// </summary>
        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons) =>
            Device.InvokeOnMainThreadAsync(() => Screen.Top.DisplayActionSheet(title, cancel, destructive, buttons));
    }
}
