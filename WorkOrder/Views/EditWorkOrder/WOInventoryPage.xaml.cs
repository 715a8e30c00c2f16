/*
 * Code-behind that passes setup values and tap events to its view model. Each Set method hands its
 * argument to the matching VM setter and returns this page, so the calls can be chained. Each tap
 * handler runs the matching VM command.
 */
using System;
using WorkOrder.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WOInventoryPage : BasePage<WorkOrder.ViewModel.WOInventoryPageVM>
    {
        public WOInventoryPage() {
            InitializeComponent();
        }        
		public WOInventoryPage SetData(InventoryModel model) {
			VM.SetData(model) ;
			return this ;
		}
		/// <summary>
		/// The delegate is passed through unchanged; the page never calls it.
		/// </summary>
		public WOInventoryPage SetReservedQTY(Func<InventoryModel,double> reservedQTY){
			VM.SetReservedQTY(reservedQTY) ;
			return this ;
		}
		public WOInventoryPage SetCallback(Action<InventoryModel> callback) {
			VM.SetCallback(callback) ;
			return this ;
		}
		public WOInventoryPage SetHasInventoryFlag(Action<bool> hasInventory) {
			VM.SetHasInventoryFlag(hasInventory) ;
			return this ;
		}
		/// <summary>
		/// The sender and event args are ignored, and each command runs with a null parameter.
		/// </summary>
		void CategoryTapped(object sender, EventArgs e) {
			VM.CategoryCommand.Execute(null) ;
		}
		void SubCategoryTapped(object sender, EventArgs e) {
			VM.SubCategoryCommand.Execute(null) ;
		}
		void InventoryItemTapped(object sender, EventArgs e) {
			VM.InventoryItemCommand.Execute(null) ;
		}
		void ExpenseTapped(object sender, EventArgs e) {
			VM.ExpenseCommand.Execute(null) ;
		}
	}
}
