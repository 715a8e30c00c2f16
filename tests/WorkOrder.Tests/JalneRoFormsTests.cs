using System.Linq;
using jalneRo;
using jalneRo.Forms;
using jalneRo.Model;
using jalneRo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace WorkOrder.Tests
{
    // The two picker pages about 25 of the app's choices open: rows come through their view-models'
    // bindings, search text filters them, and a choice reaches the caller's callback.
    [Collection("Forms")]
    public class JalneRoFormsTests
    {
        class PickerApp : Application, IServices
        {
            public PickerApp() => Resources = new ResourceDictionary { ["backgroundColor"] = Color.White };
            public IAppServices AppService => null;
            public IPageService PageService { get; } = new Pages();
            class Pages : PageService { }
        }

        static BindList<SelectionModel> Rows() => new BindList<SelectionModel>(new[] { "Pump", "Boiler", "Lift" }
            .Select((t, i) => new SelectionModel { ID = (i + 1).ToString(), Text = t }));

        static string[] Texts(ListView list) => list.TemplatedItems.OfType<ViewCell>()
            .Select(c => ((c.View as StackLayout)?.Children[0] as Label)?.Text).ToArray();

        [Fact]
        public void SearchPageListsFiltersAndCallsBackWithTheChosenRow()
        {
            var app = Headless.Load(() => new PickerApp());
            SelectionModel chosen = null;
            var page = Headless.RunOnUi(() =>
            {
                var p = new SearchPage().SetTitle("Choose Building")
                    .SetData((reload, load) => load(Rows())).SetCallback(m => chosen = m);
                app.MainPage = new NavigationPage(new ContentPage());
                app.MainPage.Navigation.PushAsync(p);
                return p;
            });
            var list = Headless.RunOnUi(() => page.FindByName<ListView>("SearchList"));
            Assert.True(Headless.Until(() => Texts(list).Length == 3, 5000));
            Assert.Equal(new[] { "Boiler", "Lift", "Pump" }, Headless.RunOnUi(() => Texts(list)));

            Headless.RunOnUi(() => ((SearchBar)list.Header).Text = "li");
            Assert.Equal(new[] { "Lift" }, Headless.RunOnUi(() => Texts(list)));

            Headless.RunOnUi(() => list.SelectedItem = list.ItemsSource.Cast<SelectionModel>().Single());
            Assert.True(Headless.Until(() => Headless.CurrentPage != page, 5000));
            Assert.Equal("Lift", chosen?.Text);
            Assert.True(chosen.IsSelected);
        }

        [Fact]
        public void OnPlatformRunsTheActionOfThisPlatform()
        {
            Headless.Load(() => new PickerApp());
            var ran = "";
            jalneRo.Extensions.OnPlatform(() => ran = "iOS", () => ran = "Android");
            Assert.Equal("Android", ran);
        }

        [Fact]
        public void SelectionPageFiltersAndHandsBackTheTickedRowsOnDone()
        {
            var app = Headless.Load(() => new PickerApp());
            BindList<SelectionModel> done = null;
            var page = Headless.RunOnUi(() =>
            {
                var p = new SelectionPage(true);
                p.SetData("Choose Status", r => done = r, Rows());
                app.MainPage = new NavigationPage(new ContentPage());
                app.MainPage.Navigation.PushAsync(p);
                return p;
            });
            var list = (ListView)page.Content;
            Assert.Equal(new[] { "Boiler", "Lift", "Pump" }, Headless.RunOnUi(() => Texts(list)));

            Headless.RunOnUi(() =>
            {
                ((SearchBar)list.Header).Text = "p";
                var rows = list.ItemsSource.Cast<SelectionModel>().ToList();
                Assert.Equal(new[] { "Pump" }, rows.Select(r => r.Text));
                list.SelectedItem = rows[0];
                ((SearchBar)list.Header).Text = "";
                list.SelectedItem = list.ItemsSource.Cast<SelectionModel>().First(r => r.Text == "Boiler");
                page.ToolbarItems.Single(t => t.Text == "Done").Command.Execute(null);
                return 0;
            });
            Assert.True(Headless.Until(() => done != null, 5000));
            Assert.Equal(new[] { "Pump", "Boiler" }, done.Select(r => r.Text));
            Assert.True(Headless.Until(() => Headless.CurrentPage != page, 5000));
        }
    }
}
