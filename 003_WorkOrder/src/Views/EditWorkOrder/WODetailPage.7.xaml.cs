using System;
using System.Collections.Generic;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using jalneRo.Controls;
using jalneRo.Extensions;
using WorkOrder.Components;
using WorkOrder.Models.WOInfo;
using WorkOrder.Selector;
using WorkOrder.ViewModel;
using WorkOrder.ViewModel.AddBid;
using WorkOrder.ViewModel.AddJournal;
using WorkOrder.ViewModel.UploadPhotoVM;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace WorkOrder.Views.EditWorkOrder
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WODetailPage : BasePage<WODetailPageVM>, IPageEvent
    {
        #region Public Method
        /// <summary>
        /// Receives page events by key; only the photo-upload view model key is acted on, and every
        /// other key is ignored.
        /// </summary>
        public void Event(string key, params object[] pars)
        {
            switch (key)
            {
                case nameof(WOUploadPhotoVM):
                    {
                        // Expects pars[0] to be the tapped WOPhoto. IndexOf gives -1 when it is
                        // not in the list, and indexing images with -1 would throw.
                        var index = VM.WODetailInfo.WOPhotos.IndexOf(pars[0] as WOPhoto);
                       
                            FullImageFromCell(index, VM.WODetailInfo.WOPhotos);
                    
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region Private Method
        bool _isBusy;
        /// <summary>
        /// This is async void, so an exception thrown after the first await is not returned to
        /// Event.
        /// </summary>
        async void FullImageFromCell(int index, List<WOPhoto> aPhotoList)
        {
            // Guards against re-entry, so a second tap while a photo is opening does nothing.
            if (_isBusy)
                return;
            _isBusy = true;
            try
            {
                using (new Busy(this))
                {
                    // An empty or null list returns from inside the try, so the finally block
                    // still clears _isBusy.
                    if (aPhotoList == null || aPhotoList.Count == 0)
                        return;
                    // Assumes images is index-aligned with aPhotoList, so index picks the image of
                    // the tapped photo.
                    var (result, images) = await CrossMedia.Current.RViewPhotos(aPhotoList);
                    // The two branches differ only in order. On Android the image is set before
                    // the page is pushed; on iOS it is set after the push completes.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        if (result == true)
                        {
                            App.SelectedImage = images[index];
                            await Navigation.PushModalAsync(new FullImagePage());
                        }
                    }
                    else
                    {
                        if (result == true)
                        {
                            await Navigation.PushModalAsync(new FullImagePage());
                            App.SelectedImage = images[index];
                        }
                    }
                }
            }
            finally
            {
                // Reset in finally so that a thrown exception cannot leave the page stuck ignoring
                // taps.
                _isBusy = false;
            }
        }

        /// <summary>
        /// Builds one note cell as a grid with three rows: the title, the editor, and the rendered
        /// notes.
        /// </summary>
        DataTemplate CreateNoteTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new CustomViewCell();
                cell.SetBinding(CustomViewCell.BackgroundColorProperty, "CellColor");

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                object padding;
                // The page's own resource "th" takes precedence, and the application resources are
                // the fallback. A missing or non-Thickness value leaves the padding unchanged.
                if (!Resources.TryGetValue("th", out padding) && Application.Current != null)
                    Application.Current.Resources.TryGetValue("th", out padding);
                if (padding is Thickness thickness)
                    grid.Padding = thickness;
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The editor row takes the remaining height, and the title and notes rows size to
                // their content.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var title = new Label();
                title.SetBinding(Label.TextProperty, "Title");
                Grid.SetColumn(title, 0);
                Grid.SetRow(title, 0);
                grid.Children.Add(title);

                // On any platform other than iOS or Android no editor is created, and row 1 stays
                // empty.
                View editor = null;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var iosEditor = new ExtEditor
                    {
                        HeightRequest = 60,
                        AutoSize = EditorAutoSizeOption.TextChanges,
                        IsTabStop = true,
                        TabIndex = 0,
                        PlaceholderColor = Color.Silver
                    };
                    Grid.SetColumn(iosEditor, 0);
                    Grid.SetRow(iosEditor, 1);
                    // "Allow" controls whether the text can be edited. The TwoWay binding writes
                    // typed text back to the bound item's Text.
                    iosEditor.SetBinding(VisualElement.IsEnabledProperty, "Allow");
                    iosEditor.SetBinding(Editor.TextProperty, "Text", BindingMode.TwoWay);
                    iosEditor.SetBinding(Editor.PlaceholderProperty, "Title");
                    editor = iosEditor;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    var androidEditor = new Editor
                    {
                        AutoSize = EditorAutoSizeOption.TextChanges,
                        PlaceholderColor = Color.Silver
                    };
                    androidEditor.SetBinding(VisualElement.IsEnabledProperty, "Allow");
                    Grid.SetColumn(androidEditor, 0);
                    Grid.SetRow(androidEditor, 1);
                    androidEditor.SetBinding(Editor.TextProperty, "Text", BindingMode.TwoWay);
                    androidEditor.SetBinding(Editor.PlaceholderProperty, "Title");
                    editor = androidEditor;
                }
                if (editor != null)
                    grid.Children.Add(editor);

                var notes = new WorkOrderNotesHtml();
                notes.SetBinding(WorkOrderNotesHtml.SourcesProperty, "Notes");
                Grid.SetColumn(notes, 0);
                Grid.SetRow(notes, 2);
                grid.Children.Add(notes);

                cell.View = grid;
                return cell;
            });
        }


        #endregion
    }
}
