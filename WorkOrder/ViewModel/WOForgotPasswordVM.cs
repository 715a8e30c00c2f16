/*
 * Collects an email address and asks the backend to send a password reset link, then returns to
 * the previous page once the user confirms the success dialog. The submit command picks one of two
 * service paths by Constants.UseRefit, and both paths clear IsLoading on success and on failure.
 */
using System;
using System.Windows.Input;
using ReactiveUI.Fody.Helpers;
using jalneRo;
using WorkOrder.Services.Refit;
using Xamarin.Forms;

namespace WorkOrder.ViewModel
{
    public class WOForgotPasswordVM : WOViewModel
    {
        public WOForgotPasswordVM()
        {
            this.Title = "Forgot Password";
        }

        public ICommand CancelCommand => new Command(async () =>
        {
            await this.PageService.PopAsync(false);
        });

        public ICommand SubmitCommand => new Command(async () =>
        {
            // An empty email stops here before any request is made, so IsLoading is never set.
            if (this.Email.IsEmpty())
            {
                this.ShowMessage("Email is required.", "Info");
                return;
            }

            this.IsLoading = true;

            if (Constants.UseRefit)
            {
                await this.RefitService.For<IUserService>().ForgotPassword(this.Email, msg =>
                {
                    this.IsLoading = false;
                    this.ShowConfirm("Reset link has sent to your email. You will navigate to Login page", "Info", async () =>
                    {
                        await this.PageService.PopAsync(false);
                    });
                }, error =>
                {
                    this.IsLoading = false;
                    // Errors containing "OFFLINE" return without a dialog, with IsLoading already
                    // cleared.
                    if (error.Contains("OFFLINE"))
                    {
                        return;
                    }
                    this.ShowMessage(error, "Error");
                });
            }
            else
            {
                await this.DataService.ForgotPassword(this.Email, obj =>
                {
                    // Success needs both a result state and no error flag; anything else,
                    // including non-result states, shows ErrorMessage.
                    if (obj.State == ApiState.Result && !obj.IsError)
                    {
                        // Only this path clears the entered email on success; the Refit path keeps
                        // it.
                        this.Email = null;
                        this.IsLoading = false;
                        this.ShowConfirm("Reset link has sent to your email. You will navigate to Login page", "Info", async () =>
                        {
                            await this.PageService.PopAsync(false);
                        });
                    }
                    else
                    {
                        this.IsLoading = false;
                        this.ShowMessage(obj.ErrorMessage, "Error");
                    }
                });
            }
        });

        [Reactive] public string Email { get; set; }
    }
}
