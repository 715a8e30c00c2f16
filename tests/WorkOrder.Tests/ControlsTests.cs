using System.Linq;
using System.Threading.Tasks;
using jalneRo;
using jalneRo.Controls;
using WorkOrder.Components;
using WorkOrder.Model;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WorkOrder.Tests
{
    // The controls the jobs rest on: the navigation page telling a page it left the stack
    // (pages save or cancel there), a tapped icon button running its command, and the staff
    // time and notes views drawing the list bound to them.
    [Collection("Forms")]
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

        [Fact] // a cell given another list (or none) draws the new list's changes, and the old list no longer redraws it
        public void StaffAndNotesViewsFollowTheListBoundToThem()
        {
            Headless.Load(() => new Application());
            Headless.RunOnUi(() =>
            {
                var (firstDates, dates) = (new BindList<WorkDateModel> { new WorkDateModel() }, new BindList<WorkDateModel> { new WorkDateModel() });
                var staff = new StaffView { ItemSources = firstDates };
                staff.ItemSources = dates;
                dates.Add(new WorkDateModel());
                Assert.Equal(2, ((Grid)staff.Content).Children.Count);
                staff.ItemSources = null;
                firstDates.Add(new WorkDateModel());
                dates.Add(new WorkDateModel());
                Assert.Empty(((Grid)staff.Content).Children);

                var (firstNotes, notes) = (new BindList<WONotesModel> { new WONotesModel() }, new BindList<WONotesModel> { new WONotesModel() });
                var view = new WorkOrderNotesHtml { Sources = firstNotes };
                view.Sources = notes;
                notes.Add(new WONotesModel());
                Assert.Equal(2, ((Grid)view.Content).Children.Count);
                view.Sources = null;
                firstNotes.Add(new WONotesModel());
                notes.Add(new WONotesModel());
                Assert.Empty(((Grid)view.Content).Children);
                return 0;
            });
        }
    }
}
