/*
 * Content page base that creates a T view model as its binding context, binds the page title to
 * Title, and sets the back button text.
 */
using System;

using Xamarin.Forms;
using jalneRo.Forms;

namespace jalneRo.Forms
{
    public abstract class BasePage<T> : ContentPage where T:BaseViewModel
    {
        public BasePage()
        {
            SetBinding(TitleProperty, new Binding(nameof(BaseViewModel.Title)));
            NavigationPage.SetBackButtonTitle(this, "Back");
            BindingContext = Activator.CreateInstance<T>();
        }

        public T VM => (T)Convert.ChangeType(BindingContext, typeof(T));
    }
}
