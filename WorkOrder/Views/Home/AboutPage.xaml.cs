/*
 * Shows a page whose view model, supplied through the base page type, receives the server passed
 * to the constructor.
 */
using Rg.Plugins.Popup.Services;
using jalneRo;
using jalneRo.Controls;
using jalneRo.Forms;
using WorkOrder.Model;
using WorkOrder.ViewModel.Home;

namespace WorkOrder.Views.Home
{
    public partial class AboutPage : BasePage<AboutPageVM>
    {
        // Constructor
        public AboutPage(ServerModel server)
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the page's layout is already built.
            VM.SetServer(server);
        }
    }

}
