/*
 * Page for adding or editing one supply/part entry, which hands the entry and a result callback to
 * its view model through chainable setters.
 */
using System;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WOSupplyPage : BasePage<WOSupplyPageVM>
    {
        public WOSupplyPage()
        {
            InitializeComponent();
        }

        public WOSupplyPage SetData(SupplyPartModel supply)
        {
            // A null supply yields "Add Supply/Parts"; any other yields "Edit Supply/Parts".
            VM.Title = $"{(supply == null ? "Add" : "Edit")} Supply/Parts";
            VM.SetData(supply);
            // Returning the page lets SetData and SetCallback be chained.
            return this;
        }

        public WOSupplyPage SetCallback(Action<SupplyPartModel, bool> callback)
        {
            VM.SetCallback(callback);
            return this;
        }
    }
}
