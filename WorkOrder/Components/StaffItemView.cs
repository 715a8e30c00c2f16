/*
 * Builds one editable row for a WorkDateModel: a date picker on the left half and, on the right
 * half, hour and minute entries separated by a colon, a button that raises the caller's delete
 * handler, and a trailing icon. The constructor sets the model as BindingContext before building,
 * so the two-way bindings on Date, HoursText and MinutesText write edits straight back to the
 * model. The caller's text-changed and delete handlers are attached only when they are non-null,
 * so a parent can react to edits or removal while this view stays unaware of what follows.
 */
using System;
using System.Linq;
using jalneRo;
using jalneRo.Controls;
using Xamarin.Forms;
using WorkOrder.Model;
using Flex;
using XamForms.Controls;
namespace WorkOrder.Components
{
    class StaffItemView: ContentView
    {
        /// <summary>
        /// Kept alongside BindingContext because CreateView reads CanDelete from it directly
        /// instead of through a binding. The delete button's visibility is therefore set once when
        /// the row is built, and a later change to CanDelete does not show or hide it.
        /// </summary>
        WorkDateModel Model
        {
            get;
        }
        public StaffItemView(WorkDateModel model, EventHandler<TextChangedEventArgs> hoursChanged, EventHandler<TextChangedEventArgs> minutesChanged, EventHandler deleteEvent)
        {
            // Set before CreateView runs, so every binding made there resolves against this model
            // from the start.
            BindingContext = model;
            Model = model;
            CreateView(hoursChanged, minutesChanged, deleteEvent);
        }
        void CreateView(EventHandler<TextChangedEventArgs> hoursChanged, EventHandler<TextChangedEventArgs> minutesChanged, EventHandler deleteEvent)
        {
            var layout = new AbsoluteLayout
            {
                 BackgroundColor = Color.White,
                 Padding = new Thickness(16, 5, 12, 5),
            };
            // With AbsoluteLayoutFlags.All every rectangle value is proportional. An x of 0 and a
            // width of .5 put the picker on the left half. Because the height is 1, there is no
            // spare vertical room, so the .5 y offset has no effect and the picker fills the full
            // height.
            layout.Children.Add(new DatePicker
            {
                Format = "MMM d, yyyy",
            }.Bind(nameof(IsEnabled), "Editable")
            .Bind(DatePicker.DateProperty, nameof(WorkDateModel.Date), BindingMode.TwoWay),
            new Rectangle(0, 0.5, .5, 1),
            AbsoluteLayoutFlags.All);
           
            // Placed at proportional x 1 with width .5, this stack sits flush against the right
            // edge and fills the other half of the row.
            layout.Children.Add(new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5,0, 0, 0),
                Children =
                 {
                      new Entry
                      {
                           WidthRequest = OnPlatform.iOS(40, 45),
                           HorizontalTextAlignment = TextAlignment.End,
                           HorizontalOptions = LayoutOptions.End,
                           Keyboard =  Keyboard.Numeric,
                           Placeholder =  "0",
                      }.Bind(nameof(IsEnabled), "Editable")
                      .Bind(Entry.TextProperty, nameof(WorkDateModel.HoursText), BindingMode.TwoWay)
                      .Invoke(x=> { if (hoursChanged != null) x.TextChanged += hoursChanged; }),
                      new Label
                      {
                          VerticalTextAlignment = TextAlignment.Center,
                          Text = ":",
                      },
                      new Entry
                      {
                           WidthRequest = OnPlatform.iOS(40, 45),
                           HorizontalTextAlignment = TextAlignment.End,
                           HorizontalOptions = LayoutOptions.End,
                           Keyboard =  Keyboard.Numeric,
                           Placeholder =  "0",
                      }.Bind(nameof(IsEnabled), "Editable")
                      .Bind(Entry.TextProperty, nameof(WorkDateModel.MinutesText), BindingMode.TwoWay)
                      .Invoke(x=> { if (minutesChanged!= null) x.TextChanged += minutesChanged; }),
                      new ImageButton
                      {
                          BackgroundColor = Color.White,
                          Source = "no",
                          Aspect= Aspect.AspectFit,
                          WidthRequest= 16,
                          HorizontalOptions = LayoutOptions.CenterAndExpand,
                          VerticalOptions = LayoutOptions.FillAndExpand,
                      }.Invoke(x=> { if (deleteEvent!=null) x.Clicked += deleteEvent; }).Invoke(x => x.IsVisible = Model.CanDelete),
                      new Icon
                      {
                          Source = "next_32",
                          WidthRequest = 16,
                          VerticalOptions = LayoutOptions.CenterAndExpand,
                          Tint= Color.Silver,
                          Aspect= Aspect.AspectFit,
                          HorizontalOptions = LayoutOptions.EndAndExpand,
                      },
                 },
            },
            new Rectangle(1, 0, .5, 1),
            AbsoluteLayoutFlags.All);

            Content = layout;
        }
    }
}
