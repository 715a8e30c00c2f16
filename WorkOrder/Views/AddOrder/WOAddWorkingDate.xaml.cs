/*
 * Edits one work date through its view model, which receives the model and a result callback
 * through chained calls to SetData and SetCallback. The expense section is shown only to suppliers
 * and contractors. Popping the page without saving runs the view model's cancel command.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using jalneRo.Controls;
using WorkOrder.Model;
using WorkOrder.ViewModel;
namespace WorkOrder.Views.AddOrder
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WOAddWorkingDate : BasePage<WOAddWorkingDateVM>, IPageEvent
    {
		public WOAddWorkingDate()
		{
			InitializeComponent();
            // Every other role has the expense section removed from the table, so ExpenseTapped
            // cannot fire for them.
            if(this. VM.Role != WORole.Supplier && this.VM.Role != WORole.Contractor)
            {
                this.WorkingData.Root.Remove(this.ExpenseSection);
            }
		}
        void ExpenseTapped(object sender, EventArgs e)
        {
            this.VM.ExpenseCommand.Execute(null);
        }
        /// <summary>
        /// Returns the page so setup can chain, as in new
        /// WOAddWorkingDate().SetData(d).SetCallback(cb).
        /// </summary>
        public WOAddWorkingDate SetData(WorkDateModel workDate)
        {
            VM.SetData(workDate);
            return this;
        }
        public WOAddWorkingDate SetCallback(Action<WorkDateModel, bool> callback)
        {
            VM.SetCallback(callback);
            return this;
        }

        public void OnPopped()
        {
            // Leaving the page unsaved triggers the cancel path instead of leaving edits pending.
            if (!VM.Saved)
            {
                VM.CancelCommand.Execute(null);
            }
        }

        public void OnPushed()
        {
        }
    }
}
