/*
 * Code-behind for a server list page whose behaviour lives in WOServerPageVM. Appearing triggers a
 * refresh, search text and selections are forwarded to its commands, and scrolling slides the
 * query bar out of view and back. Both ListView and CollectionView selection events are handled.
 */
using System;
using System.Threading.Tasks;
using jalneRo;
using jalneRo.Controls;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.Main
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WOServerPage : BasePage<WOServerPageVM>
    {
        public WOServerPage()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            VM.IsRefreshing = true;
        }
        void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            VM.SearchCommand.Execute(e?.NewTextValue.Coalesce(""));
        }

        void ServerItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var list = sender as Xamarin.Forms.ListView;

            if (list.SelectedItem != null)
                VM.ItemSelectedCommand.Execute(list.SelectedItem);

            // Clearing the selection lets the same row be tapped again; this raises ItemSelected
            // with null, which the check above ignores.
            list.SelectedItem = null;
        }

        void ServersSelected(object sender, SelectionChangedEventArgs e)
        {
            if (e.CurrentSelection != null && !e.CurrentSelection.IsEmpty())
                VM.ItemSelectedCommand.Execute(e.CurrentSelection[0]);
        }

        void ServersScrolled(object sender, ItemsViewScrolledEventArgs e)
        {
            int transY = Convert.ToInt32(QueryBar.TranslationY);

            // The bar hides only when fully shown and after a downward move over 15, and returns
            // only after an upward move over 10.
            if (transY == 0 && e.VerticalDelta > 15)
            {
                // Shifting by the height, the top margin and the iOS safe-area top moves the bar
                // fully off screen.
                var barHeight = QueryBar.Height + (QueryBar.Margin.Top);
                var safeArea = this.On<iOS>().SafeAreaInsets();

                Task.WhenAll(
                     QueryBar.TranslateTo(0, -(barHeight + safeArea.Top), 200, Easing.CubicIn),
                     QueryBar.FadeTo(0.25, 200)
                );
            }
            else if (transY != 0 && e.VerticalDelta < 0 && Math.Abs(e.VerticalDelta) > 10)
            {
                Task.WhenAll(
                   QueryBar.TranslateTo(0, 0, 200, Easing.CubicOut),
                   QueryBar.FadeTo(1, 200)
                );
            }
        }
    }
}
