using Rg.Plugins.Popup.Services;
using jalneRo;
using jalneRo.Controls;
using jalneRo.Forms;
using WorkOrder.Library;
using WorkOrder.Library.Interface;
using WorkOrder.Model;
using WorkOrder.ViewModel.Fields.DataForm;
using WorkOrder.ViewModel.Home;
using WorkOrder.ViewModel.SubTask;
using WILibrary = WorkOrder.Library.Interface;
using WOLibrary = WorkOrder.Library;

namespace WorkOrder.Views.Home
{
    [Xamarin.Forms.Xaml.XamlFilePath("Views/Home/AboutPage.xaml")]
    public partial class AboutPage : BasePage<AboutPageVM>
    {
        // Constructor
        public AboutPage(ServerModel server)
        {
            // Builds the controls declared in AboutPage.xaml, so it must run before anything uses
            // them.
            InitializeComponent();
            // Passes the server to the view model, whose Server property the page's label binds
            // to.
            VM.SetServer(server);
        }
    }

}
