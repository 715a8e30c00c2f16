using System.Linq;
using System.Threading.Tasks;
using jalneRo.Controls;
using Xamarin.Forms;
using Xunit;

namespace WorkOrder.Tests
{
    // The controls the jobs rest on: the navigation page telling a page it left the stack
    // (pages save or cancel there), and a tapped icon button running its command.
    public class ControlsTests
    {
        class EventPage : ContentPage, IPageEvent
        {
            public int Popped, Pushed;
            public void OnPopped() => Popped++;
            public void OnPushed() => Pushed++;
        }

        [Fact]
        public async Task ExtNavPageTellsThePoppedPage()
        {
            var page = new EventPage();
            var nav = new ExtNavPage(new ContentPage());
            await nav.PushAsync(page);
            Assert.Equal(1, page.Pushed);
            Assert.Equal(0, page.Popped);
            await nav.PopAsync();
            Assert.Equal(1, page.Popped);
        }

        [Fact]
        public void TappedIconButtonRaisesClickedAndRunsItsCommand()
        {
            int clicked = 0, ran = 0;
            var button = new IconButton { Command = new Command(() => ran++) };
            button.Clicked += (s, e) => clicked++;
            foreach (var tap in button.GestureRecognizers.OfType<TapGestureRecognizer>())
                tap.SendTapped(button);
            Assert.Equal(1, clicked);
            Assert.Equal(1, ran);
        }
    }
}
