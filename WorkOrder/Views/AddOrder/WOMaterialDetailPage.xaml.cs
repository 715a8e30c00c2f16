/*
 * Code-behind for a material detail page: it hands an optional material and a result callback to
 * its view model, and routes expense taps to the view model's command.
 */
using System;
using WorkOrder.Model;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.AddOrder
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WOMaterialDetailPage : BasePage<WOMaterialDetailVM>
	{
		private void ExpenseTapped(object sender, EventArgs e)
		{
			// The command runs with a null parameter.
			VM.ExpenseCommand.Execute(null);
		}

		public WOMaterialDetailPage(Action<MaterialModel, bool> callback, MaterialModel material = default)
		{
			InitializeComponent();


			VM.SetData(material);
			// Uses += so the caller's callback is added to any handlers already attached.
			VM.Callback += callback;
		}
	}
}
