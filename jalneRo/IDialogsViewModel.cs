/*
 * Declares dialog operations for view models: showing and hiding a loading indicator, message and
 * confirm dialogs with optional callbacks and button titles, and an action sheet returning a
 * string task.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace jalneRo
{
    public interface IDialogsViewModel
    {
        void HideLoading();
        void ShowLoading(string title = null);
        void ShowMessage(string message, string title = null, Action onOk = null, string okTitle = null, bool useAcr = true, bool useYes = false);
        void ShowConfirm(string message, Action onOk, string title = null, string okTitle = null, Action onCancel = null, string cancelTitle = null, bool useAcr = true, bool useYes = true);
        Task<string> DisplayActionSheet(String title, String cancel, String destructive, bool useAcr = true, params string[] buttons);
    }
}
