/*
 * Shows a list of SelectionModel items that the user toggles on and off. It has two layouts,
 * chosen once in the constructor. With a search bar, a ListView binds to the view model's
 * DataSource and passes search text to SetFilter. Without one, a TableView is built from
 * DataSource as it stands and is rebuilt whenever DataSource changes. Each SetData overload sets
 * the title, gives the view model a ready list, a sync or async loader, or a search delegate,
 * subscribes the callback, and then draws the page.
 */
using jalneRo.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalneRo.Controls;
using jalneRo.Model;
using jalneRo.Forms;
using Acr.UserDialogs;
using jalneRo.Delegates;

namespace jalneRo.Forms
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class SelectionPage : BasePage<SelectionPageVM>
    {
        /// <summary>
        /// Fixed at construction; DrawView and DrawCell both branch on it to pick the ListView or
        /// TableView layout.
        /// </summary>
        bool UseSearchBar { get; }

        public SelectionPage(bool useSearchBar = false)
        {
            InitializeComponent();
            this.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["backgroundColor"];
            // The flag goes to both the view model and the page, and the page's copy decides how
            // the content is built.
            this.VM.UseSearchBar = useSearchBar;
            UseSearchBar = useSearchBar;
            // The table has no binding, so it is drawn again when a loader hands over its data.
            if (!useSearchBar)
                this.VM.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(VM.DataSource)) Device.BeginInvokeOnMainThread(DrawView); };
        }
        public void SetData(string title, Action<BindList<SelectionModel>> callback, BindList<SelectionModel> dataSource)
        {
            this.VM.Title = title;
            this.VM.SetData(dataSource);
            // The callback is added with +=, so each SetData call on the same page subscribes it
            // again.
            this.VM.Callback += callback;
            this.DrawView();
        }
        public void SetData(string title, Action<BindList<SelectionModel>> callback, Func<Task<BindList<SelectionModel>>> getData)
        {
            this.VM.Title = title;
            
            this.VM.SetData(getData);
            
            this.VM.Callback += callback;
            this.DrawView();
        }
        public void SetData(string title, Action<BindList<SelectionModel>> callback, Func<BindList<SelectionModel>> getData)
        {
            this.VM.Title = title;
            this.VM.SetData(getData);
            this.VM.Callback += callback;
            this.DrawView();
        }

        public void SetData(string title, Action<BindList<SelectionModel>> callback, SearchPageDelegate getData)
        {
            this.VM.Title = title;
            this.VM.SetData(getData);
            this.VM.Callback += callback;
            this.DrawView();
        }


        /// <summary>
        /// Each call replaces Content with a new control. In search mode the ItemsSource binding
        /// follows later DataSource changes, which is why the constructor redraws only in table
        /// mode.
        /// </summary>
        private void DrawView()
        {
            if (UseSearchBar)
            {

                ExtSearchBar searchBar = new ExtSearchBar();
                ListView list = new ListView()
                {
                    Header = searchBar,
                    ItemTemplate = new DataTemplate(() =>
                     {
                         return DrawCell();

                     })

                };
                // The path is resolved against the page's binding context, so filtering and
                // reloads update the list without another DrawView.
                list.SetBinding(ListView.ItemsSourceProperty, new Binding("DataSource"));



                searchBar.TextChanged += (object sender, TextChangedEventArgs args) =>
                {
                    // Every text change, including clearing the bar, goes straight to the view
                    // model's filter.
                    this.VM.SetFilter(args.NewTextValue);
                };

                list.ItemSelected += (object sender, SelectedItemChangedEventArgs args) =>
                {
                    if (args.SelectedItem is SelectionModel item)
                    {
                        item.IsSelected = !item.IsSelected;
                        // Clearing the selection lets the same row be tapped again to toggle it
                        // back. The ItemSelected this raises carries null and fails the type check
                        // above.
                        list.SelectedItem = null;
                    }
                };
                this.Content = list;
            }
            else
            {

                TableSection section = new TableSection();

                // The table is built from DataSource as it stands when DrawView runs, which is
                // null while a loader is still fetching; a new DataSource draws it again.
                foreach (SelectionModel data in VM.DataSource ?? new BindList<SelectionModel>())
                {
                    section.Add(DrawCell(data));
                }


                TableView view = new TableView()
                {
                    Intent = TableIntent.Settings,
                    Root =
                    {
                        section
                    }
                };

                this.Content = view;
            }
        }
        /// <summary>
        /// In search mode data is null because the template binding supplies each row's context. In
        /// table mode data must be non-null, since IsSelected is read from it directly.
        /// </summary>
        private ViewCell DrawCell(SelectionModel data = null)
        {
            
            Label title = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment=TextAlignment.Center };
            title.SetBinding(Label.TextProperty, "Text");

            
            Icon img = new Icon()
            {
                Source = "yes",
                Tint = Color.Red,
                WidthRequest = 15,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            if (UseSearchBar)
            {
                img.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
                
            }
            else
            {
                // The table cell has no binding to IsSelected, so the icon takes the value once
                // here and is updated by hand in the Tapped handler.
                img.IsVisible = data.IsSelected;
            }

            StackLayout layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(14, 0,10,0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 2
            };
            layout.Children.Add(title);
            layout.Children.Add(img);


            CustomViewCell cell = new CustomViewCell()
            {
                View = layout
            };


            if (!UseSearchBar)
            {
                cell.BindingContext = data;
                cell.Tapped += (object sender, EventArgs e) =>
                {
                    // The item comes from the BindingContext set just above, i.e. the data this
                    // cell was drawn for.
                    SelectionModel item = (sender as CustomViewCell).BindingContext as SelectionModel;
                    item.IsSelected = !item.IsSelected;

                    Device.BeginInvokeOnMainThread(() =>
                          {
                              // The icon captured when the cell was built is shown or hidden to
                              // match the new state.
                              img.IsVisible = item.IsSelected;

                          });

                    // The view model's command runs after the toggle, so it receives the item with
                    // IsSelected already flipped.
                    VM.CellTappedCommand.Execute(item);
                };

            }

            return cell;
        }
    }
}
