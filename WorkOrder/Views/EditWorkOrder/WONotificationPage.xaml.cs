/*
 * Code-behind that loads a work order into its view model and routes both tap handlers to the view
 * model's AddSendTo command, which receives true from the admin tap and false from the send-to
 * tap.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using jalneRo.Forms;
using WorkOrder.ViewModel;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WONotificationPage : BasePage<WONotificationPageVM>
    {
        public WONotificationPage(Model.WorkOrder wo)
        {
            InitializeComponent();
            // Runs after InitializeComponent, once the XAML has loaded.
            VM.SetData(wo);
        }

        void SendToTapped(object sender, EventArgs e)
        {
            VM.AddSendTo.Execute(false);
        }

        void AddAdminTapped(object sender, EventArgs e)
        {
            VM.AddSendTo.Execute(true);
        }

        public void SetCallback(Action<Model.NotificationModel> callback)
        {
            // Only passes the callback through to the view model.
            VM.SetCallback(callback);
        }
    }
}
