/*
 * Base view model that resolves page and app services, drives a loading overlay through IsLoading,
 * and shows alerts, confirmations and action sheets through either Acr.UserDialogs or the page
 * service. The useAcr flags pick the path: the page service is used only when useAcr is false and
 * a page service was found; otherwise UserDialogs.Instance is used.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using Acr.UserDialogs;

using jalneRo;
using jalneRo.Delegates;
using jalneRo.Forms;
using jalneRo.Model;
using jalneRo.Services;

namespace jalneRo.Forms
{
    public abstract class rViewModel:BaseViewModel,IDialogsViewModel
    {
        private bool _isLoading, _isBusy;

        /// <summary>
        /// Services registered with DependencyService take precedence; when the application
        /// implements IServices, its own services fill in for any that DependencyService returns
        /// null for.
        /// </summary>
        protected rViewModel()
        {
            IsLoading = IsBusy = false;
            if(Application.Current is IServices ser)
            {
                PageService = DependencyService.Get<IPageService>() ?? ser.PageService;
                AppService = DependencyService.Get<IAppServices>() ?? ser.AppService;
            }else
            {
                PageService = DependencyService.Get<IPageService>();
                AppService = DependencyService.Get<IAppServices>();
            }
        }

        public Page CurrentPage { get; set; }

        /// <summary>
        /// Page Service
        /// </summary>
        protected IPageService PageService { get; }

        /// <summary>
        /// Application services
        /// </summary>
        protected IAppServices AppService { get; }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                // The action passed to SetValue shows the Acr loading dialog for true and hides it
                // for false.
                SetValue(ref _isLoading, value,()=> {
                    if (value)
                        ShowLoading();
                    else
                        HideLoading();
                    });
                // IsBusy follows every IsLoading assignment, so setting IsLoading false also
                // clears IsBusy.
                IsBusy = _isLoading;
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetValue(ref _isBusy, value);
        }

        public void ShowLoading(string title = null)
        {
            UserDialogs.Instance?.ShowLoading(title, MaskType.Black);
        }

        public void HideLoading()
        {
            UserDialogs.Instance?.HideLoading();
        }

        /// <summary>
        /// Being async void, this cannot be awaited, so the caller continues before the user
        /// dismisses the alert. On the page-service path onOk runs after the alert closes; on the
        /// Acr path it runs from OnAction.
        /// </summary>
        public async void ShowMessage(string message, string title = null, Action onOk = null,string okTitle = null, bool useAcr = true,bool useYes =false)
        {
            if (PageService != null && !useAcr)
            {
                await PageService.ShowAlert(title.Coalesce(""), message, okTitle.Coalesce(useYes ? "Yes": "OK"));
                onOk?.Invoke();
                return;
            }
            UserDialogs.Instance?.Alert(new AlertConfig
            {
                Title = title,
                Message = message,
                OkText = okTitle.Coalesce(useYes ? "Yes" : "OK"),
                OnAction = () => onOk?.Invoke()
            });
        }

        public async void ShowConfirm(string message, Action onOk, string title = null,string okTitle = null, 
            Action onCancel = null, string cancelTitle = null, bool useAcr = true, bool useYesNo = true)
        {
            if (PageService != null && !useAcr)
            {
                // The bool from ShowAlert picks the handler: true runs onOk and false runs
                // onCancel. useYesNo makes Yes/No the default texts instead of OK/Cancel.
                var res = await PageService.ShowAlert(title.Coalesce(""), message, okTitle.Coalesce(useYesNo ? "Yes":"OK"), cancelTitle.Coalesce(useYesNo?"No":"Cancel"));
                if (res)
                    onOk?.Invoke();
                else
                    onCancel?.Invoke();
                return;
            }
            UserDialogs.Instance?.Confirm(new ConfirmConfig {
                Title = title,
                Message = message,
                OkText = okTitle.Coalesce(useYesNo ? "Yes" : "OK"),
                CancelText = cancelTitle.Coalesce(useYesNo ? "No" : "Cancel"),
                OnAction = (agree) => {
                    if (agree)
                        onOk?.Invoke();
                    else
                        onCancel?.Invoke();
                }
            });
        }

        /// <summary>
        /// Acr's action sheet is used only when useAcr is true and UserDialogs.Instance is set;
        /// otherwise the page service shows the sheet. The returned string comes from whichever
        /// dialog was shown.
        /// </summary>
        public async Task<string> DisplayActionSheet(string title, string cancel, string destructive, bool useAcr = true, params string[] buttons)
        {
            if(UserDialogs.Instance is IUserDialogs dlg && useAcr)
            {
                return await dlg.ActionSheetAsync(title, cancel, destructive, buttons: buttons).ConfigureAwait(false);
            }
            return await PageService.DisplayActionSheet(title, cancel, destructive, buttons);
        }
    }
}
