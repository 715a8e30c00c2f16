/*
 * Xamarin.Forms page that shows work order list items, handing its title and data directly to its
 * view model.
 */
using Xamarin.Forms;
using WorkOrder.ViewModel;
using jalneRo;
using jalneRo.Forms;
using WorkOrder.Model;

namespace WorkOrder.Views.EditWorkOrder
{
    public partial class WOListPage : BasePage<WOListPageVM>
    {
        public WOListPage(string title)
        {
            InitializeComponent();
            VM.Title = title;
        }

        /// <summary>
        /// Passes the list to the view model as is; the page keeps no reference of its own.
        /// </summary>
        public void SetData(BindList<WOListItem> data)
        {
            VM.SetData(data); 
        }
    }
}
