/*
 * Content view base that creates a new T as its binding context and exposes it, cast, as VM.
 */
using System;

using Xamarin.Forms;
using jalneRo.Forms;

namespace jalneRo.Forms
{
    public abstract class BaseView<T>:ContentView where T:BaseViewModel
    {
        public BaseView()
        {
            BindingContext = Activator.CreateInstance<T>();
        }

        protected T VM => (T)Convert.ChangeType(BindingContext, typeof(T));
    }
}
