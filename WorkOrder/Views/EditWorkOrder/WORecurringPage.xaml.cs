/*
 * Lets the user set how a work order recurs: a picker chooses the recurrence type, a grouped list
 * of option rows covers regular recurrence, and a calendar covers irregular dates. The constructor
 * builds the whole view in code through BuildPage and then styles the calendar, so BuildPage must
 * run first. SetWorkOrder must then be called to fill the type picker and hand the work order to
 * the view model, and the callback setters chain onto it. Calendar taps and the multi-date popup
 * both write picked dates into VM.IrregularSelected, keyed by formatted date string, and into
 * VM.SpecialDates, then redraw the calendar.
 */
using System;
using System.Collections.Generic;
using jalneRo.Controls;
using Rg.Plugins.Popup.Extensions;
using WorkOrder.Components;
using WorkOrder.Model;
using WorkOrder.Utils;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;
using Popup = Rg.Plugins.Popup.Pages.PopupPage;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WORecurringPage : BasePage<WORecurringPageVM>
    {
        /// <summary>
        /// Created in BuildPage, so it is null until the constructor has called BuildPage; every
        /// later use depends on that order.
        /// </summary>
        CustomCalendar CalendarDates;
        /// <summary>
        /// Has no items until SetWorkOrder fills them, which depends on whether the work order is
        /// equipment.
        /// </summary>
        Picker OccurrenceType;
        /// <summary>
        /// One popup instance is reused for every open; Calendar_DateClicked clears its picked
        /// dates before each push.
        /// </summary>
        DatePickerPopup DatePickerPopup { get; } = new DatePickerPopup();

        /// <summary>
        /// The styling below touches CalendarDates, which BuildPage creates, so moving any of it
        /// above BuildPage would throw a NullReferenceException.
        /// </summary>
        public WORecurringPage()
        {
            InitializeComponent();
            BuildPage();
            // Forces a redraw whenever the view model reports its special dates were cleared, so
            // stale highlights do not stay on screen.
            VM.OnSpecialDatesCleared += () => CalendarDates.ForceRedraw();

            CalendarDates.TitleStyle.TextColor = Color.FromHex ("#9B9B9B");
            CalendarDates.TitleStyle.BackgroundColor = Color.White;            

            CalendarDates.DivisionLine.BackgroundColor = Color.FromHex ("F9FAFA");
            CalendarDates.DivisionLine.HeightRequest = 1;
            
            CalendarDates.DateStyle.BackgroundColor = Color.White;        
            CalendarDates.DateStyle.TextColor = Color.Black;           

            // Past days cannot be picked, which keeps irregular dates from being set before today.
            CalendarDates.IsEnablePastDate = false;

            // Each tap on a day goes to CalendarDates_TapDateChange, which toggles that day in or
            // out of the irregular selection.
            CalendarDates.TapDateChange += CalendarDates_TapDateChange;

            CalendarDates.TapDateEnable = true;
            // Gives the calendar a reference back to this page through its Subtitles collection.
            CalendarDates.Subtitles.Add (new WORecurringSource (this));
        }

        /// <summary>
        /// Returns the page so the callback setters can be chained onto it.
        /// </summary>
        public WORecurringPage SetWorkOrder(Model.WorkOrder wo)
        {
            // Equipment work orders are offered only the regular option. Other work orders get all
            // three, and the list order must match the index mapping below.
            if (wo.IsEquipment)
            {
                OccurrenceType.ItemsSource = new List<string>()
                {
                    "Regularly Occuring",
                };
            }
            else
            {
                OccurrenceType.ItemsSource = new List<string>()
                {
                    "Regularly Occuring",
                    "Irregularly Occuring",
                    "Irregularly Yearly Occuring"
                };
            }

            // Initial index selection:
            if (wo.IsEquipment)
            {
                // The equipment list has one entry, so index 0 is the only valid choice.
                VM.SelectedRecurringTypeIndex = 0;
            }
            else
            {
                // Maps the stored type onto its position in the list above: IrregularlyYearly
                // gives 2. Any other value gives null, so no type starts selected.
                VM.SelectedRecurringTypeIndex = wo.RecurringType switch
                {
                    WORecurringTypes.Regularly => 0,
                    WORecurringTypes.IrregularlyRecurring => 1,
                    WORecurringTypes.IrregularlyYearly => 2,
                    _ => null,
                };
            }

            // Runs after the index is set and the picker has its items, so the two-way picker
            // binding has entries to select when the work order reaches the view model.
            VM.SetCurrentWO(wo);

            return this;
        }

        public WORecurringPage SetRegularOccurringCallback(Action<Dictionary<int, object>> callback)
        {
            // Uses +=, so calling this twice registers the same callback twice rather than
            // replacing it.
            VM.RegularCallback += callback;
            return this;
        }

        public WORecurringPage SetIrregularOccurringCallback(Action<Dictionary<string, DateTime>, bool> callback)
        {
            // Also adds with +=; repeated calls stack their callbacks the same way.
            VM.IrregularCallback += callback;
            return this;
        }

        /// <summary>
        /// Handles taps on the grouped list of option rows.
        /// </summary>
        void RecurringSelected(object sender, SelectedItemChangedEventArgs ev)
        {
            // Skip opening of the WO, whenever it's not the selected 'week' in the calendar.
            if (sender is ListView lv)
            {
                // Clearing SelectedItem at the end raises ItemSelected again with a null item;
                // this return ends that second call.
                if (lv.SelectedItem is null)
                    return;

                if (lv.SelectedItem is Model.WoRecurringModel rec)
                {
                    // Rows whose SelectAllowed is false swallow the tap and run no action.
                    if (rec.SelectAllowed)
                        rec.ItemAction();
                }

                // Deselecting lets the same row be tapped again, because ItemSelected fires only
                // when the selection changes.
                lv.SelectedItem = null;
            }
        }

        /// <summary>
        /// Opens the shared multi-date popup and applies its picks once it closes.
        /// </summary>
        async void Calendar_DateClicked(object sender, XamForms.Controls.DateTimeEventArgs e)
        {
            // The visibility check stops a second click from pushing the same popup instance while
            // it is already shown.
            if (e is null || DatePickerPopup.IsVisible)
                return;

            // Starts each opening with no dates picked, so dates picked in an earlier opening are
            // not applied twice.
            DatePickerPopup.DatesSelected.Clear();

            // Subscribed before the push. The local handler removes itself when the popup hides,
            // so each opening adds exactly one subscription.
            DatePickerPopup.PropertyChanged += DatePickerPopup_PropertyChanged;
            await Navigation.PushPopupAsync(DatePickerPopup, true);

            void DatePickerPopup_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // Other property changes on the popup are ignored; only its hiding triggers the
                // update.
                if (e.PropertyName == nameof(Popup.IsVisible))
                {
                    if (!DatePickerPopup.IsVisible)
                    {
                        DatePickerPopup.PropertyChanged -= DatePickerPopup_PropertyChanged;
                        // The clear runs before AddDateLabels so the popup's picks are added after
                        // it rather than being wiped by it. ReorderList then runs on the updated
                        // state.
                        VM.ClearSpecialDates();
                        AddDateLabels();
                        VM.ReorderList();
                    }
                }
            }
        }

        /// <summary>
        /// Marks every date picked in the popup on the calendar, as a tap on the date would.
        /// </summary>
        void AddDateLabels()
        {
            // Uses the same key format as CalendarDates_TapDateChange, so a date added here can be
            // removed later by tapping it.
            foreach (var date in DatePickerPopup.DatesSelected)
            {
                // Indexer assignment overwrites a key that is already present instead of throwing,
                // unlike the Add call in the tap handler.
                VM.IrregularSelected[date.ToString(WOUtils.DefaultIrregularDateFormat)] = date.Date;
                VM.SpecialDates.Add(new SpecialDate(date.Date) { BackgroundColor = Color.FromHex("#037aff"), TextColor = Color.White, BorderColor = Color.Transparent, Selectable = true });
            }
            // Redraws once after all dates are added rather than once per date.
            CalendarDates.ForceRedraw();
        }

        /// <summary>
        /// Toggles the tapped day in or out of the irregular selection, with a blackout check only
        /// when adding.
        /// </summary>
        private async void CalendarDates_TapDateChange (object sender, DateTimeEventArgs e)
        {
            try {
                // Ignores taps on spill-over days of the next or previous month. For example, with
                // CurrentDate in March, tapping a trailing April 1 cell returns here.
                if (e.DateTime.Month != VM.CurrentDate.Month)
                    return;

                // The string key ties IrregularSelected entries to days regardless of time of day.
                var keyDate = e.DateTime.ToString (WOUtils.DefaultIrregularDateFormat);

                var blackout = VM.IsBlackout (e.DateTime);

                // Blackout rules apply only when the day is not yet selected, so removing an
                // already picked blackout day never prompts.
                if (blackout.IsBlackout && !VM.IrregularSelected.ContainsKey (keyDate)) {

                    // Blackout days that do not allow booking are refused without any message.
                    if(!blackout.IsAllowBooking)
                        return;

                    // Bookable blackout days need the user to confirm; answering No leaves the
                    // selection unchanged.
                    if (!await DisplayAlert (null, $"{blackout.EventName}. Are you sure to proceed booking?", "Yes", "No"))
                        return;
                }


                // Selected days are removed from both the dictionary and the highlight list, and
                // unselected days are added to both, so the two collections stay in step.
                if (VM.IrregularSelected.ContainsKey (keyDate)) {
                    VM.IrregularSelected.Remove (keyDate);

                    // Matches on the date part only, mirroring the e.DateTime.Date value stored
                    // when the day was added.
                    var deleteIndex = VM.SpecialDates.FindIndex (item => item.Date.Date == e.DateTime.Date);
                    VM.SpecialDates.Delete (deleteIndex);
                } else {
                    VM.IrregularSelected.Add (keyDate, e.DateTime.Date);

                    VM.SpecialDates.Add (new SpecialDate (e.DateTime.Date) { BackgroundColor = Color.FromHex ("#037aff"), TextColor = Color.White, BorderColor = Color.Transparent, Selectable = true });
                }

                // Redraws so the new or removed highlight shows at once.
                CalendarDates.ForceRedraw ();
            }
            catch (Exception ex) {
                // Any failure in the toggle is shown as an alert on the app's main page instead of
                // escaping the async void handler.
                await App.Current.MainPage.DisplayAlert ("Error", ex.Message, "OK");
            }
        }

        /// <summary>
        /// Builds the whole view in code and registers the row templates the grouped list uses.
        /// </summary>
        private void BuildPage()
        {
            var resources = Resources;
            // ResourceDictionary.Add throws on a duplicate key, so BuildPage may run only once per
            // page. The indexer reads throw if the XAML does not define RepeatTemplate,
            // DateOnTemplate, EndTemplate or RepeatEveryTemplate.
            resources.Add("repeatTemplate", resources["RepeatTemplate"]);
            resources.Add("dateOnTemplate", resources["DateOnTemplate"]);
            resources.Add("endType", resources["EndTemplate"]);
            resources.Add("repeatEvery", resources["RepeatEveryTemplate"]);
            // These four templates are built in code by the static factory methods below rather
            // than taken from XAML.
            resources.Add("repeatEveryQuarterly", new DataTemplate(CreateRepeatEveryThreeCell));
            resources.Add("repeatEverySemiAnnually", new DataTemplate(CreateRepeatEverySixCell));
            resources.Add("repeatOnLabel", new DataTemplate(CreateRepeatOnDayOfMonthCell));
            resources.Add("dayOfMonth", new DataTemplate(CreateOptionsSegmentCell));
            resources.Add("repeatOn", new DataTemplate(LoadDataTemplate));
            // EndAfterCellTemplate creates a new DataTemplate each time it is read; this registers
            // the one instance created here.
            resources.Add("endAfterTemplate", EndAfterCellTemplate);

            // Bundles every row template into one object that the list below uses as its
            // ItemTemplate.
            var itemTemplate = new WORecurringTemplate
            {
                RepeatTemplate = (DataTemplate)resources["repeatTemplate"],
                DateTemplate = (DataTemplate)resources["dateOnTemplate"],
                EveryTemplate = (DataTemplate)resources["repeatEvery"],
                DayOfTemplate = (DataTemplate)resources["dayOfMonth"],
                RepeatOnTemplate = (DataTemplate)resources["repeatOn"],
                EndAfterTemplate = (DataTemplate)resources["endAfterTemplate"],
                SegmentedTemplate = (DataTemplate)resources["endType"],
                RepeatOnLabelTemplate = (DataTemplate)resources["repeatOnLabel"],
                RepeatEveryQuarterlyTemplate = (DataTemplate)resources["repeatEveryQuarterly"],
                RepeatEverySemiAnnuallyTemplate = (DataTemplate)resources["repeatEverySemiAnnually"]
            };
            resources.Add("itemTemplate", itemTemplate);
            Resources = resources;

            var saveItem = new ToolbarItem { Text = "Save" };
            // Save runs the binding context's SaveCommand.
            saveItem.SetBinding(MenuItem.CommandProperty, new Binding("SaveCommand"));
            ToolbarItems.Add(saveItem);

            var root = new StackLayout
            {
                Spacing = 5d,
                BackgroundColor = (Color)Application.Current.Resources["legacyBackgroundColor"]
            };

            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15d,
                BackgroundColor = Color.White,
                Padding = new Thickness(16d, 5d, 12d, 5d)
            };
            header.Children.Add(new Label
            {
                Text = "Recurring Type",
                VerticalTextAlignment = TextAlignment.Center
            });

            // Items are supplied later by SetWorkOrder.
            OccurrenceType = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Two-way, so the user's choice flows back to SelectedRecurringTypeIndex and
            // SetWorkOrder's initial index flows to the picker.
            OccurrenceType.SetBinding(Picker.SelectedIndexProperty, new Binding("SelectedRecurringTypeIndex", BindingMode.TwoWay));
            header.Children.Add(OccurrenceType);
            root.Children.Add(header);

            // An absolute layout lets the calendar and the list occupy the same area, with the
            // ShowIregular and ShowRegular bindings deciding which is visible.
            var body = new AbsoluteLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            CalendarDates = new CustomCalendar
            {
                Margin = new Thickness(0d),
                BackgroundColor = Color.White,
                MultiSelectDates = false,
                SelectedBorderWidth = 4,
                DisabledBorderColor = Color.Silver,
                ShowNumberOfWeek = false,
                StartDay = DayOfWeek.Monday,
                WeekdaysShow = true,
                WeekdaysFormat = "ddd",
                SelectedBorderColor = Color.Transparent,
                EnableTitleMonthYearView = true
            };
            // The calendar is shown only while the view model reports the irregular mode.
            CalendarDates.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowIregular"));
            // The month arrows run view-model commands instead of paging the calendar on their
            // own.
            CalendarDates.SetBinding(Calendar.LeftArrowCommandProperty, new Binding("LeftCommand"));
            CalendarDates.SetBinding(Calendar.RightArrowCommandProperty, new Binding("RightCommand"));
            CalendarDates.DateClicked += Calendar_DateClicked;
            // Highlights come from the view model's SpecialDates, the same collection the tap and
            // popup handlers edit.
            CalendarDates.SetBinding(Calendar.SpecialDatesProperty, new Binding("SpecialDates"));
            // The shown month follows CurrentDate, which the tap handler also uses to reject days
            // from other months.
            CalendarDates.SetBinding(Calendar.StartDateProperty, new Binding("CurrentDate"));
            // Places the calendar at proportional (0, 0) at full width. A height of -1 is
            // AbsoluteLayout's auto-size value, so the calendar takes its natural height.
            AbsoluteLayout.SetLayoutBounds(CalendarDates, new Rectangle(0d, 0d, 1d, -1d));
            AbsoluteLayout.SetLayoutFlags(CalendarDates, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            body.Children.Add(CalendarDates);

            var listViewBackground = (Color)Application.Current.Resources["listViewBG"];
            // Grouped rows of different heights; each row's template is picked through
            // itemTemplate.
            var recurringList = new ListView
            {
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                ItemTemplate = itemTemplate,
                BackgroundColor = listViewBackground,
                GroupHeaderTemplate = GroupHeaderCellTemplate,
                Footer = new ContentView { BackgroundColor = listViewBackground }
            };
            // Rows come from the view model's Recurrings collection, grouped as IsGroupingEnabled
            // requires.
            recurringList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, new Binding("Recurrings"));
            recurringList.ItemSelected += RecurringSelected;
            recurringList.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowRegular"));
            // Fills the whole body area, which is what overlaps the calendar.
            AbsoluteLayout.SetLayoutBounds(recurringList, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(recurringList, AbsoluteLayoutFlags.All);
            body.Children.Add(recurringList);

            root.Children.Add(body);
            Content = root;
        }

        /// <summary>
        /// Quarterly recurrence offers three ordinals, so the picker index ranges over 0 to 2.
        /// </summary>
        private static ViewCell CreateRepeatEveryThreeCell()
        {
            return CreateRepeatEveryCell(new[] { "1st", "2nd", "3rd" });
        }

        /// <summary>
        /// Semi-annual recurrence offers six ordinals, so the picker index ranges over 0 to 5.
        /// </summary>
        private static ViewCell CreateRepeatEverySixCell()
        {
            return CreateRepeatEveryCell(new[] { "1st", "2nd", "3rd", "4th", "5th", "6th" });
        }

        /// <summary>
        /// Builds a row whose binding context must expose SelectedIndex and EveryType. Picking
        /// "2nd" writes index 1 back to SelectedIndex.
        /// </summary>
        private static ViewCell CreateRepeatEveryCell(string[] everyOptions)
        {
            var cell = new CustomViewCell();
            var layout = new StackLayout
            {
                Padding = new Thickness(20, 5, 20, 5),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(new Label
            {
                Text = "Repeat Every",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            });

            var picker = new Picker();
            picker.SetBinding(Picker.SelectedIndexProperty, "SelectedIndex", BindingMode.TwoWay);
            picker.HorizontalOptions = LayoutOptions.FillAndExpand;
            picker.ItemsSource = everyOptions;
            layout.Children.Add(picker);

            var everyTypeLabel = new Label();
            everyTypeLabel.SetBinding(Label.TextProperty, "EveryType");
            everyTypeLabel.VerticalTextAlignment = TextAlignment.Center;
            layout.Children.Add(everyTypeLabel);

            cell.View = layout;
            return cell;
        }

        /// <summary>
        /// Builds a fixed row with no bindings, so it shows the same text whatever item it is
        /// given.
        /// </summary>
        private static ViewCell CreateRepeatOnDayOfMonthCell()
        {
            var cell = new CustomViewCell();
            var layout = new StackLayout
            {
                Padding = new Thickness(20, 12, 20, 12),
                Spacing = 10,
                Orientation = StackOrientation.Horizontal
            };

            layout.Children.Add(new Label
            {
                Text = "Repeat On",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            });

            layout.Children.Add(new Label
            {
                Text = "day of the month",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black
            });

            cell.View = layout;
            return cell;
        }

        /// <summary>
        /// Builds a row whose binding context must supply Options for the segments and a
        /// SelectedIndex that is kept in sync both ways.
        /// </summary>
        private static ViewCell CreateOptionsSegmentCell()
        {
            var cell = new CustomViewCell();
            cell.SetValue(CustomViewCell.BackgroundColorProperty, Color.White);

            var segmentedControl = new SegmentedControl();
            segmentedControl.SetBinding(SegmentedControl.SelectedIndexProperty, "SelectedIndex", BindingMode.TwoWay);
            segmentedControl.SetBinding(SegmentedControl.ItemSourceProperty, "Options");
            segmentedControl.Margin = new Thickness(20, 0, 12, 0);

            cell.View = segmentedControl;
            return cell;
        }

        /// <summary>
        /// Lays out seven day switches in a two-column grid: Monday to Thursday in column 0 and
        /// Friday to Sunday in column 1, with an empty view filling the eighth cell. Each switch
        /// binds to the property named after the RepeatOnTemplate member, so the row item must
        /// expose properties with those names.
        /// </summary>
        private object LoadDataTemplate()
            => new CustomViewCell
            {
                View = new StackLayout
                {
                    Padding = new Thickness(20, 5),
                    Spacing = 10,
                    Children =
                            {
                                new Label { Text = "Repeat On", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalTextAlignment = TextAlignment.Center, },
                                new Grid {
                                    ColumnSpacing = 0,
                                    RowSpacing = 5,
                                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } },
                                    RowDefinitions =
                                    {
                                        new RowDefinition { Height = GridLength.Auto },
                                        new RowDefinition { Height = GridLength.Auto },
                                        new RowDefinition { Height = GridLength.Auto },
                                        new RowDefinition { Height = GridLength.Auto }
                                    },
                                    Children =
                                    {
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(RepeatOnTemplate.Monday), BindingMode.TwoWay),
                                                new Label { Text = "Monday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(0).Row(0),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(RepeatOnTemplate.Friday), BindingMode.TwoWay),
                                                new Label { Text = "Friday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(1).Row(0),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(RepeatOnTemplate.Tuesday), BindingMode.TwoWay),
                                                new Label { Text = "Tuesday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(0).Row(1),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(RepeatOnTemplate.Saturday), BindingMode.TwoWay),
                                                new Label { Text = "Saturday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(1).Row(1),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(RepeatOnTemplate.Wednesday), BindingMode.TwoWay),
                                                new Label { Text = "Wednesday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(0).Row(2),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(RepeatOnTemplate.Sunday), BindingMode.TwoWay),
                                                new Label { Text = "Sunday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(1).Row(2),
                                        new StackLayout
                                        {
                                            Orientation = StackOrientation.Horizontal,
                                            Spacing = 5,
                                            Children =
                                            {
                                                new Switch().Bind(Switch.IsToggledProperty, nameof(RepeatOnTemplate.Thursday), BindingMode.TwoWay),
                                                new Label { Text = "Thursday", VerticalTextAlignment = TextAlignment.Center, }
                                            },
                   
                                        }.Column(0).Row(3),
                                        new ContentView
                                        {
                                            BackgroundColor = Color.Transparent
                                        }.Column(1).Row(3),
                                    } 
                                }
                            }
                }
            };

        /// <summary>
        /// Builds a row with a numeric entry bound two-way to the item's Text and a label showing
        /// its Title.
        /// </summary>
        DataTemplate EndAfterCellTemplate => new DataTemplate(() =>
        {
            var _cell = new CustomViewCell
            {
                BackgroundColor = Color.White
            };

            var _stackl = new StackLayout
            {
                Padding = new Thickness(16, 5, 12, 5),
                Orientation = StackOrientation.Horizontal,
                Spacing = 5
            };

            var _entry = new ExtEntry
            {
                WidthRequest=80,
            };
            _entry.SetBinding(Entry.TextProperty, "Text", BindingMode.TwoWay);
            // The numeric keyboard only changes the on-screen keyboard; the bound Text stays a
            // string.
            _entry.Keyboard = Keyboard.Numeric;
            _stackl.Children.Add(_entry);

            var _label = new Label();
            _label.SetBinding(Label.TextProperty, "Title");
            _label.HorizontalOptions = LayoutOptions.FillAndExpand;
            _label.VerticalTextAlignment = TextAlignment.Center;
            _stackl.Children.Add(_label);

            _cell.View = _stackl;

            return _cell;
        });

        /// <summary>
        /// Group headers bind to the group object itself and use transparent text and background,
        /// so they show as blank gaps between groups.
        /// </summary>
        DataTemplate GroupHeaderCellTemplate => new DataTemplate(() =>
        {
            var _cell = new CustomTextCell();
            _cell.SetBinding(TextCell.TextProperty, ".");
            _cell.TextColor=Color.Transparent;
            _cell.BackgroundColor=Color.Transparent;
            return _cell;
        });
    }

    /// <summary>
    /// The recurrence page's entry in its calendar's Subtitles.
    /// </summary>
    public class WORecurringSource
    {
        /// <summary>
        /// The page is set once here and exposed read-only through Page.
        /// </summary>
        public WORecurringSource(WORecurringPage page) => Page = page;

        public WORecurringPage Page { get; }
    }
}
