using jalneRo.Controls;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text;
using WorkOrder.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WODetailPage : BasePage<WODetailPageVM>, IPageEvent
    {
        private ViewCell CreateCostHeadCell()
        {
            var cell = new CustomViewCell();
            cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");
            // The default selection type is set explicitly on heading cells; item cells leave it
            // unset.
            cell.SetValue(CustomViewCell.SelectionTypeProperty, default(ViewCellType));

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Aqua
            };
            layout.SetDynamicResource(Layout.PaddingProperty, "th");

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            layout.Children.Add(titleLabel);

            var amountLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center
            };
            amountLabel.SetBinding(Label.TextProperty, "Text");
            amountLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowAmount");
            layout.Children.Add(amountLabel);

            var addIcon = new Icon();
            addIcon.SetValue(Icon.TintProperty, Color.Red);
            addIcon.Source = "add_32";
            // The add icon shows only when the heading's Allow is true, matching the delete rule
            // for headings.
            addIcon.SetBinding(VisualElement.IsVisibleProperty, "Allow");
            addIcon.WidthRequest = 20;
            addIcon.VerticalOptions = LayoutOptions.FillAndExpand;
            addIcon.Aspect = Aspect.AspectFit;

            var addTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            addTap.Tapped += CostHeadAddTapped;
            addIcon.GestureRecognizers.Add(addTap);
            layout.Children.Add(addIcon);

            cell.View = layout;
            return cell;
        }

        private ViewCell CreateCostItemCell()
        {
            var cell = new CustomViewCell();
            cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");

            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.White
            };
            layout.SetDynamicResource(Layout.PaddingProperty, "th");

            var textLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            textLabel.SetBinding(Label.TextProperty, "Text");
            layout.Children.Add(textLabel);

            var removeButton = new IconButton();
            removeButton.SetValue(Image.SourceProperty, ImageSource.FromFile("no"));
            removeButton.SetValue(Image.AspectProperty, Aspect.AspectFit);
            // ShowDelete decides per item whether the remove button appears.
            removeButton.SetBinding(VisualElement.IsVisibleProperty, "ShowDelete");
            removeButton.WidthRequest = 16;
            removeButton.Clicked += CostItemRemoveClicked;
            layout.Children.Add(removeButton);

            cell.View = layout;
            return cell;
        }

        async void CostHeadAddTapped(object sender, EventArgs e)
        {

            // The icon sits in a StackLayout that is the cell's View, so two Parent steps reach
            // the cell; a tap outside a bound cell does nothing.
            var cell = ((Icon)sender).Parent?.Parent as CustomViewCell;
            if (cell == null || cell.BindingContext == null)
            {
                return;
            }
            var model = cell.BindingContext as WODetailCostHeadVM;
            model.OnSelectAddNewCommand.Execute();
            // The list is reloaded so the new item added by the command appears under its heading.
            listView.ReloadData();

        }
        async void CostHeadDeleteTapped(object sender, EventArgs e)
        {

            // Here the icon's direct parent is taken as the cell, unlike the add icon, which sits
            // one layout deeper.
            var cell = ((Icon)sender).Parent as CustomViewCell;
            if (cell.BindingContext == null)
            {
                return;
            }
            var model = cell.BindingContext as WODetailCostHeadVM;

            // Outside add mode, a heading that is read-only or does not allow changes cannot be
            // deleted.
            if (!ViewModel.IsModeAdd() &&
                (model.ReadOnlyCost ||
                !model.Allow))
            {
                return;
            }
            // A heading with RowId zero has nothing saved, so there is nothing to delete.
            if (model.RowId == 0)
            {
                return;
            }
            var confirm = await DisplayAlert(TextResources.GetString("Confirm"), TextResources.GetString("AreYouSure"), TextResources.GetString("Yes"), TextResources.GetString("No"));
            if (confirm)
            {
                model.OnSelectDeleteCommand.Execute();
            }
        }
        async void CostItemRemoveClicked(object sender, EventArgs e)
        {
            // The button's parent is the layout and its parent the cell, matching how
            // CreateCostItemCell nests them.
            var cell = (sender as IconButton).Parent.Parent as CustomViewCell;
            if (cell == null)
            {
                return;
            }

            var costvm = (cell.BindingContext as WODetailCostItemVM);

            // A RowId of zero marks an item that was never saved, so it is dropped from the list
            // with no prompt; saved items need confirmation before the delete command runs.
            if (costvm.RowId != 0)
            {
                var confirm = await DisplayAlert(TextResources.GetString("Confirm"), TextResources.GetString("AreYouSure"), TextResources.GetString("Yes"), TextResources.GetString("No"));

                if (confirm)
                {
                    costvm.OnSelectDeleteCommand.Execute();
                }

            }
            else
            {

                // Removing the unsaved item only changes the host's in-memory list, so the content
                // is repopulated to show it.
                cell.Host.CurrentModel.ListItems.Remove(costvm);
                cell.Host.ContentView_Populate();
            }


        }
        private void BackButtonClicked(object sender, EventArgs e)
        {
            // The page is shown as a popup, so closing pops the popup stack rather than the
            // navigation stack.
            PopupNavigation.Instance.PopAsync();
        }

        private void BackTapped(object sender, EventArgs e)
        {
            PopupNavigation.Instance.PopAsync();
        }
    }
}
