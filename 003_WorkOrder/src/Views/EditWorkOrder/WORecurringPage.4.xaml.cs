using Plugin.GoogleClient;
using Plugin.GoogleClient.Shared;

using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using jalneRo.Controls;
using jalneRo.Forms.Controls;
using jalneRo.Forms.Delegates;
using jalneRo.Framework.Delegates;
using jalneRo.Framework.Engines;
using jalneRo.Framework.Helpers;
using jalneRo.Framework.Models;
using WorkOrder.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WORecurringPage : BasePage<WORecurringPageVM>
    {
        /// <summary>
        /// Code-behind for the recurrence page. The XAML templates bind to Every, EveryType,
        /// Options, SelectedIndex, EndAfter, EndOn, EnableEndAfter and EnableEndOn.
        /// </summary>
        public WORecurringPage()
        {
            // Must run first so that the XAML resources, including both templates, are loaded
            // before anything reads them.
            InitializeComponent();
        }
    }
}
