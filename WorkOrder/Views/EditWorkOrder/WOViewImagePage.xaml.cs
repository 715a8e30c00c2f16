/*
 * Builds a page for viewing a work-order image, then passes the image path and file name to its
 * view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{   [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WOViewImagePage : BasePage<ViewModel.WOViewImageVM>
    {
        public WOViewImagePage(string imgPath, string fileName)
        {
            InitializeComponent();
            VM.SetData(imgPath, fileName);
        }
    }
}
